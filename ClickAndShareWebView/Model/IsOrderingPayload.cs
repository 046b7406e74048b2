/*
 * Holds an ordering flag plus partner, service and user strings that default to empty rather than
 * null.
 */
namespace ClickAndShareWebView.Model
{
    public class IsOrderingPayload
    {
        public bool IsOrdering { get; set; }
        public string PartnerCode { get; set; } = "";
        public string ServiceName { get; set; } = "";
        public string UserOid { get; set; } = "";
    }
}
