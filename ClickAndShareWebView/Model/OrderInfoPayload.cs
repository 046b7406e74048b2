/*
 * OrderFileMetadata holds a file's type, name and size as strings, and OrderCBCTMetadata adds a
 * slice count and an acquisition date. OrderInfoPayload keeps files and case metadata as plain
 * strings, so any structure must be serialized before assignment.
 */
using ClickAndShareWebView.Interface;

namespace ClickAndShareWebView.Model
{
    public class OrderFileMetadata
    {
        public string Type { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
    }

    public class OrderCBCTMetadata : OrderFileMetadata
    {
        public string NumberOfSlices { get; set; }
        public string AcquisitionDate { get; set; }
    }

    public class OrderInfoPayload : IOrderInfoPayload
    {
        public string CaseId { get; set; }
        public IPatientOutput Patient { get; set; }
        public string FilesMetadata { get; set; }
        public string CaseMetadata { get; set; }
        public string Message { get; set; }
        public string CSILicense { get; set; }
    }
}
