/*
 * Generic envelope pairing an action value with a payload of any type T.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Interface;
using Newtonsoft.Json.Linq;

namespace ClickAndShareWebView.Model
{
    public class Message<T> : IMessage<T>
    {
        public EAction action { get; set; }
        public T payload { get; set; }
    }
}
