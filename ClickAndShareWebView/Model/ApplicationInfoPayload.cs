/*
 * Reply body for ApplicationInfo requests, filled from the input file's sharing mode.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Interface;

namespace ClickAndShareWebView.Model
{
    public class ApplicationInfoPayload : IApplicationInfoPayload
    {
        public ESharingMode? SharingMode { get; set; }
    }
}
