/*
 * Holds a Lab and a token string, both settable and possibly null.
 */
using ClickAndShareWebView.Interface;

namespace ClickAndShareWebView.Model
{
    public class SendMeshPayload : ISendMeshPayload
    {
        public Lab lab { get; set; }
        public string token { get; set; }
    }
}
