/*
 * Shared patient fields, mapped to snake_case JSON keys; PatientInput adds the sex value and
 * PatientOutput adds a gender code.
 */
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;

namespace ClickAndShareWebView.Model
{
    public class Patient : IPatient
    {
        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
    }
}
