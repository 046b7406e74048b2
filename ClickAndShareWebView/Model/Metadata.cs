/*
 * Describes one input file. The type, fileName and fileSize keys are required, so deserialization
 * throws if any of them is missing; the other keys are optional strings. The keys mix camelCase
 * and snake_case and must appear in the JSON exactly as declared. CreateXml copies the case date,
 * case type, scan mode and scan object into its dicomInfo section, and DataCollectorHelper sends
 * DeleteOnFinish as "1" or "0", with an absent key giving false.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;

namespace ClickAndShareWebView.Model
{
    public class Metadata : IMetadata
    {
        /// <summary>
        /// Nullable in type, yet Required.Always still rejects a JSON null.
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        public EFileType? Type { get; set; }
        [JsonProperty("fileName", Required = Required.Always)]
        [JsonRequired]
        public string FileName { get; set; }
        [JsonProperty("fileSize", Required = Required.Always)]
        [JsonRequired]
        public string FileSize { get; set; }

        [JsonProperty("scan_object")]
        public string ScanObject { get; set; }

        [JsonProperty("scan_mode")]
        public string ScanMode { get; set; }

        [JsonProperty("model_name")]
        public string ModelName { get; set; }

        [JsonProperty("device_sn")]
        public string DeviceSn { get; set; }

        [JsonProperty("case_type")]
        public string CaseType { get; set; }

        [JsonProperty("case_title")]
        public string CaseTitle { get; set; }

        [JsonProperty("case_date")]
        public string CaseDate { get; set; }

        [JsonProperty("case_uid")]
        public string CaseUid { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("acquisitionDate")]
        public string AcquisitionDate { get; set; }

        [JsonProperty("deleteOnFinish")]
        public bool DeleteOnFinish { get; set; }
    }
}
