/*
 * One input entry: a set of file paths sharing one Metadata.
 */
using ClickAndShareWebView.Model;

namespace ClickAndShareWebView.Interface;

public interface IInputFile
{
    string[] Files { get; set; }
    Metadata Metadata { get; set; }
}
