/*
 * Lets the operator choose grid, window and POS fonts, sizes, row counts and colours, plus a dark
 * theme and a POS mode, with live previews of the choices. On load each control is set from
 * Settings and from whether the dark theme and POS marker files exist; only then does Started turn
 * true and the preview handlers begin to act. Saving sends every choice to one stored procedure
 * call, then creates or deletes the two marker files to match the check boxes. The window closes
 * only if all of that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration 
{
    public partial class Appearance : Window
    {
        /// <summary>
        /// Stays false while Window_Loaded fills the controls, so handlers that fire during that
        /// setup leave the previews and check boxes alone.
        /// </summary>
        public bool Started = false;

        public List<string> FontList { get; set; }
        /// <summary>
        /// One list of size strings feeds five combo boxes, for font sizes and for row counts
        /// alike; a setting is shown only if its text matches an entry here.
        /// </summary>
        public List<string> NumberList { get; set; } = new List<string>() { "6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16", "17", "18" };

        public Appearance()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilt on every load from the installed system fonts; both font combo boxes share
            // this list.
            FontList = new List<string>();
            foreach (FontFamily FontFamily in Fonts.SystemFontFamilies)
            {
                FontList.Add(FontFamily.ToString());
            }

            GridFontName.ItemsSource = FontList;
            GridFontName.SelectedValue = Settings.GridFontFamily;

            GridFontSize.ItemsSource = NumberList; 
            // The cast to int drops any fraction, so a stored size of 10.5 selects "10", matching
            // the whole-number strings in NumberList.
            GridFontSize.SelectedValue = ((int)Settings.GridFontSize).ToString();

            Rows.ItemsSource = NumberList;
            Rows.SelectedValue = Settings.GridRows.ToString();

            HighlightColor.SelectedItem = Settings.GridRowBackground;
            // IsChecked is a nullable bool, and Equals(true) turns anything but true into false.
            Odd.IsChecked = Settings.GridOddRows.Equals(true);

            GridColor.SelectedItem = Settings.GridColor;

            WindowFontName.ItemsSource = FontList;
            WindowFontName.SelectedValue = Settings.FontFamily;

            WindowFontSize.ItemsSource = NumberList;
            WindowFontSize.SelectedValue = ((int)Settings.FontSize).ToString();

            Draggable.IsChecked = Settings.ShowWindowTitleBar.Equals(true);

            // The dark theme is on whenever its marker file exists, and it switches the title bar
            // option off because the two options exclude each other.
            if (System.IO.File.Exists(DarkTheme.FileName))
            {
                DTheme.IsChecked = true;
                Draggable.IsChecked = false;
            }

            POSFontSize.ItemsSource = NumberList;
            POSFontSize.SelectedValue = ((int)Settings.POSFontSize).ToString();

            POSRows.ItemsSource = NumberList;
            POSRows.SelectedValue = Settings.POSRows.ToString();

            // POS mode is likewise read from whether its marker file exists, not from Settings.
            if (System.IO.File.Exists(CommonProperties.POSFile)) POS.IsChecked = true;

            // Don't do this in the XAML.
            SetControls();

            // Set only after SetControls, so preview updates begin once every combo box holds a
            // value.
            Started = true;
        }

        public void SetControls()
        {
            // Each preview is rebuilt from the selected strings; the colour combo boxes must hold
            // colour names or hex strings that ColorConverter can parse.
            GridSample.FontSize = double.Parse((string)GridFontSize.SelectedItem);
            HighlightSample.FontSize = double.Parse((string)GridFontSize.SelectedItem);
            HighlightSample.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)HighlightColor.SelectedItem));
            WindowSample.FontSize = double.Parse((string)WindowFontSize.SelectedItem);
            GridColorSample.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)GridColor.SelectedItem));
        }

        private void Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection changes raised while Window_Loaded assigns item sources and
            // values.
            if (Started) SetControls();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Stays false unless every step in the try block finishes, and only then does the
            // window close.
            bool Passed = false;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEFEATURES @OPERATOR, @SESSION, @GRIDFONTFAMILY, @GRIDFONTSIZE, @GRIDROWS, " +
                    "@GRIDHIGHLIGHTCOLOR, @GRIDODDROWS, @GRIDCOLOR, @WINDOWFONTFAMILY, @WINDOWFONTSIZE, @TITLEBAR, @POSFONTSIZE, @POSROWS;", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GRIDFONTFAMILY", (string)GridFontName.SelectedItem);
                // Sizes go to the database as decimal and row counts as int, parsed from the
                // selected strings.
                Command.Parameters.AddWithValue("@GRIDFONTSIZE", decimal.Parse((string)GridFontSize.SelectedItem));
                Command.Parameters.AddWithValue("@GRIDROWS", int.Parse((string)Rows.SelectedItem));
                Command.Parameters.AddWithValue("@GRIDHIGHLIGHTCOLOR", (string)HighlightColor.SelectedItem);
                // The flags are stored as "Y" or "N"; an unchecked or indeterminate box gives "N".
                Command.Parameters.AddWithValue("@GRIDODDROWS", Odd.IsChecked.Equals(true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@GRIDCOLOR", (string)GridColor.SelectedItem);
                Command.Parameters.AddWithValue("@WINDOWFONTFAMILY", (string)WindowFontName.SelectedItem);
                Command.Parameters.AddWithValue("@WINDOWFONTSIZE", decimal.Parse((string)WindowFontSize.SelectedItem));
                Command.Parameters.AddWithValue("@TITLEBAR", Draggable.IsChecked.Equals(true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@POSFONTSIZE", decimal.Parse((string)POSFontSize.SelectedItem));
                Command.Parameters.AddWithValue("@POSROWS", int.Parse((string)POSRows.SelectedItem));
                Command.ExecuteNonQuery();

                // The marker files are changed only after the database call succeeds, so a failed
                // save leaves both files as they were.
                if (DTheme.IsChecked.Equals(true))
                {
                    if (!System.IO.File.Exists(DarkTheme.FileName)) System.IO.File.WriteAllText(DarkTheme.FileName, "Y");
                }
                else
                {
                    if (System.IO.File.Exists(DarkTheme.FileName)) System.IO.File.Delete(DarkTheme.FileName);
                }

                if (POS.IsChecked.Equals(true))
                {
                    // The POS marker file holds the current time, formatted and turned into
                    // Base64; it is written only if the file is missing, so an existing timestamp
                    // is kept.
                    if (!System.IO.File.Exists(CommonProperties.POSFile)) System.IO.File.WriteAllText(CommonProperties.POSFile, Dorleno.Utility.StringToBase64String(DateTime.Now.ToString(Dorleno.Settings.Global.DateTimeFormatString)));
                }
                else
                {
                    if (System.IO.File.Exists(CommonProperties.POSFile)) System.IO.File.Delete(CommonProperties.POSFile);
                }

                Passed = true;
            }
            catch (Exception Ex)
            {
                Passed = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on failure alike, so the connection is always handed back to
                // be closed.
                ConnectionString.CloseConnection(Connection);
            }

            if (Passed) Close();
        }

        private void Drag_Check(object sender, RoutedEventArgs e)
        {
            // Checking the title bar option clears the dark theme, and Dark_Check does the
            // reverse, so at most one of the two stays checked.
            if (Started) DTheme.IsChecked = false;
        }

        private void Dark_Check(object sender, RoutedEventArgs e)
        {
            if (Started) Draggable.IsChecked = false;
        }
    }
}
