/*
 * Lets the user edit the document printing settings: font, size, width, the italic and print
 * flags, and serial-number printing with a count per row. On load, the current values are copied
 * from Settings into the controls. Saving validates them and writes them through the
 * ONEX.MDSETTINGS stored procedure. Only after that succeeds are they copied back into Settings
 * and the window closed. Done tells the caller afterwards whether a save went through; a failed
 * save shows the error and leaves the window open for correction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Windows.Documents;
using Microsoft.Win32;


namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for MDSettings.xaml
    /// </summary>
    public partial class MDSettings : Window
    {
        public List<string> FontList { get; set; }
        /// <summary>
        /// Font sizes offered in the size box; the stored size must match one of these strings
        /// exactly to appear selected.
        /// </summary>
        public List<string> NumberList { get; set; } = new List<string>() { "6", "7", "8", "9", "10", "11", "12", "13", "14" };
        /// <summary>
        /// Cleared at the start of each save and set true only after the database write succeeds,
        /// so it stays false on cancel or on a failed save.
        /// </summary>
        public bool Done;


        public MDSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }//Constructor

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FontList = new List<string>();
            // Each installed font family's name becomes one entry, so the stored font shows as
            // selected only if it is still installed.
            foreach (FontFamily item in Fonts.SystemFontFamilies)
            {
                FontList.Add(item.ToString());
            }
            MDFont.ItemsSource = FontList;
            MDFont.SelectedValue = Settings.MDFont;

            MDSize.ItemsSource = NumberList;
            // The stored size is truncated to an integer to match the list entries; for example, a
            // stored 10.5 selects "10".
            MDSize.SelectedValue = ((int)Settings.MDSize).ToString();

            MDWidth.OriginalAmount = Settings.MDWidth;
            MDItalic.IsChecked = Settings.MDItalic;
            MDPrint.IsChecked = Settings.MDPrint;

            PrintSerial.IsChecked = Settings.PrintSerial;
            SerialCount.OriginalAmount = Settings.SerialCount;
        }//Window_Loaded

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Done = false;
            // SelectedItem is null when no font is chosen; the stored font is then sent and kept
            // unchanged.
            string Font = (string)MDFont.SelectedItem ?? Settings.MDFont;
            SqlConnection Connection = null;
            try
            {
                // Validation runs before the connection is opened, so bad input never reaches the
                // database; each throw lands in the catch below, which shows the message.
                if (MDWidth.Amount < 100 || MDWidth.Amount > 800)
                {
                    throw new DorlenoException("Width must be >= 100 and <= 800 !");
                }
                if (SerialCount.Amount <= 0)
                {
                    throw new DorlenoException("# of Serial Numbers in a Row\nmust be greater than zero !");
                }

                Connection = ConnectionString.GetConnection();

                string CmdText = @"EXEC ONEX.MDSETTINGS @OPERATOR, @SESSION, @FONT, @SIZE, @WIDTH, @PRINT, @ITALIC, @SERIAL, @SCOUNT; ";

                SqlCommand Command = new SqlCommand(CmdText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FONT", Font);
                Command.Parameters.AddWithValue("@SIZE", decimal.Parse((string)MDSize.SelectedItem));
                Command.Parameters.AddWithValue("@WIDTH", MDWidth.Amount);
                // The procedure receives every boolean flag as a "Y" or "N" string.
                Command.Parameters.AddWithValue("@PRINT", (bool)MDPrint.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@ITALIC", (bool)MDItalic.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@SERIAL", (bool)PrintSerial.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@SCOUNT", (int)SerialCount.Amount);

                Command.ExecuteNonQuery();

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on every path, including when validation threw before Connection was
                // assigned and it is still null.
                ConnectionString.CloseConnection(Connection);
            }

            // Settings are updated only after the procedure succeeded, so the in-memory values
            // never get ahead of the stored ones.
            if (Done)
            {
                Settings.MDFont = Font;
                Settings.MDSize = decimal.Parse((string)MDSize.SelectedItem);
                Settings.MDWidth = MDWidth.Amount;
                Settings.MDItalic = (bool)MDItalic.IsChecked;
                Settings.MDPrint = (bool)MDPrint.IsChecked;

                Settings.PrintSerial = (bool)PrintSerial.IsChecked;
                Settings.SerialCount = (int)SerialCount.Amount;

                this.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }//MDSettings
}
