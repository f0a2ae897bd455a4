/*
 * A dialog that creates one GraphicalField for the GraphicalDocument the caller assigns. The
 * field's kind comes from one of the radio buttons RCT, RCF, RCI, RCL and RCR, and its page part
 * from RPH, RPB or neither. Control_Checked hides the RPB option while a line or rectangle kind is
 * checked. Add_Click builds the field with fixed starting geometry, sets PagePart and an optional
 * description, then closes. Cancel closes without building anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Designers
{
    public partial class AddControl : Window
    {
        public GraphicalDocument GraphicalDocument;
        /// <summary>
        /// Stays false until Window_Loaded runs, so Control_Checked ignores every Checked event
        /// raised before the window has loaded.
        /// </summary>
        private bool Started;

        public AddControl()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Description.ToolTip = "Give a brief description\nabout this control for locating it in the form quickly.";
            Started = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Control_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Lines and rectangles cannot use the RPB page part. If it was checked, the
                // selection moves to RPH before RPB is collapsed, so no hidden option stays
                // checked.
                if (RCL.IsChecked == true || RCR.IsChecked == true)
                {
                    if (RPB.IsChecked == true)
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
            GraphicalField Figure = null;
            if (RCT.IsChecked == true)
            {
                Figure = new GraphicalField(GraphicalDocument, PrintControlType.Text);
                Figure.Top = 10;
                Figure.Left = 10;
                Figure.Text = "Sample Text";
                Figure.Width = 100;
                Figure.Height = 20;
            }
            if (RCF.IsChecked == true)
            {
                Figure = new GraphicalField(GraphicalDocument, PrintControlType.Field);
                Figure.Top = 10;
                Figure.Left = 10;
                Figure.Name = "BlankField";
                Figure.Width = 100;
                Figure.Height = 20;
            }
            if (RCI.IsChecked == true)
            {
                Figure = new GraphicalField(GraphicalDocument, PrintControlType.Image);
                Figure.Top = 10;
                Figure.Left = 10;
                Figure.Width = 75;
                Figure.Height = 75;
            }
            if (RCL.IsChecked == true)
            {
                Figure = new GraphicalField(GraphicalDocument, PrintControlType.Line);
                // Lines keep their endpoints in either the H-prefixed or the F-prefixed coordinate
                // set, chosen by the page part. The else branch only needs to cover F because RPB
                // is collapsed and unchecked for this kind. Either way the result is a horizontal
                // line from (10,10) to (110,10), 100 units long.
                if (RPH.IsChecked == true)
                {
                    Figure.StartPoint = "H";
                    Figure.EndPoint = "H";
                    Figure.HXA = 10;
                    Figure.HYA = 10;
                    Figure.HXB = 110;
                    Figure.HYB = 10;
                }
                else
                {
                    Figure.StartPoint = "F";
                    Figure.EndPoint = "F";
                    Figure.FXA = 10;
                    Figure.FYA = 10;
                    Figure.FXB = 110;
                    Figure.FYB = 10;
                }
                Figure.Thickness = 1;
            }
            if (RCR.IsChecked == true)
            {
                Figure = new GraphicalField(GraphicalDocument, PrintControlType.Rectangle);
                // The same H/F choice as for lines, but the corners (10,10) and (110,30) give a
                // rectangle 100 wide and 20 high.
                if (RPH.IsChecked == true)
                {
                    Figure.StartPoint = "H";
                    Figure.EndPoint = "H";
                    Figure.HXA = 10;
                    Figure.HYA = 10;
                    Figure.HXB = 110;
                    Figure.HYB = 30;
                }
                else
                {
                    Figure.StartPoint = "F";
                    Figure.EndPoint = "F";
                    Figure.FXA = 10;
                    Figure.FYA = 10;
                    Figure.FXB = 110;
                    Figure.FYB = 30;
                }
                Figure.Thickness = 1;
            }
            // RPH gives "H", otherwise RPB gives "B", otherwise "F". For example, a text field
            // with RPB checked gets "B".
            Figure.PagePart = (RPH.IsChecked == true ? "H" : (RPB.IsChecked == true ? "B" : "F"));
            // The description is set only when the box has text. Whitespace-only text is stored as
            // an empty string after Trim.
            if (!string.IsNullOrEmpty(Description.Text))
            {
                Figure.Description = Description.Text.Trim();
            }
            Close();
        }
    }
}
