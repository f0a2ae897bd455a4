/*
 * Edits the Description of a GraphicalField that the caller assigns before the window loads.
 * Loading shows the current text, Save stores the trimmed text and closes but refuses blank or
 * whitespace-only input with a message, and Cancel leaves the field untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Designers
{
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
            Description.Text = GraphicalField.Description;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (Description.Text.Trim().Length > 0)
            {
                GraphicalField.Description = Description.Text.Trim();
                Close();
            }
            else
            {
                MessageBox.Show("Description is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
