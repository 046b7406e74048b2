/*
 * CreateXml writes pk under laboratory and name under recipient.
 */
using ClickAndShareWebView.Interface;

namespace ClickAndShareWebView.Model
{
    public class Lab : ILab
    {
        public string pk { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }
}
