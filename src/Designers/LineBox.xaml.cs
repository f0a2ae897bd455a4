/*
 * Edits a line held in GraphicalField. On load it checks HL, VL or BL from the stored coordinates,
 * fills the width or height amount, the thickness and the colour. SetControls shows either the
 * width panel or the height panel to match. Save turns the entered length back into end
 * coordinates measured from the start point, then closes. The caller must set GraphicalField
 * before the window loads. Cancel closes without touching it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Designers
{
    public partial class LineBox : Window
    {
        /// <summary>
        /// Must be set before showing the window, because both Loaded handlers read it. Save
        /// changes this object in place, so the caller sees edits only after Save.
        /// </summary>
        public GraphicalField GraphicalField;
        /// <summary>
        /// Stays false until Window_Loaded ends, so radio changes made while loading do not run
        /// SetControls against half-filled controls.
        /// </summary>
        public bool Started;

        public LineBox()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caption.Text = GraphicalField.Description;
            // BL is made visible only for an "H" start point. Example: HXA=5, HXB=85 and
            // HYA=HYB=10 checks HL and gives a width of 80.
            if (GraphicalField.StartPoint == "H")
            {
                BL.Visibility = Visibility.Visible;
                if (GraphicalField.EndPoint == "H")
                {
                    // Equal Y values on both ends mean HL. Otherwise VL is checked and the height
                    // is HYB minus HYA.
                    if (GraphicalField.HYA == GraphicalField.HYB)
                    {
                        HL.IsChecked = true;
                        LineWidth.OriginalAmount = (decimal)(GraphicalField.HXB - GraphicalField.HXA);
                    }
                    else
                    {
                        VL.IsChecked = true;
                        LineHeight.OriginalAmount = (decimal)(GraphicalField.HYB - GraphicalField.HYA);
                    }
                }
                else
                {
                    // An "H" start with a non-"H" end takes FYB as the height directly, not as a
                    // difference, because Save stores the raw amount in FYB for this case.
                    BL.IsChecked = true;
                    LineHeight.OriginalAmount = (decimal)GraphicalField.FYB;
                }
            }
            else
            {
                // Any start point other than "H" uses the same equal-Y test on the F coordinates.
                if (GraphicalField.FYA == GraphicalField.FYB)
                {
                    HL.IsChecked = true;
                    LineWidth.OriginalAmount = (decimal)(GraphicalField.FXB - GraphicalField.FXA);
                }
                else
                {
                    VL.IsChecked = true;
                    LineHeight.OriginalAmount = (decimal)(GraphicalField.FYB - GraphicalField.FYA);
                }
            }
            TSlider.Value = GraphicalField.Thickness;
            // Called directly because Radio_Checked skipped SetControls while Started was false.
            SetControls();
            Started = true;
        }

        /// <summary>
        /// Collapses both panels and then shows exactly one. WPanel is shown when HL is checked.
        /// Otherwise HPanel is shown, and its caption depends on BL.
        /// </summary>
        public void SetControls()
        { 
            WPanel.Visibility = Visibility.Collapsed;            
            HPanel.Visibility = Visibility.Collapsed;            
            if ((bool)HL.IsChecked)
                WPanel.Visibility = Visibility.Visible;
            else
            {
                HPanel.Visibility = Visibility.Visible;
                if ((bool)BL.IsChecked == false)
                    HCaption.Text = "Height";
                else
                    HCaption.Text = "Height in Footer";
            }
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
                SetControls();
        }

        private void ColorBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The colour is set in the ColorBox's own Loaded event, separate from Window_Loaded.
            ColorBox.Color = GraphicalField.Foreground;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each end point is derived from the start point. Example: an "H" start with HXA=5 and a
        /// width of 40 saves HXB=45 and HYB=HYA. When BL is checked, FYB gets the amount as is and
        /// FXB copies HXA, so the end stays in the start's column. Thickness and colour are written
        /// in every case.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)HL.IsChecked)
            {
                if(GraphicalField.StartPoint == "H")
                {
                    GraphicalField.EndPoint = "H";
                    GraphicalField.HXB = GraphicalField.HXA + (double)LineWidth.Amount;
                    GraphicalField.HYB = GraphicalField.HYA;
                }
                else
                {
                    GraphicalField.EndPoint = "F";
                    GraphicalField.FXB = GraphicalField.FXA + (double)LineWidth.Amount;
                    GraphicalField.FYB = GraphicalField.FYA;
                }
            }
            else
            {
                if (GraphicalField.StartPoint == "H")
                {
                    if ((bool)BL.IsChecked == false)
                    {
                        GraphicalField.EndPoint = "H";
                        GraphicalField.HYB = GraphicalField.HYA + (double)LineHeight.Amount;
                        GraphicalField.HXB = GraphicalField.HXA;
                    }
                    else
                    {
                        GraphicalField.EndPoint = "F";
                        GraphicalField.FYB = (double)LineHeight.Amount;
                        GraphicalField.FXB = GraphicalField.HXA;
                    }
                }
                else
                {
                    GraphicalField.EndPoint = "F";
                    GraphicalField.FYB = GraphicalField.FYA + (double)LineHeight.Amount;
                    GraphicalField.FXB = GraphicalField.FXA;
                }
            }
            GraphicalField.Thickness = TSlider.Value;
            GraphicalField.Foreground = ColorBox.Color;
            Close();
        }
    }
}
