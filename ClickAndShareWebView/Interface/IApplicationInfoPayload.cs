/*
 * Payload contract with a sharing mode that may be null, unlike IInputArgFile's.
 */
using ClickAndShareWebView.Enum;

namespace ClickAndShareWebView.Interface;

public interface IApplicationInfoPayload
{
    ESharingMode? SharingMode { get; set; }
}
