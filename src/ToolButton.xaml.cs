/*
 * Declares a button with an icon and a caption as two dependency properties, IconType and Text, so
 * both can be bound or styled in XAML. The layout comes from the XAML half of this partial class,
 * loaded by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Dorleno
{
    public partial class ToolButton
    {
        /// <summary>
        /// Assigned once in the static constructor. The wrappers below read and write these values
        /// through GetValue and SetValue.
        /// </summary>
        public static DependencyProperty IconTypeProperty;
        public static DependencyProperty TextProperty;

        static ToolButton()
        {
            // A new ToolButton shows IconType.Dorleno and empty text until these are set.
            // AffectsRender redraws the button when either value changes.
            IconTypeProperty = DependencyProperty.Register("IconType", typeof(IconType), typeof(ToolButton), new FrameworkPropertyMetadata(IconType.Dorleno, FrameworkPropertyMetadataOptions.AffectsRender));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ToolButton), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public IconType IconType
        {
            get { return (IconType)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ToolButton()
        {
            InitializeComponent();
        }
    }
}
