/*
 * Shows the long description of one goods item and, when editing is allowed, saves it. The caller
 * sets Goods, GoodsName and IsEdit before the window loads. Loading reads the text and applies the
 * italic and width settings. Saving calls a stored procedure with the operator, session, item and
 * text, then confirms. The window stays open until OK is pressed, and OK does not save.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dorleno.Miscellaneous
{
    public partial class LongText : Window
    {
        public int Goods;
        public string GoodsName;
        /// <summary>
        /// When false, the box becomes read-only and Save is hidden.
        /// </summary>
        public bool IsEdit;

        public LongText()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Entity.Content = GoodsName;

            if (IsEdit == false)
            {
                LongBox.IsReadOnly = true;
                SaveButton.Visibility = Visibility.Collapsed;
            }

            // This runs after the read-only setup, so a failed read can still hide Save.
            GetData();

            LongBox.FontStyle = Settings.MDItalic ? FontStyles.Italic : FontStyles.Normal;
            SetWidth();

            LongBox.Focus();

        }

        /// <summary>
        /// Padding and border are added to MDWidth so the text area itself gets that width. For
        /// example, MDWidth 400 with padding 4+4 and border 1+1 gives a width of 410.
        /// </summary>
        private void SetWidth()
        {
            // calculate width from Settings.MDWidth
            LongBox.Width = Settings.MDWidth + LongBox.Padding.Left + LongBox.Padding.Right + LongBox.BorderThickness.Left + LongBox.BorderThickness.Right;
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT LONGTEXT FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;", Connection);
                Command.Parameters.AddWithValue("@GOODS", Goods);
                // If there is no GOODSINFO row, or LONGTEXT is NULL, the box is left empty.
                LongBox.Text = Command.ExecuteScalar() as string;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                // Hiding Save after a failed read keeps the unloaded box from being saved over the
                // stored text.
                SaveButton.Visibility = Visibility.Collapsed;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs whether the read succeeded or failed.
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void SaveData()
        {
            bool Saved = false;
            SqlConnection Connection = null;

            try
            {
                // The text is validated and then trimmed. An empty result is still sent and saved.
                string LongText = Utility.GetValidatedSQLText(LongBox.Text).Trim();

                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEGOODSLONGTEXT @OPERATOR, @SESSION, @GOODS, @TEXT; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GOODS", Goods);
                Command.Parameters.AddWithValue("@TEXT", LongText);

                Command.ExecuteNonQuery();

                Saved = true;
            }
            catch (Exception ex)
            {
                Saved = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // The confirmation appears only after a successful save, once the connection is
            // closed.
            if (Saved == true)
            {
                AlertBox.MessageBoxEx(GoodsName + "\n" + "Saved the description of this item.",
                                        "",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
            }

            // Focus returns to the box after both success and failure, since saving does not close
            // the window.
            LongBox.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }
    }
}
