/*
 * A WPF TextBox coloured from AllColors. Unless it accepts returns, pressing Enter moves focus to
 * the next focusable control instead.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
	public class FormTextBox : TextBox
    {
        public FormTextBox() 
        {
            KeyDown += new KeyEventHandler(this.FormTextBox_KeyDown);
            this.Background = AllColors.TextBoxBackground;
            this.Foreground = AllColors.LabelBrush;
            this.BorderBrush = AllColors.BorderBrush;
            if (Settings.IsDark)
            {
                this.CaretBrush = Brushes.White;
            }
        }

        private void FormTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!AcceptsReturn)
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // Marking the key handled keeps it from reaching other handlers before focus
                    // moves on.
                    e.Handled = true;
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }

}
