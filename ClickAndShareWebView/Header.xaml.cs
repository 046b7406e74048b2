/*
 * Header user control with two bindable dependency properties, Initials and CloseCommand, whose
 * CLR wrappers read and write the registered values through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;

namespace ClickAndShareWebView;

public partial class Header : UserControl
{  
    public static readonly DependencyProperty InitialsProperty =
        DependencyProperty.Register(nameof(Initials), typeof(string), typeof(UserControl), new FrameworkPropertyMetadata());
    
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(DelegateCommand), typeof(UserControl), new FrameworkPropertyMetadata());
    
    public Header()
    {
        this.InitializeComponent();
    }
    
    public string Initials
    {
        // Returns null while unset, since the metadata gives no default value.
        get => (string)this.GetValue(InitialsProperty);
        set => this.SetValue(InitialsProperty, value);
    }
    
    public DelegateCommand CloseCommand
    {
        // The as operator yields null instead of throwing when the stored value is unset or is not
        // a DelegateCommand.
        get => this.GetValue(CloseCommandProperty) as DelegateCommand;
        set => this.SetValue(CloseCommandProperty, value);
    }
}
