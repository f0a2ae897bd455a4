/*
 * Adds one new print element to GraphicalDocument. The user picks a control type (text, field,
 * image, line or rectangle), a page part and an optional description, and Add builds a
 * GraphicalField for that document with a default position and size. Lines and rectangles cannot
 * go in the body, so Control_Checked hides the Body option whenever one of them is chosen.
 * GraphicalDocument must be set before Add is clicked.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Dorleno.Presentation.Controls;

namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for AddControl.xaml
    /// </summary>
    public partial class AddControl : Window
    {
        public GraphicalDocument GraphicalDocument;
        /// <summary>
        /// Stays false until Window_Loaded. WPF raises Checked for the Text radio button while the
        /// XAML is still loading, before RPB and the later buttons exist, and this flag makes the
        /// handler ignore that call.
        /// </summary>
        private bool Started = false;

        public AddControl()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Description.ToolTip = "Give a brief description\nabout this control for locating it in the form quickly.";
            this.Started = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Control_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                // Choosing Line or Rectangle moves a Body selection to Header and hides Body. Any
                // other type shows Body again and leaves the current page part as it is.
                if (this.RCL.IsChecked.GetValueOrDefault() || this.RCR.IsChecked.GetValueOrDefault())
                {
                    if (RPB.IsChecked.GetValueOrDefault())
                    {
                        RPH.IsChecked = true;
                        RPB.IsChecked = false;
                    }
                    RPB.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RPB.Visibility = Visibility.Visible;
                }
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            GraphicalField F = null;

            // The type buttons share one group, so at most one of these blocks builds F. Text and
            // field get 100 by 20 at (10,10), and an image gets 75 by 75.
            if (RCT.IsChecked.GetValueOrDefault())
            {
                F = new GraphicalField(this.GraphicalDocument, PrintControlType.Text);

                F.Top = 10;
                F.Left = 10;

                F.Text = "Sample Text";
                F.Width = 100;
                F.Height = 20;
            }

            if (RCF.IsChecked.GetValueOrDefault())
            {
                F = new GraphicalField(this.GraphicalDocument, PrintControlType.Field);

                F.Top = 10;
                F.Left = 10;

                F.Name = "BlankField";
                F.Width = 100;
                F.Height = 20;
            }

            if (RCI.IsChecked.GetValueOrDefault())
            {
                F = new GraphicalField(this.GraphicalDocument, PrintControlType.Image);

                F.Top = 10;
                F.Left = 10;

                F.Width = 75;
                F.Height = 75;
            }

            if (RCL.IsChecked.GetValueOrDefault())
            {
                F = new GraphicalField(this.GraphicalDocument, PrintControlType.Line);                
                // A line stores its endpoints in the H or F coordinate set that matches its page
                // part. Header uses HXA to HYB; otherwise, with Body hidden, only Footer remains
                // and FXA to FYB are used. The default line runs flat from (10,10) to (110,10),
                // 100 units long.
                if (RPH.IsChecked.GetValueOrDefault())
                {
                    F.StartPoint = "H";
                    F.EndPoint = "H";

                    F.HXA = 10; F.HYA = 10;
                    F.HXB = 110; F.HYB = 10;
                }
                else
                {
                    F.StartPoint = "F";
                    F.EndPoint = "F";

                    F.FXA = 10; F.FYA = 10;
                    F.FXB = 110; F.FYB = 10;
                }

                F.Thickness = 1;
            }

            if (RCR.IsChecked.GetValueOrDefault())
            {
                F = new GraphicalField(this.GraphicalDocument, PrintControlType.Rectangle);
                // Uses the same scheme as the line; the corners (10,10) and (110,30) give a 100 by
                // 20 rectangle.
                if (RPH.IsChecked.GetValueOrDefault())
                {
                    F.StartPoint = "H";
                    F.EndPoint = "H";

                    F.HXA = 10; F.HYA = 10;
                    F.HXB = 110; F.HYB = 30;
                }
                else
                {
                    F.StartPoint = "F";
                    F.EndPoint = "F";

                    F.FXA = 10; F.FYA = 10;
                    F.FXB = 110; F.FYB = 30;
                }

                F.Thickness = 1;
            }

            // Header takes priority, then Body, and otherwise Footer.
            F.PagePart = (RPH.IsChecked.GetValueOrDefault()) ? "H" :
                            (RPB.IsChecked.GetValueOrDefault()) ? "B" : "F";

            // An empty box leaves Description as the constructor set it. Text made only of spaces
            // passes this check and is stored trimmed to an empty string.
            if (!string.IsNullOrEmpty(this.Description.Text))
            {
                F.Description = this.Description.Text.Trim();
            }

            this.Close();
        }
    }
}
