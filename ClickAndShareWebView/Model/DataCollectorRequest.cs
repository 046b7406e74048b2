/*
 * Request model that nests a transaction (case id and file list), patient details, partner
 * transfer data and referral sharing. Its ReferralSharing type is the same one MainWindow
 * deserializes from ShareWithReferral page payloads.
 */
using System.Collections.Generic;

namespace ClickAndShareWebView.Model
{
    public class DataCollectorRequest
    {
        public Transaction Transaction { get; set; }
        public DataCollectorPatient Patient { get; set; }
        public PartnerTransfer PartnerTransfer { get; set; }
        public ReferralSharing ReferralSharing { get; set; }
    }

    public class DataCollectorFile
    {
        public string Value { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// A string flag that defaults to "0" for each file unless it is set.
        /// </summary>
        public string DeleteOnFinish { get; set; } = "0";
    }

    public class DataList
    {
        public List<DataCollectorFile> Files { get; set; }
    }

    public class Transaction
    {
        public string CaseId { get; set; }
        public DataList DataList { get; set; }
    }

    public class DataCollectorPatient
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string BirthDate { get; set; }
        public string Gender { get; set; }
    }

    public class OtherData
    {
        public string Service { get; set; }
        public string LicenseKey { get; set; }
        public string UserOid { get; set; }
    }

    public class PartnerTransfer
    {
        public string Partner { get; set; }
        public OtherData OtherData { get; set; }
        /// <summary>
        /// Every new PartnerTransfer starts with this flag set to true.
        /// </summary>
        public bool IsClickAndShareCase { get; set; } = true;
    }

    public class Referral
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class ReferralSharing
    {
        public string SenderEmail { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// These tokens arrive from the web page's ShareWithReferral payload and are passed on
        /// unchanged.
        /// </summary>
        public string UserAccessToken { get; set; }
        public string UserRefreshToken { get; set; }
        public List<Referral> Referrals { get; set; }
    }
}
