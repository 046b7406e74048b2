/*
 * Data passed to SendDataAsync: order fields with IsReferralSharing false after OrderOK, or only
 * ReferralSharing with it true after ShareWithReferral.
 */
namespace ClickAndShareWebView.Model
{
    public class CaseInformation
    {
        public bool IsReferralSharing { get; set; }
        public string CaseId { get; set; }
        public string PartnerCode { get; set; }
        public string ServiceName { get; set; }
        public string UserOid { get; set; }
        public ReferralSharing ReferralSharing { get; set; }
    }
}
