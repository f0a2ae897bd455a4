/*
 * Edits the operator's appearance settings: grid and window fonts and sizes, grid rows, highlight
 * and grid colours, the title bar, and point-of-sale font size and rows. It also manages two local
 * marker files for dark theme and POS mode. Window_Loaded fills the controls from Settings, the
 * system font list and the existence of the marker files, then sets Started. After that, selection
 * changes redraw the samples through SetControls, and the title bar and dark theme boxes clear
 * each other. Save_Click writes everything through one stored procedure call, then creates or
 * deletes the marker files, and closes only on success.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for Appearance.xaml
    /// </summary>
    public partial class Appearance : Window
    {
        /// <summary>
        /// Stays false while Window_Loaded fills the controls, so events fired by that filling
        /// neither run SetControls nor clear the other check box. SetControls would otherwise parse
        /// combo boxes whose SelectedItem is still null, and Double.Parse throws on null.
        /// </summary>
        public bool Started = false;
        public List<string>? FontList { get; set; }
        /// <summary>
        /// Shared by the font size and row combo boxes, so every size and row count ranges from 6
        /// to 18.
        /// </summary>
        public List<string> NumberList { get; set; } = new List<string>(["6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16", "17", "18"]);

        public Appearance()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilt on each load from the installed font families, using each family's string
            // form so the names saved in Settings can be matched through SelectedValue.
            FontList = [];

            foreach (FontFamily item in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                FontList.Add(item.ToString());
            }

            GridFontName.ItemsSource = FontList;
            GridFontName.SelectedValue = Settings.GridFontFamily;

            GridFontSize.ItemsSource = NumberList;
            // The stored size is truncated to an int before matching, so 10.5 selects "10".
            GridFontSize.SelectedValue = ((int)Settings.GridFontSize).ToString();

            Rows.ItemsSource = NumberList;
            Rows.SelectedValue = Settings.GridRows.ToString();

            HighlightColor.SelectedItem = Settings.GridRowBackground;
            Odd.IsChecked = Settings.GridOddRows;
            GridColor.SelectedItem = Settings.GridColor;

            WindowFontName.ItemsSource = FontList;
            WindowFontName.SelectedValue = Settings.FontFamily;

            WindowFontSize.ItemsSource = NumberList;
            WindowFontSize.SelectedValue = ((int)Settings.FontSize).ToString();

            Draggable.IsChecked = Settings.ShowWindowTitleBar;

            // Dark theme is on exactly when its marker file exists. The title bar box is cleared
            // by hand here because Dark_Check is still gated by Started.
            if (File.Exists(DarkTheme.FileName))
            {
                DTheme.IsChecked = true;
                Draggable.IsChecked = false;
            }

            POSFontSize.ItemsSource = NumberList;
            POSFontSize.SelectedValue = ((int)Settings.POSFontSize).ToString();

            POSRows.ItemsSource = NumberList;
            POSRows.SelectedValue = Settings.POSRows.ToString();

            // POS mode likewise follows the existence of its marker file, not a Settings value.
            if (File.Exists(CommonProperties.POSFile))
            {
                POS.IsChecked = true;
            }

            // Draws the samples once now, because Selection_Changed ignored every change made
            // above.
            SetControls();
            Started = true;
        }

        /// <summary>
        /// Applies the current combo box strings to the samples. For example, "12" becomes font
        /// size 12.0 and "LightBlue" becomes a solid brush through ColorConverter.
        /// </summary>
        public void SetControls()
        {
            GridSample.FontSize = Double.Parse((string)GridFontSize.SelectedItem);
            HighlightSample.FontSize = Double.Parse((string)GridFontSize.SelectedItem);
            HighlightSample.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)HighlightColor.SelectedItem));
            WindowSample.FontSize = Double.Parse((string)WindowFontSize.SelectedItem);
            GridColorSample.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)GridColor.SelectedItem));
        }

        private void Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;
            SqlConnection? conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                // Values go to ONEX.SAVEFEATURES in this positional order, keyed by operator and
                // session.
                SqlCommand _sqlCommand = new SqlCommand("EXEC ONEX.SAVEFEATURES @OPERATOR, @SESSION, @GRIDFONTFAMILY, @GRIDFONTSIZE, @GRIDROWS, @GRIDHIGHLIGHTCOLOR, @GRIDODDROWS," +
                      " @GRIDCOLOR, @WINDOWFONTFAMILY, @WINDOWFONTSIZE, @TITLEBAR, @POSFONTSIZE, @POSROWS;", conn);

                _sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                _sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                _sqlCommand.Parameters.AddWithValue("@GRIDFONTFAMILY", (string)GridFontName.SelectedItem);
                // Sizes are sent as decimal and row counts as int, both parsed from the selected
                // strings.
                _sqlCommand.Parameters.AddWithValue("@GRIDFONTSIZE", decimal.Parse((string)GridFontSize.SelectedItem));
                _sqlCommand.Parameters.AddWithValue("@GRIDROWS", int.Parse((string)Rows.SelectedItem));
                _sqlCommand.Parameters.AddWithValue("@GRIDHIGHLIGHTCOLOR", (string)HighlightColor.SelectedItem);
                // Check boxes are sent as "Y" or "N", and an indeterminate state counts as
                // unchecked.
                _sqlCommand.Parameters.AddWithValue("@GRIDODDROWS", Odd.IsChecked.GetValueOrDefault() ? "Y" : "N");
                _sqlCommand.Parameters.AddWithValue("@GRIDCOLOR", (string)GridColor.SelectedItem);
                _sqlCommand.Parameters.AddWithValue("@WINDOWFONTFAMILY", (string)WindowFontName.SelectedItem);
                _sqlCommand.Parameters.AddWithValue("@WINDOWFONTSIZE", decimal.Parse((string)WindowFontSize.SelectedItem));
                _sqlCommand.Parameters.AddWithValue("@TITLEBAR", Draggable.IsChecked.GetValueOrDefault() ? "Y" : "N");
                _sqlCommand.Parameters.AddWithValue("@POSFONTSIZE", decimal.Parse((string)POSFontSize.SelectedItem));
                _sqlCommand.Parameters.AddWithValue("@POSROWS", int.Parse((string)POSRows.SelectedItem));

                _sqlCommand.ExecuteNonQuery();

                // Marker files change only after the database call succeeds, so if it throws they
                // stay as they were. A file error after that point leaves the database saved but
                // the window open.
                if (DTheme.IsChecked.GetValueOrDefault())
                {
                    if (!File.Exists(DarkTheme.FileName))
                    {
                        File.WriteAllText(DarkTheme.FileName, "Y");
                    }
                }
                else
                {
                    if (File.Exists(DarkTheme.FileName))
                    {
                        File.Delete(DarkTheme.FileName);
                    }
                }

                if (POS.IsChecked.GetValueOrDefault())
                {
                    if (!File.Exists(CommonProperties.POSFile))
                    {
                        // Written only when missing, so an existing POS file keeps its content.
                        // New content is the current time in the global date format, passed
                        // through Utility.StringToBase64String.
                        File.WriteAllText(CommonProperties.POSFile, Utility.StringToBase64String(DateTime.Now.ToString(Settings.Global.DateTimeFormatString)));
                    }
                }
                else
                {
                    if (File.Exists(CommonProperties.POSFile))
                    {
                        File.Delete(CommonProperties.POSFile);
                    }
                }

                Saved = true;

            }
            catch (Exception EX)
            {
                Saved = false;
                ExceptionMessage.ShowError(EX, Title);
            }
            finally
            {
                // Runs on every path, including when GetConnection threw and conn is still null.
                ConnectionString.CloseConnection(conn);
            }

            // Closing stays outside the try, so any error keeps the window open for another
            // attempt.
            if (Saved)
            {
                Close();
            }
        }

        /// <summary>
        /// Only Checked is handled, so checking either box clears the other while unchecking leaves
        /// it alone. User clicks can therefore leave both off but never both on.
        /// </summary>
        private void Drag_Check(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                DTheme.IsChecked = false;
            }
        }

        private void Dark_Check(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Draggable.IsChecked = false;
            }
            
        }
    }
}
