/*
 * Copies the input patient's identity fields and swaps sex for the code from GenderExtension, so
 * "female" becomes "1" under the key "gender". The constructor reads patientInput directly, so it
 * must not be null.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;

namespace ClickAndShareWebView.Model
{
    public class PatientOutput : Patient, IPatientOutput
    {
        public PatientOutput(PatientInput patientInput) {
            Id = patientInput.Id;
            FirstName = patientInput.FirstName;
            LastName = patientInput.LastName;
            Birthdate = patientInput.Birthdate;
            Gender = Enum.GenderExtension.ConvertGenderFromInputFileSex(patientInput.Sex);
        }

        [JsonProperty("gender")]
        public string Gender { get; set; }
    }
}
