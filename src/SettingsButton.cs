/*
 * A Button that carries a caption string and an icon selector as dependency properties, so a
 * template can bind to both.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno;

public class SettingsButton : Button
{
    public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SettingsButton), new FrameworkPropertyMetadata(""));

    /// <summary>
    /// AffectsRender forces a redraw when the icon choice changes; the value starts as ChangeGroup.
    /// </summary>
    public static DependencyProperty SettingsIconTypeProperty = DependencyProperty.Register("SettingsIconType", typeof(SettingsIconType), typeof(SettingsButton), new FrameworkPropertyMetadata(Dorleno.SettingsIconType.ChangeGroup, FrameworkPropertyMetadataOptions.AffectsRender));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public SettingsIconType SettingsIconType
    {
        get => (SettingsIconType)GetValue(SettingsIconTypeProperty);
        set => SetValue(SettingsIconTypeProperty, value);
    }

    /// <summary>
    /// Points the default style lookup at this type, so its own theme style applies instead of
    /// Button's.
    /// </summary>
    static SettingsButton() => FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsButton), new FrameworkPropertyMetadata(typeof(SettingsButton)));
}
