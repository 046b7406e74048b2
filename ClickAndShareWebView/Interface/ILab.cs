/*
 * Lab contract with lowercase string members pk, name and email.
 */
namespace ClickAndShareWebView.Interface;

public interface ILab
{
    string pk { get; set; }
    string name { get; set; }
    string email { get; set; }
}
