/*
 * Contract exposing a settable Close delegate that other code can invoke.
 */
namespace ClickAndShareWebView.Interface;

public interface ICloseWindows
{
    Action Close { get; set; }
}
