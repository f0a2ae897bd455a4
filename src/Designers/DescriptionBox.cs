/*
 * Edits the description of an existing GraphicalField, which must be set before the window loads.
 * Save stores the trimmed text and closes only when it is not blank; Cancel closes and leaves the
 * field unchanged.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Dorleno.Presentation.Controls;

namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for DescriptionBox.xaml
    /// </summary>
    public partial class DescriptionBox : Window
    {
        public GraphicalField GraphicalField;

        public DescriptionBox()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Description.Text = this.GraphicalField.Description;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Input made only of whitespace counts as empty, so the message shows and the dialog
            // stays open.
            if (this.Description.Text.Trim().Length > 0)
            {
                this.GraphicalField.Description = this.Description.Text.Trim();
                this.Close();
            }
            else
                MessageBox.Show("Description is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
