/*
 * Mesh-sending payload pairing a Lab model with a token string.
 */
using ClickAndShareWebView.Model;

namespace ClickAndShareWebView.Interface;

public interface ISendMeshPayload
{
    Lab lab { get; set; }
    string token { get; set; }
}
