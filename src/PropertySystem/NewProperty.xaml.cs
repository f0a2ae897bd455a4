/*
 * Collects a name, type, decimal count and description for a new property definition and stores it
 * through the ONEX.SAVEPROPERTY procedure. Window_Loaded fills the type list and then sets
 * Started, which Type_Changed needs before it shows or hides the decimals field for type "N".
 * Save_Click validates the input, runs the procedure and returns the new ID in Params.ID with
 * Params.Done set. The window closes only after a successful save.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.PropertySystem
{
    /// <summary>
    /// Interaction logic for NewProperty.xaml
    /// </summary>
    public partial class NewProperty : Window
    {
        public IOParams Params;
        /// <summary>
        /// Stays false until Window_Loaded has filled the type list, so Type_Changed ignores
        /// selection changes that happen before then.
        /// </summary>
        public bool Started;

        public NewProperty()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ********** Private Methods ********** //

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Type.ItemsSource = ListType.GetTypeList(ListTypes.PropertyTypes);
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;

            Property.Focus();
        }

        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // The decimals field is shown only for the number type, yet Save_Click still reads
                // and saves its value when it is hidden.
                if (((ListType)Type.SelectedItem).Type == "N")
                {
                    DCaption.Visibility = Visibility.Visible;
                    Decimals.Visibility = Visibility.Visible;
                }
                else
                {
                    DCaption.Visibility = Visibility.Collapsed;
                    Decimals.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection SQLDB = null;

                try
                {
                    // The name is passed through GetValidatedSQLText and trimmed before the empty
                    // check, so a name of spaces only is rejected.
                    string PropertyName = Utility.GetValidatedSQLText(Property.Text).Trim();

                    if (string.IsNullOrEmpty(PropertyName))
                    {
                        throw new DorlenoException("Property name is empty !");
                    }

                    string PropertyDescription = Utility.GetValidatedSQLText(Description.Text).Trim();

                    string PropertyType = ((ListType)Type.SelectedItem).Type;

                    // The amount is truncated to int, and 7 or more is rejected before any
                    // database work.
                    int PropertyDecimals = (int)Decimals.Amount;

                    if (PropertyDecimals > 6)
                    {
                        throw new DorlenoException("Number of decimals can not be\nmore than six !");
                    }

                    SQLDB = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.SAVEPROPERTY @OPERATOR, @SESSION, @NAME, @TYPE, @DECIMALS, @DESCRIPTION, @ID OUTPUT; ", SQLDB);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@NAME", PropertyName);
                    cmd.Parameters.AddWithValue("@TYPE", PropertyType);
                    cmd.Parameters.AddWithValue("@DECIMALS", PropertyDecimals);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", PropertyDescription);

                    // @ID is declared as an int output so the procedure can hand back the new
                    // property's ID, which is read after ExecuteNonQuery.
                    cmd.Parameters.Add("@ID", SqlDbType.Int);

                    cmd.Parameters["@ID"].Direction = ParameterDirection.Output;

                    cmd.ExecuteNonQuery();

                    // Set the return value

                    Params.ID = (int)cmd.Parameters["@ID"].Value;

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    SQLDB.CloseConnection();
                }

                // After a failure this method leaves Done as it found it, and focus returns to the
                // name box for another try.
                if (Params.Done)
                    this.Close();
                else
                    Property.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
