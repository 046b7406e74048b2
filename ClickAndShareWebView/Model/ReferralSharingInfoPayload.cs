/*
 * Groups the output patient with the license key and case id for referral sharing.
 */
using ClickAndShareWebView.Interface;

namespace ClickAndShareWebView.Model
{
    public class ReferralSharingInfoPayload : IReferralSharingInfoPayload
    {
        public IPatientOutput Patient { get; set; }
        public string LicenseKey { get; set; }
        public string CaseId { get; set; }
    }
}
