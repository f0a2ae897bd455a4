/*
 * Shows and edits the list of properties attached to a single subdocument or goods record,
 * identified by the Entity code and ID that the caller sets before the window loads. On load the
 * heading is picked from Entity, ProList is bound to the Properties list, and GetProperties opens
 * a connection and lets Get_Properties refill the list. Add_Click takes a property chosen in the
 * PropertySelection dialog and runs ONEX.ADDITEMPROPERTY. Remove_Click confirms the selected
 * property and runs ONEX.REMOVEITEMPROPERTY. Each change reloads the list over the connection it
 * already has open, so the view shows what the database now holds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.PropertySystem
{
    public partial class BuildEntityPropertySet : Window
    {
        /// <summary>
        /// Entity picks both the heading and the key column that rows are matched on: "D" uses
        /// SUBDOCUMENT, while "U" and "B" both use GOODS. Entity, EntityName and ID are read once
        /// in Window_Loaded, so they must be set before the window is shown.
        /// </summary>
        public string Entity = "D";
        public string EntityName = "";
        public int ID;
        /// <summary>
        /// ProList is created in Window_Loaded and bound to Properties, so the list view follows
        /// every Clear and Add made on it. Get_Properties assumes it already exists.
        /// </summary>
        private ObservableCollection<ListType>? ProList;
        public BuildEntityPropertySet()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A code other than D, U or B leaves the heading as it was.
                switch (Entity)
                {
                    case "D":
                        ItemTitle.Content = "Subdocument";
                        break;
                    case "U":
                        ItemTitle.Content = "Serial Numbers of Item";
                        break;
                    case "B":
                        ItemTitle.Content = "Batches of Item";
                        break;
                }
                ItemName.Text = EntityName;
                ProList = new ObservableCollection<ListType>();
                Properties.ItemsSource = ProList;
                GetProperties();
            }
            catch (Exception ex)
            {
                // A load failure invalidates the window, and every database handler checks IsValid
                // before it acts.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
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

        public void Get_Properties(SqlConnection Connection)
        {
            // The entity code goes in as a parameter, while the key column and the numeric ID are
            // appended as text. For Entity "D" and ID 42 the statement ends with "WHERE ENTITY =
            // @ENTITY AND SUBDOCUMENT = 42 ORDER BY P.NAME;".
            StringBuilder SQL = new("SELECT P.ID, P.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.PROPERTYLIST AS L ON P.ID = L.PROPERTY WHERE ENTITY = @ENTITY");
            SQL.Append(" AND ");
            switch (Entity)
            {
                case "D":
                    SQL.Append("SUBDOCUMENT");
                    break;
                case "U":
                case "B":
                    SQL.Append("GOODS");
                    break;
            }
            SQL.Append(" = " + ID.ToString());
            SQL.Append(" ORDER BY P.NAME;");
            // Clearing first makes a reload replace the list rather than add to it.
            ProList!.Clear();
            SqlCommand cmd = new(SQL.ToString(), Connection);
            cmd.Parameters.AddWithValue("@ENTITY", Entity);
            DataSet ds = new();
            SqlDataAdapter da = new(cmd);
            da.Fill(ds, "T");
            foreach (DataRow dr in ds.Tables["T"]!.Rows)
            {
                ProList.Add(new ListType()
                {
                    ID = (int)dr["ID"],
                    Name = (string)dr["NAME"]
                });
            }
            // The first row is preselected so Remove has a target without a click. An empty result
            // leaves no selection, and Remove_Click's guard then does nothing.
            if (ProList.Count > 0)
            {
                Properties.SelectedIndex = 0;
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // retVal is shared with the PropertySelection dialog, which reports its outcome
                // through it. ShowDialog blocks until that dialog closes, so Cancelled and ID are
                // read only afterwards.
                ReturnValue retVal = new();
                PropertySelection p = new()
                {
                    RetParams = retVal,
                    Owner = this
                };
                _ = p.ShowDialog();
                if (!retVal.Cancelled)
                {
                    SqlConnection? Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new("EXEC ONEX.ADDITEMPROPERTY @OPERATOR, @SESSION, @ENTITY, @GOODS, @SUBDOCUMENT, @PROPERTY; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ENTITY", Entity);
                        // Exactly one of @GOODS and @SUBDOCUMENT carries the ID and the other gets
                        // zero. For example, Entity "B" with ID 7 sends GOODS 7 and SUBDOCUMENT 0.
                        Command.Parameters.AddWithValue("@GOODS", Entity == "U" || Entity == "B" ? ID : 0);
                        Command.Parameters.AddWithValue("@SUBDOCUMENT", Entity == "D" ? ID : 0);
                        Command.Parameters.AddWithValue("@PROPERTY", retVal.ID);
                        _ = Command.ExecuteNonQuery();
                        // The reload reuses the open connection before finally closes it.
                        Get_Properties(Connection);
                    }
                    catch (Exception ex)
                    {
                        // A failed add or remove only reports the error. Unlike a load failure, it
                        // does not invalidate the window.
                        ExceptionMessage.ShowError(ex, Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid()
                && Properties.Items.Count > 0
                && Properties.SelectedIndex >= 0)
            {
                // The ID and name are captured before the prompt and the reload, because
                // Get_Properties clears the collection the selection comes from.
                int PropertyID = ((ListType)Properties.SelectedItem).ID;
                string Name = ((ListType)Properties.SelectedItem).Name;
                if (MessageBox.Show("Remove property" +
                "\n" + Name +
                " ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SqlConnection? Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new("EXEC ONEX.REMOVEITEMPROPERTY @OPERATOR, @SESSION, @ENTITY, @GOODS, @SUBDOCUMENT, @PROPERTY; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ENTITY", Entity);
                        Command.Parameters.AddWithValue("@GOODS", Entity == "U" || Entity == "B" ? ID : 0);
                        Command.Parameters.AddWithValue("@SUBDOCUMENT", Entity == "D" ? ID : 0);
                        Command.Parameters.AddWithValue("@PROPERTY", PropertyID);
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
        }
    }
}
