/*
 * Input that starts a share: where the data collector listens, which files go with which patient,
 * the language and licence, and the sharing mode. The port is a string, and case metadata is
 * untyped JSON that may be null.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Model;
using Newtonsoft.Json.Linq;

namespace ClickAndShareWebView.Interface;

public interface IInputArgFile
{
    string DatacollectorHost { get; set; }
    string DatacollectorPort { get; set; }
    InputFile[] Data { get; set; }
    string Language { get; set; }
    PatientInput Patient { get; set; }
    string SoftwareName { get; set; }
    string LicenseKey { get; set; }
    JObject? CaseMetadata { get; set; }
    ESharingMode SharingMode { get; set; }
}
