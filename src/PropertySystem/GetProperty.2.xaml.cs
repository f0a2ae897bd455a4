/*
 * Lets the user view and edit property values for one entity record, or enter property values as a
 * filter when EntityType is "X". Window_Loaded may call GetProperties, which reads property
 * definitions, list item names and the record's stored XML into the shared IOParams.
 * BuildPropertyList then turns the definitions into EntityProperty items, and PropertyGrid renders
 * them with InputXML as the starting values. Save_Click copies the grid's OutputXML back into
 * IOParams and, when the window owns storage, writes it through the ONEX.SAVEPROPERTIES procedure.
 * IOParams.Done tells the caller whether the edit finished.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.PropertySystem
{
    public partial class GetProperty : Window
    {
        /// <summary>
        /// Shared with the caller and dereferenced on load, so it must be set before the window
        /// opens. EntityType, ID, Name, TableName, IDName and ReadWriteToDisk are read from it. The
        /// loaded tables, Properties, InputXML, OutputXML and Done are written back to it.
        /// </summary>
        public PropertyParams IOParams;

        public GetProperty()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ********** Private Methods ********** //

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                 Entity.Text = IOParams.Name;

                // Type "X" is filter mode: the entity panel is hidden and the caption becomes a
                // two-line note in place of the entity name.
                if (IOParams.EntityType == "X")
                {
                    EntityPanel.Visibility = Visibility.Collapsed; 
                    EntityCaption.Text = "";
                    EntityCaption.AddText("Enter Property Values to Filter " + IOParams.Name, FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 12)
                                 .AddLineBreak()
                                 .AddText("Using Property Filters may reduce processing speed.", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11);
                }

                // Without disk access and outside filter mode nothing is read here, so IOParams.T,
                // L, Properties and HasValidData must already have been filled by the caller.
                if (IOParams.ReadWriteToDisk || IOParams.EntityType == "X")
                {
                    GetProperties();
                }

                // GetProperties calls Invalidate in its error handler before this check runs,
                // which keeps BuildPropertyList away from tables that were never loaded.
                if (this.IsValid())
                {
                    BuildPropertyList();
                }

                // GetProperties sets HasValidData only for non-"X" types that have at least one
                // definition row, so in filter mode this depends on the value the caller supplied.
                if (! IOParams.HasValidData)
                    throw new DorlenoException("Invalid or no property data !");

                // Reset_Click later hands this same InputXML to ResetProperties to restore the
                // starting values.
                PropertyGrid.BuildControls(this, IOParams.Properties);
                PropertyGrid.InputXML = IOParams.InputXML;

            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // This runs even when loading threw, so an empty or unbuilt grid leaves Save disabled.
            if (PropertyGrid.Properties == null || PropertyGrid.Properties.Count == 0)
            {
                SaveButton.IsEnabled = false;
            }

            // The buttons follow the property count in tab order: with 3 properties, Save, Cancel
            // and Reset get 3, 4 and 5, and focus starts on the first property.
            if (PropertyGrid.Properties != null && PropertyGrid.Properties.Count > 0)
            {
                SaveButton.TabIndex = PropertyGrid.Properties.Count;
                CancelButton.TabIndex = SaveButton.TabIndex + 1;
                ResetButton.TabIndex = CancelButton.TabIndex + 1;

                PropertyGrid.Properties[0].SetFocus();
            }
        }

        public void PushFocus()
        {
            PropertyGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Done is cleared first so that a failed database save keeps the window open; only a
            // successful SaveProperties sets it again.
            IOParams.Done = false;
            IOParams.OutputXML = PropertyGrid.OutputXML;

            // In filter mode, or when the caller handles storage, the edited XML is simply left in
            // IOParams.OutputXML for the caller.
            if (IOParams.EntityType != "X" && IOParams.ReadWriteToDisk)
            {
                SaveProperties();
            }
            else
            {
                IOParams.Done = true;
            }

            if (IOParams.Done)
                this.Close();
        }

        private void SaveProperties()
        {
            SqlConnection SQLDB = null;
            MemoryStream output = null;

            try
            {
                 // The XML text is encoded as UTF-16 bytes and wrapped in SqlXml; the stream is
                 // closed only in finally, after the command has run.
                 output = new MemoryStream(Encoding.Unicode.GetBytes(IOParams.OutputXML));

                SqlXml xml = new SqlXml(output);

                SQLDB = ConnectionString.GetConnection();

                // All edited values go to the procedure as one XML document, together with
                // operator, session, entity type and record ID.
                SqlCommand cmd = new SqlCommand("EXEC ONEX.SAVEPROPERTIES @OPERATOR, @SESSION, @ENTITY, @ID, @PROPERTIES; ", SQLDB);

                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@ENTITY", IOParams.EntityType);
                cmd.Parameters.AddWithValue("@ID", IOParams.ID);
                cmd.Parameters.AddWithValue("@PROPERTIES", xml);

                cmd.ExecuteNonQuery();

                // Reached only when the procedure ran without throwing; on any error the message
                // is shown and Done stays false.
                IOParams.Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                if (output != null)
                {
                    output.Close();
                }

                SQLDB.CloseConnection();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Restores the grid from the InputXML captured at load, unless loading failed.
            if (this.IsValid())
                PropertyGrid.ResetProperties(IOParams.InputXML);

            PropertyGrid.Focus();
        }

        private void GetProperties()
        {
            SqlConnection SQLDB = null;

            try
            {
                // Three reads share one command and connection: the definitions, then the list
                // item names, then the record's stored XML.
                SQLDB = ConnectionString.GetConnection();

                /****************************************************
                * 
                * Any user or object property values are previously 
                * stored in an XML string and populated as the list 
                * is browseable.
                * 
                ****************************************************/

                // Only return properties defined for this (EntityType) 

                string ST = "SELECT P.ID, P.NAME, P.TYPE, P.DECIMALS, P.DESCRIPTION FROM ONEX.PROPERTY AS P " +
                            "INNER JOIN ONEX.PROPERTYLIST AS PL ON P.ID = PL.PROPERTY WHERE PL.ENTITY = @ENTITY";

                if (IOParams.EntityType == "U" || IOParams.EntityType == "B")
                {
                    // For types "U" and "B", definitions are further narrowed to rows whose GOODS
                    // matches IOParams.Goods.
                    ST = ST + " AND PL.GOODS = @GOODS";
                }
                // Subdocument matching when adding or editing a FM Booking for the same Sub-Doc type
                if (IOParams.EntityType == "D")
                {
                    ST = ST + " AND PL.SUBDOCUMENT = @SUBDOCUMENT";
                }

                ST = ST + " ORDER BY P.NAME;";

                // For new filter - X, return all properties

                if (IOParams.EntityType == "X")
                {
                    // Filter mode replaces the whole query and drops the entity join, so every
                    // defined property is offered.
                    ST = "SELECT P.ID, P.NAME, P.TYPE, P.DECIMALS, P.DESCRIPTION FROM ONEX.PROPERTY AS P ORDER BY P.NAME;";
                }

                SqlCommand cmd = new SqlCommand(ST, SQLDB);

                // Every parameter is added whatever the query text; the later reads reuse the same
                // collection, including @ID. A null EntityType is sent as an empty string.
                cmd.Parameters.AddWithValue("@ENTITY", IOParams.EntityType ?? "");
                cmd.Parameters.AddWithValue("@GOODS", IOParams.Goods);
                cmd.Parameters.AddWithValue("@SUBDOCUMENT", IOParams.SubDocument);
                cmd.Parameters.AddWithValue("@ID", IOParams.ID);

                DataSet DS = new DataSet();

                // The adapter holds cmd itself, so changing CommandText below makes the second
                // Fill run the list-item query.
                SqlDataAdapter Adapter = new SqlDataAdapter(cmd);

                Adapter.Fill(DS, "T");

                // IOParams.T holds one definition per row: ID, NAME, TYPE, DECIMALS and
                // DESCRIPTION.
                IOParams.T = DS.Tables["T"];

                // List Domain Item Names

                ST = "SELECT LD.PROPERTY, LD.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.PROPERTYLIST AS PL ON P.ID = PL.PROPERTY " +
                     "INNER JOIN ONEX.LISTDOMAIN AS LD ON P.ID = LD.PROPERTY WHERE PL.ENTITY = @ENTITY";

                if (IOParams.EntityType == "U" || IOParams.EntityType == "B")
                {
                    // Same narrowing as the definition query, so list items are fetched only for
                    // properties of this entity.
                    ST = ST + " AND PL.GOODS = @GOODS";
                }
                // Subdocument matching when adding or editing a FM Booking for the same Sub-Doc type
                if (IOParams.EntityType == "D")
                {
                    ST = ST + " AND PL.SUBDOCUMENT = @SUBDOCUMENT";
                }

                ST = ST + " ORDER BY LD.NAME;";

                if (IOParams.EntityType == "X")
                {
                    ST = "SELECT LD.PROPERTY, LD.NAME FROM ONEX.PROPERTY AS P INNER JOIN ONEX.LISTDOMAIN AS LD ON P.ID = LD.PROPERTY ORDER BY LD.NAME;";
                }
                
                cmd.CommandText = ST;

                // A fresh DataSet keeps the second result apart; filling the first one again under
                // "T" would merge the rows into the definition table.
                DS = new DataSet();

                Adapter.Fill(DS, "T");

                // IOParams.L pairs a property ID with one list item name per row, ordered by name.
                IOParams.L = DS.Tables["T"];

                if (IOParams.EntityType != "X")
                {
                    // With no definition rows, HasValidData is not set here, and Window_Loaded
                    // then throws its "no property data" error.
                    if (IOParams.T.Rows.Count > 0)
                    {
                        /****************************************************
                        * 
                        * Note - for User or GoodsItem editing an (existing)
                        * user or GoodsItem, for new Sales Docs during the import
                        * of records a new record id is allocated and consequently 
                        * no XML data exists only the default values - do not
                        * process a XML data.
                        * 
                        ****************************************************/

                        if (IOParams.ID > 0)
                        {
                            // Table and key column names come from IOParams and are joined into
                            // the text; only the ID value is passed as a parameter.
                            ST = "SELECT PROPERTIES FROM ONEX." + IOParams.TableName + " WHERE " + IOParams.IDName + " = @ID;";

                            cmd.CommandText = ST;

                            SqlDataReader RDR = cmd.ExecuteReader();

                            // A missing row leaves HasValidData unset; a row whose PROPERTIES is
                            // NULL still counts as valid and keeps whatever InputXML already held.
                            if (RDR.HasRows)
                            {
                                RDR.Read();

                                if (RDR["PROPERTIES"] != System.DBNull.Value)
                                {
                                    IOParams.InputXML = (string)RDR["PROPERTIES"];
                                }

                                IOParams.HasValidData = true;
                            }

                            RDR.Close();
                        }
                        else
                        {
                            // A record ID of 0 or less has no stored XML, so the grid works from
                            // default values only.
                            IOParams.HasValidData = true;
                        }
                    }
                 }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                SQLDB.CloseConnection();
            }
        }

        /// <summary>
        /// Appends one EntityProperty per row of IOParams.T to IOParams.Properties, which must
        /// already exist. Nothing is cleared first, so a second call adds every property again.
        /// </summary>
        public void BuildPropertyList()
        {
            foreach (DataRow RW in IOParams.T.Rows)
            {
                EntityProperty P = new EntityProperty();

                P.ID = (int)RW["ID"];
                P.Title = (string)RW["NAME"];

                // Property Type

                switch ((string)RW["TYPE"])
                {
                    // Type codes map as T text, L list, N number, D date and C check box; any
                    // other code throws and aborts loading through Window_Loaded's handler.
                    case ("T"):
                        P.ControlType = EntityPropertyType.TextBox;
                        break;
                    case ("L"):
                        P.ControlType = EntityPropertyType.ListBox;
                        break;
                    case ("N"):
                        P.ControlType = EntityPropertyType.NumberBox;
                        break;
                    case ("D"):
                        P.ControlType = EntityPropertyType.DateBox;
                        break;
                    case ("C"):
                        P.ControlType = EntityPropertyType.CheckBox;
                        break;
                    default:
                        throw new DorlenoException("Invalid property !");
                }

                // DECIMALS and DESCRIPTION are cast directly, so a NULL in either column throws
                // here.
                P.Decimals = (int)RW["DECIMALS"];
                P.Description = (string)RW["DESCRIPTION"];

               // If property is a list type then get list item names

                if (P.ControlType == EntityPropertyType.ListBox)
                {
                    // List items are found by scanning all of IOParams.L for a matching PROPERTY
                    // ID, so they keep L's name order.
                    P.ListItems = new List<string>();

                    foreach (DataRow R in IOParams.L.Rows)
                    {
                        if ((int)R["PROPERTY"] == P.ID)
                        {
                            P.ListItems.Add((string)R["NAME"]);
                        }
                    }
                }

                IOParams.Properties.Add(P);
            }
        }
    }
}
