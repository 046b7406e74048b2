/*
 * Input patient carrying the free-text sex value that GenderExtension later maps to a code.
 */
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ClickAndShareWebView.Model
{
    public class PatientInput : Patient, IPatientInput
    {
        [JsonProperty("sex")]
        public string Sex { get; set; }
    }
}
