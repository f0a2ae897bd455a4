/*
 * Dialog for picking a color from red, green, blue and alpha sliders, with a sample shape showing
 * the result. The chosen channels are left in the public R, G, B and A fields. IsCancelled stays
 * true unless OK closes the window, and the caller reads these values after the dialog ends.
 */
namespace Dorleno.Configuration
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ColorSelector.xaml
    /// </summary>
    public partial class ColorSelector : Window, IComponentConnector
    {
        /// <summary>
        /// False until Window_Loaded, so slider change events raised while the window is being
        /// built do not reach SetColor.
        /// </summary>
        private bool Started;

        public int R = 255;
        public int G = 255;
        public int B = 255;
        public int A = 255;

        public bool IsCancelled = true;

        public ColorSelector()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetColor();

            this.Started = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.SetColor();

            this.IsCancelled = false;

            this.Close();
        }

        private void Color_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.Started)
            {
                this.SetColor();
            }
        }

        private void SetColor()
        {
            // Slider values are truncated, so 200.9 becomes 200.
            this.R = (int)this.Red.Value;
            this.G = (int)this.Green.Value;
            this.B = (int)this.Blue.Value;
            this.A = (int)this.Bright.Value;

            this.Sample.Fill = new SolidColorBrush(Color.FromArgb((byte)this.A, (byte)this.R, (byte)this.G, (byte)this.B));
        }
    }
}
