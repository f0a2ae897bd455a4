/*
 * Edits the name, decimal count and description of one property, exchanging data with the caller
 * through Params. Window_Loaded copies Params into the controls, selects the matching type and
 * shows the decimals field only for type "N". Save_Click validates the input, runs
 * ONEX.EDITPROPERTY and sets Params.Done, and the window closes only after a successful save.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.PropertySystem
{
    public partial class EditProperty : Window
    {
        public bool Started = false;
        /// <summary>
        /// Params must be assigned before the window is shown. The caller reads Done afterwards to
        /// learn whether the edit was saved.
        /// </summary>
        public IOParams Params = null!;
        public EditProperty()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Property.Text = Params.Name;
                ObservableCollection<ListType> EntityCollection = ListType.GetTypeList(ListTypes.PropertyTypes);
                Type.ItemsSource = EntityCollection;
                // The loop does not stop at a match, so the last matching entry wins. If nothing
                // matches, SelectedItem stays null and the cast below throws, which invalidates
                // the window.
                for (int i = 0; i < EntityCollection.Count; i++)
                {
                    if (EntityCollection[i].Type == Params.Type)
                    {
                        Type.SelectedIndex = i;
                    }
                }
                // The type is shown but not sent by Save_Click; only the name, decimals and
                // description are saved.
                Decimals.OriginalAmount = Params.Decimals;
                Description.Text = Params.Description;
                if (((ListType)Type.SelectedItem).Type == "N")
                {
                    DCaption.Visibility = Visibility.Visible;
                    Decimals.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            _ = Property.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection? Connection = null;
                try
                {
                    string Prop = Property.Text.GetValidatedSQLText().Trim();
                    if (string.IsNullOrEmpty(Prop))
                    {
                        throw new DorlenoException("Property name is empty !");
                    }
                    string Desc = Description.Text.GetValidatedSQLText().Trim();
                    int Dec = (int)Decimals.Amount;
                    // More than six decimals is rejected before any connection is opened. For
                    // example, entering 7 shows the message and leaves the window open for
                    // correction.
                    if (Dec > 6)
                    {
                        throw new DorlenoException("Number of decimals can not be\nmore than six !");
                    }
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new("EXEC ONEX.EDITPROPERTY @OPERATOR, @SESSION, @ID, @NAME, @DECIMALS, @DESCRIPTION; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", Prop);
                    Command.Parameters.AddWithValue("@DECIMALS", Dec);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Desc);
                    _ = Command.ExecuteNonQuery();
                    // Done is set only after ExecuteNonQuery returns, so any failure above leaves
                    // it false.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Done is checked after finally, so the connection is already closed when the
                // window closes. On failure the window stays open and focus returns to the name
                // box.
                if (Params.Done)
                {
                    Close();
                    return;
                }
                _ = Property.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
