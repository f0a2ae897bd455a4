/*
 * Shows nine landed-cost options from Settings as checkboxes and saves them back. Window_Loaded
 * fills the checkboxes from Settings and keeps the table from Settings.SettingTable in T.
 * Save_Click empties T, adds one "B" row per option holding "Y" or "N", and Save_Settings numbers
 * the rows and sends the whole table to ONEX.LANDSETTINGS as one structured parameter of type
 * ONEX.SETTINGTYPE. The in-memory Settings change only after that call succeeds, and the window
 * then closes. Saving depends on Window_Loaded having set T first.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for LandSettings.xaml
    /// </summary>
    public partial class LandSettings : Window
    {
        /// <summary>
        /// Row buffer sent as the table-valued parameter, so its columns (PROPERTY, TYPE, the value
        /// columns and COUNTER) must match ONEX.SETTINGTYPE; it is assigned in Window_Loaded and
        /// must be set before AddRow or RowNumber run.
        /// </summary>
        DataTable T;

        public LandSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                T = Settings.SettingTable();
                // The caption includes the current tax system name, and AutoLandGST reuses the
                // same caption.
                LandGST.Content = "Add " + Settings.Global.TaxSystem + " to Cost [ Landed Cost ]";
                AutoLandGST.Content = LandGST.Content;

                BulkLand.IsChecked = Settings.BulkLand;
                LandDiscount.IsChecked = Settings.LandDiscount;
                LandGST.IsChecked = Settings.LandGST;
                LandExpense.IsChecked = Settings.LandExpense;
                LandFOC.IsChecked = Settings.LandFOC;
                LandMrp.IsChecked = Settings.LandMrp;
                LandPurchase.IsChecked = Settings.LandPurchase;
                AutoLand.IsChecked = Settings.AutoLand;
                AutoLandGST.IsChecked = Settings.AutoLandGST;
            }
            catch (Exception Ex)
            {
                // On a load failure the window is passed to WinExtension.Invalidate before the
                // error is shown.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void RowNumber()
        {
            // Numbers the rows 1 to n in their current order; the compound assignment increments
            // before storing, so with the nine rows from Save_Click, COUNTER runs from 1 to 9.
            int COUNTER = 0;
            for (int iRow = 0; iRow <= T.Rows.Count - 1; iRow++)
            {
                T.Rows[iRow]["COUNTER"] = COUNTER += 1;
            }
        }

        /// <summary>
        /// Appends one row whose Type code picks the single value column that is filled; CSBValue
        /// serves "C", "S" and "B", and an unknown code sets only PROPERTY and TYPE. For "D",
        /// DateValue must be non-null because .Value is read.
        /// </summary>
        public void AddRow(string Property, string Type, string CSBValue = "", int IntegerValue = 0, decimal DecimalValue = 0, DateTime? DateValue = null)
        {
            DataRow _row = T.NewRow();
            _row["PROPERTY"] = Property;
            _row["TYPE"] = Type;

            switch (Type)
            {
                case "C":
                    _row["CHARVALUE"] = CSBValue;
                    break;
                case "S":
                    _row["STRINGVALUE"] = CSBValue;
                    break;
                case "B":
                    _row["BOOLEANVALUE"] = CSBValue;
                    break;
                case "I":
                    _row["INTEGERVALUE"] = IntegerValue;
                    break;
                case "M":
                    _row["DECIMALVALUE"] = DecimalValue;
                    break;
                case "D":
                    _row["DATETIMEVALUE"] = DateValue.Value;
                    break;
            }
            T.Rows.Add(_row);
        }


        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Removes the loaded rows but keeps the schema, so only the nine options below are
            // sent.
            T.Rows.Clear();

            // A null (indeterminate) IsChecked is stored as "N", the same as unchecked.
            AddRow("BulkLand", "B", BulkLand.IsChecked == true ? "Y" : "N");
            AddRow("LandDiscount", "B", LandDiscount.IsChecked == true ? "Y" : "N");
            AddRow("LandGST", "B", LandGST.IsChecked == true ? "Y" : "N");
            AddRow("LandExpense", "B", LandExpense.IsChecked == true ? "Y" : "N");
            AddRow("LandFOC", "B", LandFOC.IsChecked == true ? "Y" : "N");
            AddRow("LandMrp", "B", LandMrp.IsChecked == true ? "Y" : "N");
            AddRow("LandPurchase", "B", LandPurchase.IsChecked == true ? "Y" : "N");
            AddRow("AutoLand", "B", AutoLand.IsChecked == true ? "Y" : "N");
            AddRow("AutoLandGST", "B", AutoLandGST.IsChecked == true ? "Y" : "N");

            Save_Settings();
        }

        private bool Save_Settings()
        {
            bool Done = false;
            SqlConnection SqlConnection = null;
            try
            {
                // Numbering happens just before sending, after all rows have been added.
                RowNumber();
                SqlConnection = ConnectionString.GetConnection();
                SqlCommand SqlCommand = new SqlCommand(@"EXEC ONEX.LANDSETTINGS @OPERATOR, @SESSION, @SETTING;", SqlConnection);
                SqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                SqlCommand.Parameters.Add("@SETTING", SqlDbType.Structured);
                SqlCommand.Parameters["@SETTING"].TypeName = "ONEX.SETTINGTYPE";
                SqlCommand.Parameters["@SETTING"].Value = T;

                SqlCommand.ExecuteNonQuery();

                // Reached only after ExecuteNonQuery returns, so a failed save leaves the
                // in-memory Settings unchanged.
                Settings.BulkLand = BulkLand.IsChecked.Value;
                Settings.LandDiscount = LandDiscount.IsChecked.Value;
                Settings.LandGST = LandGST.IsChecked.Value;
                Settings.LandExpense = LandExpense.IsChecked.Value;
                Settings.LandFOC = LandFOC.IsChecked.Value;
                Settings.LandMrp = LandMrp.IsChecked.Value;
                Settings.LandPurchase = LandPurchase.IsChecked.Value;
                Settings.AutoLand = AutoLand.IsChecked.Value;
                Settings.AutoLandGST = AutoLandGST.IsChecked.Value;


                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // The connection is closed on success and on failure.
                ConnectionString.CloseConnection(SqlConnection);
            }
            // On failure the window stays open with the user's choices still shown.
            if (Done)
            {
                AlertBox.MessageBoxEx("Saved" + "\n" + this.Title, this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }
            return Done;
        }

    }
}
