/*
 * Edits the warehouse settings. On load it copies the current Settings values into two checkboxes
 * and five lookup controls. Each lookup gets its ID first and then reads its data. Save passes all
 * seven values, together with the operator and session, to one stored procedure and closes the
 * window only if the call succeeds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Configuration
{
    public partial class WarehouseSettings : Window
    {
        public WarehouseSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unique.IsChecked = Settings.UniqueBin;
                Barcode.IsChecked = Settings.WBarcode;

                // IDs must be assigned before the ReadData calls below, which load each lookup's
                // data.
                RECTrans.ID = Settings.RECTrans;
                PTAList.ID = Settings.PTAList;
                PICList.ID = Settings.PICList;
                INWTrans.ID = Settings.INWTrans;
                OUTTrans.ID = Settings.OUTTrans;

                RECTrans.ReadData();
                PTAList.ReadData();
                PICList.ReadData();
                INWTrans.ReadData();
                OUTTrans.ReadData();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Response = false;

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC ONEX.WAREHOUSESETTING @OPERATOR, @SESSION, @UNIQUEBIN, @BARCODE, @RECTRANS, @PTALIST, @PICLIST, @INWTRANS, @OUTTRANS;", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // An indeterminate checkbox counts as unchecked and is sent as "N".
                Command.Parameters.AddWithValue("@UNIQUEBIN", Unique.IsChecked.GetValueOrDefault() ? "Y" : "N");
                Command.Parameters.AddWithValue("@BARCODE", Barcode.IsChecked.GetValueOrDefault() ? "Y" : "N");
                Command.Parameters.AddWithValue("@RECTRANS", RECTrans.ID);
                Command.Parameters.AddWithValue("@PTALIST", PTAList.ID);
                Command.Parameters.AddWithValue("@PICLIST", PICList.ID);
                Command.Parameters.AddWithValue("@INWTRANS", INWTrans.ID);
                Command.Parameters.AddWithValue("@OUTTRANS", OUTTrans.ID);
                Command.ExecuteNonQuery();
                Response = true;
            }
            catch (Exception ex)
            {
                // On failure the window stays open with the user's edits, so the save can be tried
                // again.
                Response = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Closes only after the connection has been released, and only when
                // ExecuteNonQuery completed without an exception.
                if (Response)
                {
                    Close();
                }
            }
        }
    }
}
