/*
 * Base patient fields, all strings, shared by the input and output patient contracts.
 */
namespace ClickAndShareWebView.Interface;

public interface IPatient
{
    string Birthdate { get; set; }
    string FirstName { get; set; }
    string Id { get; set; }
    string LastName { get; set; }
}
