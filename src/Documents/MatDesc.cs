/*
 * Edits the free-text notes of one inventory line in a dialog. On load the notes box is filled
 * from the line, styled and sized from Settings, and made read-only with only an OK button when
 * the document is in view mode. Save_Click passes the text through GetValidatedSQLText, trims it
 * and stores it on the line before closing, and Pull_Click replaces the text with the goods
 * description.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for MatDesc.xaml
    /// </summary>
    public partial class MatDesc : Window
    {
        public InvetoryObject I;

        public MatDesc()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Goods.Text = I.Name;

            this.Notes.Text = I.Notes;

            this.Notes.FontStyle = Settings.MDItalic ? FontStyles.Italic : FontStyles.Normal;

            SetWidth();

            if (this.I.GenBox.IsViewMode)
            {
                this.SettingsButton.Visibility = Visibility.Hidden;
                this.CancelButton.Visibility = Visibility.Hidden;
                this.SaveButton.Visibility = Visibility.Hidden;
                this.OKButton.Visibility = Visibility.Visible;
                this.Notes.IsReadOnly = true;

                this.OKButton.Focus();
            }
            else this.Notes.Focus();
        }

        private void SetWidth()
        {
            // Adds padding and border widths so the text area itself is exactly the MDWidth
            // setting.
            Notes.Width = (double)Settings.MDWidth + Notes.Padding.Left + Notes.Padding.Right +
                Notes.BorderThickness.Left + Notes.BorderThickness.Right;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If validation throws, the error is shown and the window stays open with the
                // line's notes unchanged.
                this.I.Notes = Notes.Text.GetValidatedSQLText().Trim();
                this.Close();
            }
            catch (Exception X)
            {
                ExceptionMessage.ShowError(X, this.Title);
            }
        }

        private void Pull_Click(object sender, RoutedEventArgs e)
        {
            this.Notes.Text = this.I.Goods.GetDescription();
            this.Notes.Focus();
        }
    }
}
