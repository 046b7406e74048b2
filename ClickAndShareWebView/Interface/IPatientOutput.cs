/*
 * Outgoing patient adds Gender, where IPatientInput carries Sex instead.
 */
namespace ClickAndShareWebView.Interface;

public interface IPatientOutput : IPatient
{
	string Gender { get; set; }
}
