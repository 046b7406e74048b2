/*
 * Incoming patient adds Sex; the outgoing form has Gender instead.
 */
namespace ClickAndShareWebView.Interface;

public interface IPatientInput : IPatient
{
    string Sex { get; set; }
}
