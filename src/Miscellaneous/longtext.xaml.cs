/*
 * Shows the long description of one goods item from ONEX.GOODSINFO and, when the caller sets
 * IsEdit, saves edits back through the ONEX.SAVEGOODSLONGTEXT procedure. The caller fills Goods,
 * GoodsName and IsEdit before showing the window; Window_Loaded applies them, loads the text and
 * sizes the box from Settings.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using ThreadingTask = System.Threading.Tasks.Task;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for LongText.xaml
    /// </summary>
    public partial class LongText : Window
    {
        /// <summary>
        /// Goods is the item key used by both the query and the save; GoodsName only labels the
        /// window and the saved message; IsEdit false makes the box read-only and hides Save.
        /// </summary>
        public int Goods;
        public string GoodsName;
        public bool IsEdit;

        public LongText()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Entity.Content = GoodsName;
            if (IsEdit == false)
            {
                LongBox.IsReadOnly = true;
                SaveButton.Visibility = Visibility.Hidden;
            }
            GetData();
            LongBox.FontStyle = Settings.MDItalic ? FontStyles.Italic : FontStyles.Normal;
            SetWidth();
            LongBox.Focus();
        }

        private void SetWidth()
        {
            // MDWidth is the width meant for the text itself, so padding and border on both sides
            // are added. With MDWidth 400, padding 4 and border 1 on each side, the box is 410
            // wide, and the window sizes its width to that content.
            LongBox.Width = (double)Settings.MDWidth + LongBox.Padding.Left + LongBox.Padding.Right + LongBox.BorderThickness.Left + LongBox.BorderThickness.Right;
        }

        public void GetData()
        {
            SqlConnection oConnection = null;
            try
            {

				oConnection = ConnectionString.GetConnection();
                using SqlCommand cmdText = new SqlCommand("SELECT LONGTEXT FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;", oConnection);
                cmdText.Parameters.AddWithValue("@GOODS", Goods);
                LongBox.Text = cmdText.ExecuteScalar() as string;
            }
            catch (Exception ex)
            {
                // A failed load hides Save, so text that did not load cannot be written back over
                // the stored description.
                this.Invalidate();
                SaveButton.Visibility = Visibility.Hidden;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
				ConnectionString.CloseConnection(oConnection);
            }
        }

        private void SaveData()
        {
            bool blnSaved = false;
            SqlConnection oConnection = null;
            try
            {
                // The text passes through GetValidatedSQLText and is then trimmed, so leading and
                // trailing whitespace, including blank lines, is never stored.
                string strText = Utility.GetValidatedSQLText(LongBox.Text).Trim();
                oConnection = ConnectionString.GetConnection();
                using SqlCommand cmdText = new SqlCommand("EXEC ONEX.SAVEGOODSLONGTEXT @OPERATOR, @SESSION, @GOODS, @TEXT; ", oConnection);
                cmdText.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmdText.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmdText.Parameters.AddWithValue("@GOODS", Goods);
                cmdText.Parameters.AddWithValue("@TEXT", strText);
                cmdText.ExecuteNonQuery();
                blnSaved = true;
            }
            catch (Exception ex)
            {
                blnSaved = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
				ConnectionString.CloseConnection(oConnection);
            }
            // The confirmation appears only after the procedure ran without error; either way
            // focus returns to the text box.
            if (blnSaved == true)
            {
                AlertBox.MessageBoxEx(GoodsName + "\nSaved the description of this item.", "", MessageBoxButton.OK, MessageBoxImage.Information, false);
            }
            LongBox.Focus();
        }

        /// <summary>
        /// OK only closes, so unsaved edits are discarded.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

    }

}
