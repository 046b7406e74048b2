/*
 * One input entry, made of metadata and file paths, both required on deserialization; CreateXml
 * takes Files[0] as the case uid.
 */
using ClickAndShareWebView.Interface;
using Newtonsoft.Json;

namespace ClickAndShareWebView.Model
{
    public class InputFile : IInputFile
    {
        [JsonProperty("metadata", Required = Required.Always)]
        public Metadata Metadata { get; set; }

        [JsonProperty("files", Required = Required.Always)]
        public string[] Files { get; set; }
    }
}
