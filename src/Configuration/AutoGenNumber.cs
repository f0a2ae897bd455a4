/*
 * Window for editing the templates used to generate numbers automatically: a shared pair of batch
 * and serial templates, plus one template for each chosen goods item. On load it sets the captions
 * and the AnyBase box from Settings, then calls GetData, which reads the two shared templates from
 * ONEX.AUTONUMBER. Save_Click and SaveGoods_Click check the widths and pass the values to stored
 * procedures. Goods_Selected reloads the item template whenever the chosen item changes. Each
 * database step opens its own connection and closes it in a finally block.
 */
namespace Dorleno.Configuration
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for AutoGenNumber.xaml
    /// </summary>
    public partial class AutoGenNumber : Window, IComponentConnector
    {
        public AutoGenNumber()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Title = "Serial and " + Settings.BatchCaption + " Number Templates";
                this.TCaption.Text = "Templates for Generating Numbers Automatically";
                this.ICaption.Text = "Item Specific Serial and " + Settings.BatchCaption + " Numbers";

                this.Legend.FontFamily = new System.Windows.Media.FontFamily(Settings.FixedFont);
                this.Legend.Text = GlobalStrings.SerialLegend;
                // The legend panel starts hidden; Help_Click shows it and Legend_Close hides it
                // again.
                this.LBorder.Visibility = Visibility.Hidden;

                this.AnyBase.IsChecked = Settings.AnyBase;

                // Loading runs last, after the captions are set, so an error while reading the
                // templates is reported under the new window title.
                this.GetData();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the two shared template pairs from rows whose TYPE is 'B' or 'S'. A 'B' row sets
        /// BP and BW, and an 'S' row sets SP and SW. If several rows share a type, the last one
        /// read wins; a type with no row leaves its controls unchanged. The connection is closed in
        /// finally whether or not the read fails.
        /// </summary>
        public void GetData()
        {
            SqlConnection connection = null;

            try
            {
                connection = ConnectionString.GetConnection();

                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.AUTONUMBER WHERE TYPE = 'B' OR TYPE = 'S';", connection);

                DataSet dataSet = new DataSet();

                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);

                dataAdapter.Fill(dataSet, "T");

                foreach (DataRow row in dataSet.Tables["T"].Rows)
                {
                    if ((string)row["TYPE"] == "B")
                    {
                        this.BP.Text = (string)row["SNOFORMAT"];

                        this.BW.OriginalAmount = (int)row["WIDTH"];
                    }

                    if ((string)row["TYPE"] == "S")
                    {
                        this.SP.Text = (string)row["SNOFORMAT"];

                        this.SW.OriginalAmount = (int)row["WIDTH"];
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Saves both shared templates in one stored procedure call. The success flag keeps the
        /// confirmation outside the try block, so it appears only after the connection is closed
        /// and only if no step threw.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            SqlConnection connection = null;

            try
            {
                string bp = Utility.GetValidatedSQLText(this.BP.Text).Trim();

                int bw = (int)this.BW.OriginalAmount;

                string sp = Utility.GetValidatedSQLText(this.SP.Text).Trim();

                int sw = (int)this.SW.OriginalAmount;

                // Both widths must be at least 6. For example, BW 8 with SW 5 is rejected before
                // any connection is opened, and the error is shown by the catch below.
                if (bw < 6 || sw < 6)
                {
                    throw new DorlenoException("Number Width can not be less than 6 !");
                }

                connection = ConnectionString.GetConnection();

                SqlCommand command = new SqlCommand("EXEC ONEX.AUTOGENNUMBER @OPERATOR, @SESSION, @BP, @BW, @SP, @SW, @ANYBASE; ", connection);

                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);

                command.Parameters.AddWithValue("@SESSION", Settings.Session);

                command.Parameters.AddWithValue("@BP", bp);

                command.Parameters.AddWithValue("@BW", bw);

                command.Parameters.AddWithValue("@SP", sp);

                command.Parameters.AddWithValue("@SW", sw);

                // The check box state is sent as 'Y' or 'N' rather than as a boolean.
                command.Parameters.AddWithValue("@ANYBASE", this.AnyBase.IsChecked.Value ? "Y" : "N");

                command.ExecuteNonQuery();

                success = true;
            }
            catch (Exception ex)
            {
                success = false;

                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }

            if (success == true)
            {
                AlertBox.MessageBoxEx("Saved templates !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Legend_Close(object sender, MouseButtonEventArgs e)
        {
            this.LBorder.Visibility = Visibility.Hidden;
        }

        private void Help_Click(object sender, MouseButtonEventArgs e)
        {
            this.LBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Saves the template for the single item picked in Goods through its own stored procedure;
        /// the shared templates are not touched.
        /// </summary>
        private void SaveGoods_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            SqlConnection connection = null;

            try
            {
                // An ID of 0 means no item is chosen, so nothing is sent to the database.
                if (this.Goods.ID == 0)
                {
                    throw new DorlenoException("Please select an item before saving !");
                }

                string gp = Utility.GetValidatedSQLText(this.GP.Text).Trim();

                int gw = (int)this.GW.OriginalAmount;

                if (gw < 6)
                {
                    throw new DorlenoException("Number Width can not be less than 6 !");
                }

                connection = ConnectionString.GetConnection();

                SqlCommand command = new SqlCommand("EXEC ONEX.AUTOGENGNUMBER @OPERATOR, @SESSION, @GOODS, @GP, @GW; ", connection);

                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);

                command.Parameters.AddWithValue("@SESSION", Settings.Session);

                command.Parameters.AddWithValue("@GOODS", this.Goods.ID);

                command.Parameters.AddWithValue("@GP", gp);

                command.Parameters.AddWithValue("@GW", gw);

                command.ExecuteNonQuery();

                success = true;
            }
            catch (Exception ex)
            {
                success = false;

                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }

            if (success == true)
            {
                AlertBox.MessageBoxEx("Saved template for\n" + this.Goods.EntityName + " !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Resets the item template fields to an empty prefix and width 6 before looking up the
        /// newly chosen item. An item with no stored template, or a cleared selection, therefore
        /// never shows the previous item's values.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            this.GP.Text = "";

            this.GW.OriginalAmount = 6;

            if (this.Goods.ID > 0)
            {
                SqlConnection connection = null;

                try
                {
                    connection = ConnectionString.GetConnection();

                    SqlCommand command = new SqlCommand("SELECT * FROM ONEX.AUTONUMBER WHERE GOODS = @GOODS;", connection);

                    command.Parameters.AddWithValue("@GOODS", this.Goods.ID);

                    DataSet dataSet = new DataSet();

                    SqlDataAdapter dataAdapter = new SqlDataAdapter(command);

                    dataAdapter.Fill(dataSet, "T");

                    DataTable dataTable = dataSet.Tables["T"];

                    // Only exactly one matching row is loaded; with no rows, or with more than
                    // one, the defaults set above stay.
                    if (dataTable.Rows.Count == 1)
                    {
                        this.GP.Text = (string)dataTable.Rows[0]["SNOFORMAT"];

                        this.GW.OriginalAmount = (int)dataTable.Rows[0]["WIDTH"];
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate();

                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }
            }
        }
    }
}
