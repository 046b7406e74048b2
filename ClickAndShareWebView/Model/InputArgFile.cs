/*
 * Maps the JSON input file onto properties with snake_case keys. Language is required, and
 * deserialization fails without it; the other keys may be absent. DataCollectorHelper falls back
 * to localhost and a registry port when the host and port are empty, and it reads Data, Patient
 * and LicenseKey to build its request.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClickAndShareWebView.Model
{
    public class InputArgFile : IInputArgFile
    {
        [JsonProperty("datacollector_host")]
        public string DatacollectorHost { get; set; }

        [JsonProperty("datacollector_port")]
        public string DatacollectorPort { get; set; }

        [JsonProperty("data")]
        public InputFile[] Data { get; set; }

        [JsonProperty("language", Required = Required.Always)]
        public string Language { get; set; }

        [JsonProperty("patient")]
        public PatientInput Patient { get; set; }

        [JsonProperty("software_name")]
        public string SoftwareName { get; set; }

        [JsonProperty("license_key")]
        public string LicenseKey { get; set; }

        /// <summary>
        /// Kept as an untyped JObject, so its contents are not validated here.
        /// </summary>
        [JsonProperty("case_metadata")]
        public JObject CaseMetadata { get; set; }

        [JsonProperty("sharing_mode")]
        public ESharingMode SharingMode { get; set; }
    }
}
