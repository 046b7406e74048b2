/*
 * Order info payload: case id, outgoing patient, message and licence string.
 */
namespace ClickAndShareWebView.Interface;

public interface IOrderInfoPayload
{
    string CaseId { get; set; }
    IPatientOutput Patient { get; set; }
    string Message { get; set; }
    string CSILicense { get; set; }
}
