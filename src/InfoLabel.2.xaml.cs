/*
 * A WPF user control whose only addition is a Text string dependency property, registered once
 * when the type is first used.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public partial class InfoLabel : UserControl
    {
        public static DependencyProperty TextProperty;

        static InfoLabel()
        {
            // The default value is an empty string, and AffectsRender makes each change trigger a
            // new render pass.
            TextProperty = DependencyProperty.Register(nameof(Text),
                                                       typeof(string),
                                                       typeof(InfoLabel),
                                                       new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public InfoLabel()
        {
            InitializeComponent();
        }
    }
}
