/*
 * Confirmation window whose OK button sets DialogResult to true and Cancel to false, which closes
 * it when shown with ShowDialog.
 */
using System.Windows;

namespace ClickAndShareWebView;

public partial class ExitDialog : Window
{
    public ExitDialog()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
