/*
 * User control with a bindable Text dependency property that defaults to an empty string and is
 * registered with AffectsRender, so a change causes a re-render; the Text property only wraps
 * GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{

/// <summary>
/// Interaction logic for InfoLabel.xaml
/// </summary>
public partial class InfoLabel : UserControl
{
    public static DependencyProperty TextProperty = DependencyProperty.Register("Text", 
            typeof(string), typeof(InfoLabel), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public string Text
    {
        get
        {
            return (string)GetValue(TextProperty);
        }
        set
        {
            SetValue(TextProperty, value);
        }
    }
    public InfoLabel()
    {
        InitializeComponent();
    }
}
}
