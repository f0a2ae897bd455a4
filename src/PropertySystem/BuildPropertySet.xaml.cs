/*
 * Maintains which properties belong to each entity type. A grid browses every row of
 * ONEX.PROPERTY, and a side list shows the properties already assigned to the type selected in
 * Entities. Window_Loaded fills Entities, builds the grid and binds ProList, then loads the
 * assigned list once. After that, Entity_Changed reloads the list for the newly chosen type.
 * Add_Click assigns the grid's current property through ONEX.ADDPROPERTY, and Remove_Click
 * unassigns the list's selected one through ONEX.REMOVEPROPERTY. Both reload the list over their
 * own open connection and return focus to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace Dorleno.PropertySystem
{
    public partial class BuildPropertySet : Window
    {
        /// <summary>
        /// Started stays false until loading ends, so a selection change raised while the window is
        /// still being set up does not query before the grid and ProList exist.
        /// </summary>
        private bool Started = false;
        private ObservableCollection<ListType>? ProList;
        public BuildPropertySet()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Entities is filled first because Get_Properties reads its selected item.
                Entities.ItemsSource = ListType.GetTypeList(ListTypes.EntityTypes);
                StartGrid();
                // The list border is sized to the grid's laid-out height so the two panels line
                // up.
                ListBorder.Height = PropertySetGrid.ActualHeight;
                ProList = new ObservableCollection<ListType>();
                Properties.ItemsSource = ProList;
                GetProperties();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Started is set even when loading failed, so the IsValid check is what keeps later
            // handlers idle in that case.
            Started = true;
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            _ = PropertySetGrid.Focus();
        }

        /// <summary>
        /// Builds the grid in a fixed order: columns first, then the SQLBrowse data source over
        /// ONEX.PROPERTY, then Start. NAME is the sort column and fills the spare width. ID is
        /// hidden but marked as the primary key, which is what lets Add_Click read the current
        /// row's ID.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn g = new(DGridColumnType.TextBox, PropertySetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Property Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            PropertySetGrid.Columns.Add(g);
            g = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                Footer = "",
                FieldName = "TYPE",
                CoerceString = Lists.GetPropertyType
            };
            PropertySetGrid.Columns.Add(g);
            g = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            PropertySetGrid.Columns.Add(g);

            PropertySetGrid.BrowseData = new SQLBrowse(PropertySetGrid, ConnectionString.Database, "ONEX.PROPERTY", null, null);
            PropertySetGrid.Start();
        }

        public void GetProperties()
        {
            if (this.IsValid())
            {
                SqlConnection? Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    Get_Properties(Connection);
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }

        /// <summary>
        /// Requires an entity type to be selected and ProList to exist. Any failure propagates to
        /// the caller's catch.
        /// </summary>
        public void Get_Properties(SqlConnection Connection)
        {
            ProList!.Clear();
            string EntityType = ((ListType)Entities.SelectedItem).Type;
            // Only the entity type filters this query, unlike the per-record list, which also
            // matches a goods or subdocument key.
            SqlCommand Command = new("SELECT P.ID, P.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.PROPERTYLIST AS L ON P.ID = L.PROPERTY WHERE ENTITY = @ENTITY ORDER BY P.NAME;", Connection);
            Command.Parameters.AddWithValue("@ENTITY", EntityType);
            DataSet ds = new();
            SqlDataAdapter da = new(Command);
            da.Fill(ds, "T");
            foreach (DataRow dr in ds.Tables["T"]!.Rows)
            {
                ProList.Add(new ListType()
                {
                    ID = (int)dr["ID"],
                    Name = (string)dr["NAME"]
                });
            }
            if (ProList.Count > 0)
            {
                Properties.SelectedIndex = 0;
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid()
                && PropertySetGrid.HasRows())
            {
                SqlConnection? Connection = null;
                try
                {
                    string EntityName = ((ListType)Entities.SelectedItem).Type;
                    // GetCurrentFieldValue reads the hidden ID of the grid's current row. If no
                    // value is present, a DorlenoException is thrown before any connection opens,
                    // and the catch below shows it.
                    FieldValue Val = PropertySetGrid.GetCurrentFieldValue("ID");
                    int ID = 0;
                    if (Val.Present)
                    {
                        ID = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new("EXEC ONEX.ADDPROPERTY @OPERATOR, @SESSION, @ENTITY, @PROPERTY; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ENTITY", EntityName);
                    Command.Parameters.AddWithValue("@PROPERTY", ID);
                    _ = Command.ExecuteNonQuery();
                    Get_Properties(Connection);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            // Focus goes back to the grid whether or not a property was added, so keyboard
            // browsing can continue.
            PushFocus();
        }

        private void Entity_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Skips reloads raised before loading finishes and once the window is invalid.
            if (this.IsValid()
                && Started)
            {
                GetProperties();
                PushFocus();
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid()
                && Properties.Items.Count > 0
                && Properties.SelectedIndex >= 0)
            {
                // The type code is what the procedure receives; the display name only appears in
                // the confirmation prompt.
                string EntityType = ((ListType)Entities.SelectedItem).Type;
                string EntityName = ((ListType)Entities.SelectedItem).Name;
                int ID = ((ListType)Properties.SelectedItem).ID;
                string Name = ((ListType)Properties.SelectedItem).Name;
                if (MessageBox.Show("Remove property" +
                "\n" + Name +
                "\nfrom entity" +
                "\n" + EntityName +
                " ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SqlConnection? Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new("EXEC ONEX.REMOVEPROPERTY @OPERATOR, @SESSION, @ENTITY, @PROPERTY; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ENTITY", EntityType);
                        Command.Parameters.AddWithValue("@PROPERTY", ID);
                        _ = Command.ExecuteNonQuery();
                        Get_Properties(Connection);
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            // Focus returns to the grid even when the prompt was declined.
            PushFocus();
        }
    }
}
