/*
 * Per-file metadata: a nullable EFileType, the file name and size, scan and device details, and
 * case details. Size and date are strings, and DeleteOnFinish is a bool.
 */
using ClickAndShareWebView.Enum;

namespace ClickAndShareWebView.Interface;

public interface IMetadata
{
    EFileType? Type { get; set; }
    string FileName { get; set; }
    string FileSize { get; set; }
    string ScanObject { get; set; }
    string ScanMode { get; set; }
    string ModelName { get; set; }
    string DeviceSn { get; set; }
    string CaseType { get; set; }
    string CaseTitle { get; set; }
    string CaseDate { get; set; }
    string CaseUid { get; set; }
    bool DeleteOnFinish { get; set; }
}
