/*
 * User control that lists the property names of Colors for choosing a colour, backed by a string
 * Color dependency property that defaults to White. When loaded it raises the bubbling
 * ColorBoxLoaded routed event so that parent elements can react.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno;

public partial class ColorBox : UserControl
{
    public static DependencyProperty ColorProperty;
    public static readonly RoutedEvent ColorBoxLoadedEvent;
    static ColorBox()
    {
        // AffectsRender makes any change to Color re-render the control.
        ColorProperty = DependencyProperty.Register("Color", typeof(string), typeof(ColorBox), new FrameworkPropertyMetadata("White", FrameworkPropertyMetadataOptions.AffectsRender));
        ColorBoxLoadedEvent = EventManager.RegisterRoutedEvent("ColorBoxLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorBox));
    }

    public event RoutedEventHandler ColorBoxLoaded
    {
        add { AddHandler(ColorBoxLoadedEvent, value); }
        remove { RemoveHandler(ColorBoxLoadedEvent, value); }
    }

    public string Color
    {
        get { return (string)GetValue(ColorProperty); }
        set { SetValue(ColorProperty, value); }
    }

    public ColorBox()
    {
        InitializeComponent();
        // The named colours; Color holds the chosen name.
        ColorList.ItemsSource = typeof(Colors).GetProperties().Select(p => p.Name);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        RoutedEventArgs newEventArgs = new RoutedEventArgs(ColorBoxLoadedEvent, this);
        RaiseEvent(newEventArgs);
    }
}
