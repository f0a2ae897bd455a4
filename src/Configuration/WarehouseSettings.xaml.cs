/*
 * Loads the warehouse defaults from Settings into two check boxes and five entity selectors, and
 * saves them in one stored-procedure call. Window_Loaded gives each selector its ID before calling
 * ReadData on it. Save_Click sends the current choices, together with the operator and session, to
 * ONEX.WAREHOUSESETTING and closes the window only when that call succeeded.
 */
using Microsoft.Data.SqlClient;
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for WarehouseSettings.xaml
    /// </summary>

    public partial class WarehouseSettings : System.Windows.Window
    {
        #region " Initialize Component "

        public WarehouseSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region " Form Events "

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try 
            { 
                Unique.IsChecked = Settings.UniqueBin;
                Barcode.IsChecked = Settings.WBarcode;

                // All five IDs are assigned first, and ReadData runs on each selector only after
                // that.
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
                ExceptionMessage.ShowError(ex, this.Title); 
            }
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// rval decides in the finally block whether the window closes. It is true only after
        /// ExecuteNonQuery returns, so on any error the message is shown and the window stays open
        /// with the user's edits.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool rval = false;

            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("EXEC ONEX.WAREHOUSESETTING @OPERATOR, @SESSION, @UNIQUEBIN, @BARCODE, @RECTRANS, @PTALIST, @PICLIST, @INWTRANS, @OUTTRANS;", con);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The flags are sent as "Y" or "N"; an unset check box counts as "N" because only
                // true maps to "Y".
                cmd.Parameters.AddWithValue("@UNIQUEBIN", (Unique.IsChecked == true) ? "Y" : "N");
                cmd.Parameters.AddWithValue("@BARCODE", (Barcode.IsChecked == true) ? "Y" : "N");
                cmd.Parameters.AddWithValue("@RECTRANS", RECTrans.ID);
                cmd.Parameters.AddWithValue("@PTALIST", PTAList.ID);
                cmd.Parameters.AddWithValue("@PICLIST", PICList.ID);
                cmd.Parameters.AddWithValue("@INWTRANS", INWTrans.ID);
                cmd.Parameters.AddWithValue("@OUTTRANS", OUTTrans.ID);

                cmd.ExecuteNonQuery();

                rval = true;
            }
            catch (Exception ex)
            {
                rval = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // The connection is closed before the window closes, whether the save succeeded or
                // failed.
                ConnectionString.CloseConnection(con);

                if (rval)
                {
                    this.Close();
                }
            }
        }

        #endregion
    }
}
