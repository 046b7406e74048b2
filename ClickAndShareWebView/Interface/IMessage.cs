/*
 * Generic message: an EAction plus an optional payload of type T.
 */
using ClickAndShareWebView.Enum;

namespace ClickAndShareWebView.Interface;

public interface IMessage<T>
{
    EAction action { get; set; }
    T? payload { get; set; }
}
