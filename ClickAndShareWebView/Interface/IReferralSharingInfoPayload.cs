/*
 * Referral sharing payload: outgoing patient, licence key and case id.
 */
namespace ClickAndShareWebView.Interface;

public interface IReferralSharingInfoPayload
{
    IPatientOutput Patient { get; set; }
    string LicenseKey { get; set; }
    string CaseId { get; set; }
}
