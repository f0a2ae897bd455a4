/*
 * Three dialogs for user-defined properties. GetProperty loads the property definitions that apply
 * to an entity type, along with their list choices and any values stored for one record, turns
 * each definition into an EntityProperty, and hands them to a property grid. On Save it either
 * writes the grid's XML back through a stored procedure or, in filter mode (EntityType "X") or
 * when not writing to disk, only returns the XML to the caller. NewProperty checks a name, type
 * and decimal count, inserts a definition and returns the new ID. PropertySelection lists all
 * definitions in a browse grid and returns the chosen ID and name; it can also open a creation
 * dialog and then jump to the new row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.PropertySystem
{
    public partial class GetProperty : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads Name, EntityType and
        /// the flags from it at once. Save_Click writes Done and OutputXML back here, and the
        /// caller reads them after the dialog closes.
        /// </summary>
        public PropertyParams IOParams;

        public GetProperty()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The steps run in a fixed order. First the data is fetched, but only when reading from
        /// disk or filtering. Then the rows become EntityProperty objects. HasValidData then
        /// decides whether controls are built at all. Any failure is shown and the window is
        /// invalidated. The code after the catch still runs, so the buttons are set up from
        /// whatever the grid ended up holding.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Entity.Text = this.IOParams.Name;
                // In filter mode the entity box is hidden. The caption is rebuilt as two
                // highlighted lines: a filter prompt with the entity name, then a warning about
                // speed.
                if (this.IOParams.EntityType == "X")
                {
                    EntityPanel.Visibility = Visibility.Collapsed;
                    EntityCaption.Text = "";
                    InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(
                                           InlinesBuilder.AddText(EntityCaption, "Enter Property Values to Filter " + this.IOParams.Name, 
                                                                                 FontStyles.Normal, 
                                                                                 FontWeights.Normal, 
                                                                                 Settings.Global.GeneralHighlight, 12, "Arial")), 
                                                                                 "Using Property Filters may reduce processing speed.", 
                                                                                 FontStyles.Normal, 
                                                                                 FontWeights.Normal, 
                                                                                 Settings.Global.GeneralHighlight, 11, "Arial");
                }
                // When neither flag holds, nothing is queried here. The caller must already have
                // filled T, L, Properties' source data and HasValidData.
                if (this.IOParams.ReadWriteToDisk || this.IOParams.EntityType == "X")
                {
                    GetProperties();
                }
                if (this.IsValid())
                {
                    BuildPropertyList();
                }
                // GetProperties never sets HasValidData in filter mode, so for EntityType "X" the
                // caller must set it beforehand or this exception is raised.
                if (!this.IOParams.HasValidData)
                {
                    throw new DorlenoException("Invalid or no property data !");
                }
                this.PropertyGrid.BuildControls(this, this.IOParams.Properties);
                this.PropertyGrid.InputXML = this.IOParams.InputXML;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            // This runs even after a load failure, so Save stays disabled whenever the grid has no
            // properties.
            if (this.PropertyGrid.Properties == null || this.PropertyGrid.Properties.Count == 0)
            {
                SaveButton.IsEnabled = false;
            }
            if (this.PropertyGrid.Properties != null && this.PropertyGrid.Properties.Count > 0)
            {
                // Tab order continues from the property count. For example, with 3 properties Save
                // gets 3, Cancel 4 and Reset 5, and focus starts on the first property.
                SaveButton.TabIndex = this.PropertyGrid.Properties.Count;
                CancelButton.TabIndex = SaveButton.TabIndex + 1;
                ResetButton.TabIndex = CancelButton.TabIndex + 1;
                this.PropertyGrid.Properties[0].SetFocus();
            }
        }

        public void PushFocus()
        {
            PropertyGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Done is cleared first so that a failed save keeps the window open. SaveProperties
            // sets it back only after the procedure call succeeds.
            this.IOParams.Done = false;
            this.IOParams.OutputXML = this.PropertyGrid.OutputXML;
            // Only a real entity that is written to disk is saved here. Otherwise the grid's XML
            // goes back to the caller through OutputXML and the window closes.
            if (this.IOParams.EntityType != "X" && this.IOParams.ReadWriteToDisk)
            {
                SaveProperties();
            }
            else
            {
                this.IOParams.Done = true;
            }
            if (this.IOParams.Done)
            {
                Close();
            }
        }

        /// <summary>
        /// The whole set of values for the record is sent as one XML parameter in a single
        /// procedure call, together with operator, session, entity type and record ID. An error is
        /// shown and leaves Done false. The stream and the connection are released in finally
        /// whether or not the call succeeds.
        /// </summary>
        private void SaveProperties()
        {
            SqlConnection Sql = null;
            MemoryStream Ms = null;

            try
            {
                // The string is encoded as UTF-16 bytes, and SqlXml is built from a stream over
                // those bytes.
                Ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(this.IOParams.OutputXML));
                System.Data.SqlTypes.SqlXml Properties = new System.Data.SqlTypes.SqlXml(Ms);
                Sql = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEPROPERTIES @OPERATOR, @SESSION, @ENTITY, @ID, @PROPERTIES; ", Sql);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@ENTITY", this.IOParams.EntityType);
                Cmd.Parameters.AddWithValue("@ID", this.IOParams.ID);
                Cmd.Parameters.AddWithValue("@PROPERTIES", Properties);
                Cmd.ExecuteNonQuery();
                this.IOParams.Done = true;
            }
            catch (Exception ex)
            {
                ex.ShowError(this.Title);
                return;
            }
            finally
            {
                if (Ms != null)
                {
                    Ms.Close();
                }
                ConnectionString.CloseConnection(Sql);
            }
        }

        /// <summary>
        /// Puts back the values held in InputXML, which were loaded when the window opened, so
        /// edits made since then are dropped.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                this.PropertyGrid.ResetProperties(this.IOParams.InputXML);
            }
            PropertyGrid.Focus();
        }

        /// <summary>
        /// Runs up to three queries on one command and one connection. Definitions go into T, list
        /// choices go into L, and then the record's stored PROPERTIES XML is read. Both definition
        /// queries are narrowed to the entity type. They are narrowed further by Goods for types U
        /// or B, or by SubDocument for type D.
        /// </summary>
        private void GetProperties()
        {
            SqlConnection Sql = null;

            try
            {
                Sql = ConnectionString.GetConnection();
                string QueryString = "SELECT P.ID, P.NAME, P.TYPE, P.DECIMALS, P.DESCRIPTION FROM ONEX.PROPERTY AS P INNER JOIN ONEX.PROPERTYLIST AS PL ON P.ID = PL.PROPERTY WHERE PL.ENTITY = @ENTITY";
                if (this.IOParams.EntityType == "U" || this.IOParams.EntityType == "B")
                {
                    QueryString += " AND PL.GOODS = " + this.IOParams.Goods.ToString();
                }
                if (this.IOParams.EntityType == "D")
                {
                    QueryString += " AND PL.SUBDOCUMENT = " + this.IOParams.SubDocument.ToString();
                }
                QueryString += " ORDER BY P.NAME;";
                // Filter mode throws away the query built above and reads every property instead.
                // The @ENTITY parameter is still added but is not referenced.
                if (this.IOParams.EntityType == "X")
                {
                    QueryString = "SELECT P.ID, P.NAME, P.TYPE, P.DECIMALS, P.DESCRIPTION FROM ONEX.PROPERTY AS P ORDER BY P.NAME;";
                }
                SqlCommand Cmd = new SqlCommand(QueryString, Sql);
                Cmd.Parameters.AddWithValue("@ENTITY", this.IOParams.EntityType ?? "");
                var Result = new DataSet();
                // The adapter wraps Cmd, so changing Cmd.CommandText below lets the same adapter
                // fill the list-choice table.
                var Da = new SqlDataAdapter(Cmd);
                Da.Fill(Result, "T");
                this.IOParams.T = Result.Tables["T"];
                QueryString = "SELECT LD.PROPERTY, LD.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.PROPERTYLIST AS PL ON P.ID = PL.PROPERTY INNER JOIN ONEX.LISTDOMAIN AS LD ON P.ID = LD.PROPERTY WHERE PL.ENTITY = @ENTITY";
                if (this.IOParams.EntityType == "U" || this.IOParams.EntityType == "B")
                {
                    QueryString += " AND PL.GOODS = " + this.IOParams.Goods.ToString();
                }
                if (this.IOParams.EntityType == "D")
                {
                    QueryString += " AND PL.SUBDOCUMENT = " + this.IOParams.SubDocument.ToString();
                }
                // The choices are sorted by name, so each list property keeps its items in
                // alphabetical order when BuildPropertyList picks them out.
                QueryString += " ORDER BY LD.NAME;";
                if (this.IOParams.EntityType == "X")
                {
                    QueryString = "SELECT LD.PROPERTY, LD.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.LISTDOMAIN AS LD ON P.ID = LD.PROPERTY ORDER BY LD.NAME;";
                }
                Cmd.CommandText = QueryString;
                Result = new DataSet();
                Da.Fill(Result, "T");
                this.IOParams.L = Result.Tables["T"];
                // Stored values are read only for a real entity that has at least one applicable
                // property. If none apply, HasValidData keeps the caller's value.
                if (this.IOParams.EntityType != "X" && this.IOParams.T.Rows.Count > 0)
                {
                    // With no positive ID nothing is read, InputXML keeps the value it already
                    // had, and the data counts as valid.
                    if (this.IOParams.ID > 0)
                    {
                        // The table and key column names come from IOParams, so the same read
                        // works for any table that has a PROPERTIES column.
                        QueryString = "SELECT PROPERTIES FROM ONEX." + this.IOParams.TableName + " WHERE " + this.IOParams.IDName + " = " + this.IOParams.ID.ToString() + ";";
                        Cmd.CommandText = QueryString;
                        SqlDataReader Dr = Cmd.ExecuteReader();
                        // If no row is found, HasValidData stays unset and Window_Loaded rejects
                        // the data. A row whose PROPERTIES is NULL is still valid and keeps the
                        // existing InputXML.
                        if (Dr.HasRows)
                        {
                            Dr.Read();
                            if (Dr["PROPERTIES"] != DBNull.Value)
                            {
                                this.IOParams.InputXML = (string)Dr["PROPERTIES"];
                            }
                            this.IOParams.HasValidData = true;
                        }
                        Dr.Close();
                    }
                    else
                    {
                        this.IOParams.HasValidData = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown, so Window_Loaded carries on with its next
                // steps after this returns.
                this.Invalidate();
                ex.ShowError(this.Title);
                return;
            }
            finally
            {
                ConnectionString.CloseConnection(Sql);
            }
        }

        /// <summary>
        /// Converts each definition row in T into an EntityProperty and appends it to
        /// IOParams.Properties, which must already exist. The list is appended to and never
        /// cleared. Type letters map as follows: T is text, L is list, N is number, D is date and C
        /// is checkbox. Any other letter throws, which stops the whole load in Window_Loaded.
        /// </summary>
        public void BuildPropertyList()
        {
            foreach (DataRow Tr in this.IOParams.T.Rows)
            {
                EntityProperty EP = new EntityProperty();
                EP.ID = (int)Tr["ID"];
                EP.Title = (string)Tr["NAME"];
                switch ((string)Tr["TYPE"])
                {
                    case "T":
                        EP.ControlType = EntityPropertyType.TextBox;
                        break;
                    case "L":
                        EP.ControlType = EntityPropertyType.ListBox;
                        break;
                    case "N":
                        EP.ControlType = EntityPropertyType.NumberBox;
                        break;
                    case "D":
                        EP.ControlType = EntityPropertyType.DateBox;
                        break;
                    case "C":
                        EP.ControlType = EntityPropertyType.CheckBox;
                        break;
                    default:
                        throw new DorlenoException("Invalid property !");
                }
                // Both columns are cast directly, so they must hold values. A DBNull in either one
                // makes the cast throw.
                EP.Decimals = (int)Tr["DECIMALS"];
                EP.Description = (string)Tr["DESCRIPTION"];
                // Only list properties get items, taken from all rows of L that match the property
                // ID. For example, with L rows (5,Blue), (7,Large), (5,Red), property 5 gets Blue
                // and Red, while property 7 gets Large.
                if (EP.ControlType == EntityPropertyType.ListBox)
                {
                    EP.ListItems = new List<string>();
                    foreach (DataRow Lr in this.IOParams.L.Rows)
                    {
                        if ((int)Lr["PROPERTY"] == EP.ID)
                        {
                            EP.ListItems.Add((string)Lr["NAME"]);
                        }
                    }
                }
                this.IOParams.Properties.Add(EP);
            }
        }
    }

#if COPY_ELSEWHERE // this type is built from its own file
    public partial class NewProperty : Window
    {
        /// <summary>
        /// Supplied by the opener. Save_Click writes the new ID and sets Done; on failure both are
        /// left unchanged.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Stays false until the type list has been assigned, so the Type_Changed event is ignored
        /// while Window_Loaded is still setting things up.
        /// </summary>
        public bool Started;

        public NewProperty()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Type.ItemsSource = ListType.GetTypeList(ListTypes.PropertyTypes);
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            Started = true;
            Property.Focus();
        }

        /// <summary>
        /// Decimals only applies to number properties, so the caption and input are shown only when
        /// type N is selected.
        /// </summary>
        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                ListType T = (ListType)Type.SelectedItem;
                if (T.Type == "N")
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
            Close();
        }

        /// <summary>
        /// Name and description pass through Utility.GetValidatedSQLText and are then trimmed. An
        /// empty name, or more than six decimals, throws before any connection is opened. Decimals
        /// is read for every type, including those where the box is hidden.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Sql = null;

                try
                {
                    string Name = Utility.GetValidatedSQLText(Property.Text).Trim();
                    if (String.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Property name is empty !");
                    }
                    string Desc = Utility.GetValidatedSQLText(Description.Text).Trim();
                    ListType T = (ListType)Type.SelectedItem;
                    string PropertyType = T.Type;
                    int Decimal = (int)Decimals.Amount;
                    if (Decimal > 6)
                    {
                        throw new DorlenoException("Number of decimals can not be\nmore than six !");
                    }
                    Sql = ConnectionString.GetConnection();
                    // The procedure returns the new property's ID through the @ID output
                    // parameter, which is read after the call completes.
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEPROPERTY @OPERATOR, @SESSION, @NAME, @TYPE, @DECIMALS, @DESCRIPTION, @ID OUTPUT; ", Sql);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@NAME", Name);
                    Cmd.Parameters.AddWithValue("@TYPE", PropertyType);
                    Cmd.Parameters.AddWithValue("@DECIMALS", Decimal);
                    Cmd.Parameters.AddWithValue("@DESCRIPTION", Desc);
                    Cmd.Parameters.Add("@ID", SqlDbType.Int);
                    Cmd.Parameters["@ID"].Direction = ParameterDirection.Output;
                    Cmd.ExecuteNonQuery();
                    Params.ID = (int)Cmd.Parameters["@ID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ex.ShowError(this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Sql);
                }
                // On success the dialog closes. On failure, Done has not been set and focus goes
                // back to the name box so it can be corrected.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Property.Focus();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
#endif
    
#if COPY_ELSEWHERE // this type is built from its own file
    public partial class PropertySelection : Window
    {
        /// <summary>
        /// Supplied by the opener. An ID above zero moves the grid to that row when the window
        /// loads. Select writes ID and Name and sets Cancelled to false. Cancelling or closing
        /// leaves every field as the opener set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public PropertySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                if (RetParams.ID > 0)
                {
                    PropertyGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Defines five columns. NAME is the sort and fill column. TYPE shows its letter through
        /// Lists.GetPropertyType. DESCRIPTION is shown as is. ID is a hidden primary key, and
        /// DECIMALS is a hidden column. The key hook and the data source are set next, and Start is
        /// called only after columns and BrowseData exist.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn N = new DGridColumn(DGridColumnType.TextBox, this.PropertyGrid);
            N.DataType = DGridDataType.String;
            N.Header = "Property";
            N.Footer = "";
            N.FieldName = "NAME";
            N.IsSortColumn = true;
            N.FillGrid = true;
            PropertyGrid.Columns.Add(N);
            N = new DGridColumn(DGridColumnType.TextBox, this.PropertyGrid);
            N.DataType = DGridDataType.String;
            N.Header = "Type";
            N.Footer = "";
            N.FieldName = "TYPE";
            N.CoerceString = new DGridCoerceString(Lists.GetPropertyType);
            PropertyGrid.Columns.Add(N);
            N = new DGridColumn(DGridColumnType.TextBox, this.PropertyGrid);
            N.DataType = DGridDataType.String;
            N.Header = "Description";
            N.Footer = "";
            N.FieldName = "DESCRIPTION";
            PropertyGrid.Columns.Add(N);
            N = new DGridColumn(DGridColumnType.TextBox, this.PropertyGrid);
            N.DataType = DGridDataType.Integer;
            N.Header = "ID";
            N.Footer = "";
            N.FieldName = "ID";
            // The primary key is what RepositionNew matches against and what Select reads through
            // GetCurrentFieldValue.
            N.IsPrimaryKey = true;
            N.Hidden = true;
            N.HorizontalContentAlignment = HorizontalAlignment.Right;
            PropertyGrid.Columns.Add(N);
            N = new DGridColumn(DGridColumnType.TextBox, this.PropertyGrid);
            N.DataType = DGridDataType.Integer;
            N.Header = "D";
            N.Footer = "";
            N.FieldName = "DECIMALS";
            N.Hidden = true;
            N.HorizontalContentAlignment = HorizontalAlignment.Right;
            PropertyGrid.Columns.Add(N);
            PropertyGrid.ProcessKey = ProcessKey;
            PropertyGrid.BrowseData = new SQLBrowse(this.PropertyGrid, ConnectionString.Database, "ONEX.PROPERTY", null, null);
            PropertyGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape so the grid treats those keys as handled. Every other
        /// key returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Ret = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Ret = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Ret = true;
                    break;
            }
            return Ret;
        }

        /// <summary>
        /// Reads the ID and NAME of the current row. If either value is missing, a read error is
        /// shown and the window stays open. The dialog closes only after both values are copied
        /// into RetParams.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (this.PropertyGrid.HasRows())
                {
                    try
                    {
                        FieldValue D = this.PropertyGrid.GetCurrentFieldValue("ID");
                        if (D.Present)
                        {
                            RetParams.ID = (int)D.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        D = this.PropertyGrid.GetCurrentFieldValue("NAME");
                        if (D.Present)
                        {
                            RetParams.Name = (string)D.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ex.ShowError(this.Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            PropertyGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        /// <summary>
        /// Opens the PropertySet dialog. A LastID above zero means a property was created, and the
        /// grid reloads positioned on that ID. Otherwise the grid only refreshes in place.
        /// </summary>
        private void NewProperty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var NP = new PropertySet();
                NP.Owner = this;
                NP.ShowDialog();
                if (NP.LastID > 0)
                {
                    PropertyGrid.RepositionNew(NP.LastID.ToString());
                }
                else
                {
                    PropertyGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ex.ShowError("Error");
            }
            PushFocus();
        }
    }
#endif
}
