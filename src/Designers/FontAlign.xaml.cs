/*
 * Edits the font, colours, alignment and wrapping of one GraphicalField, which the caller sets
 * before showing the window. Each editor's Loaded handler copies its part of the field into that
 * editor. Save_Click copies every value back, turning check boxes into "Y" or "N" strings, then
 * closes; Cancel closes without writing.
 */
using System;
using System.Windows;

namespace Dorleno.Designers
{
    public partial class FontAlign
    {
        public GraphicalField GraphicalField;

        public FontAlign()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Loading

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = GraphicalField.Description;
                // Only an exact "Y" ticks Wrap; any other value, null included, leaves it
                // unticked.
                Wrap.IsChecked = GraphicalField.MultiLine == "Y" ? true : false;
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");
            }
        }

        private void FontBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Set as they are, so a font or size that the lists lack (10.5) is kept on save.
            FontBox.SelectedFontName = GraphicalField.FontName;
            FontBox.SelectedFontSize = GraphicalField.FontSize;
            // Bold and italic follow the same "Y" rule; Save writes "N" for an unticked or
            // indeterminate box.
            FontBox.BoldBox.IsChecked = GraphicalField.Bold == "Y" ? true : false;
            FontBox.ItalicBox.IsChecked =  GraphicalField.Italic == "Y" ? true : false;
        }

        private void Foreground_Loaded(object sender, RoutedEventArgs e)
        {
            FGBox.Color = GraphicalField.Foreground;
        }

        private void Background_Loaded(object sender, RoutedEventArgs e)
        {
            BGBox.Color = GraphicalField.Background;
        }

        private void Alignment_Loaded(object sender, RoutedEventArgs e)
        {
            ALBox.HAlign = GraphicalField.HAlignment;
            ALBox.VAlign = GraphicalField.VAlignment;
        }

        #endregion
        #region Save / Cancel

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every value is written here at once, so the field changes only on Save; closing any
        /// other way leaves it as it was loaded.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            GraphicalField.FontName = FontBox.SelectedFontName;
            GraphicalField.FontSize = FontBox.SelectedFontSize;
            GraphicalField.Bold = FontBox.BoldBox.IsChecked.GetValueOrDefault() ? "Y" : "N";
            GraphicalField.Italic = FontBox.ItalicBox.IsChecked.GetValueOrDefault() ? "Y" : "N";

            GraphicalField.Foreground = FGBox.Color;
            GraphicalField.Background = BGBox.Color;
            GraphicalField.HAlignment = ALBox.HAlign;
            GraphicalField.VAlignment = ALBox.VAlign;
            GraphicalField.MultiLine = Wrap.IsChecked.GetValueOrDefault() ? "Y" : "N";

            Close();
        }

        #endregion
    }
}
