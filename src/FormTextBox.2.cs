/*
 * A WPF TextBox that takes its colours from AllColors and uses a white caret when Settings.IsDark
 * is set. In single-line mode, pressing Enter moves focus to the next control.
 */
using Microsoft.Data.SqlClient;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Dorleno
{
    public class FormTextBox : TextBox
    {
        public FormTextBox()
        {
            this.KeyDown += FormTextBox_KeyDown;

            Background = AllColors.TextBoxBackground;
            Foreground = AllColors.LabelBrush;
            BorderBrush = AllColors.BorderBrush;
            if (Settings.IsDark)
            {
                CaretBrush = System.Windows.Media.Brushes.White;
            }
        }

        private void FormTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Multi-line boxes keep Enter for new lines. Marking the key handled stops the TextBox
            // from also processing it.
            if (!AcceptsReturn)
            {
                if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
            }
        }
    }
}
