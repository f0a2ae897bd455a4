/*
 * Lets the user pick one attribute value. A combo box lists all attributes, and the value grid
 * shows only the values of the selected attribute. Reposition is the central routine: it reloads
 * the combo and, when given a value ID, first finds that value unfiltered, then selects its
 * attribute, filters and finds it again. The Started flag stops combo selection changes from
 * re-filtering while Reposition rebuilds. Select copies the current value's ID and NAME into
 * RetParams and closes, while New opens the Attributes window and then repositions on the value
 * created there.
 */
using System;
using System.Data;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class AttributeSelection : Window
    {
        public ReturnValue RetParams { get; set; }
        /// <summary>
        /// Holds the attribute rows loaded by GetAttributes; the combo box binds to the table's
        /// default view.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// False while Reposition rebuilds the combo, so Attribute_Changed ignores the selection
        /// changes this causes; set back to true at the end of Reposition.
        /// </summary>
        private bool Started = false;

        public AttributeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // A positive RetParams.ID opens the window on that value and selects its attribute
                // in the combo.
                Reposition(RetParams.ID);
            }

            catch (Exception excp)
            {
                this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
            }

            PushFocus();
        }

        public void SetFilter()
        {
            // With no selection (index -1, as with an empty attribute list) the filter falls back
            // to ATTRIBUTE = 0. With a selected attribute whose ID is 5, it becomes ATTRIBUTE = 5.
            string WhereClause = "ATTRIBUTE = 0";

            if (Attribute.SelectedIndex >= 0)
            {
                // SelectedItem is a DataRowView because ItemsSource is the DataTable's
                // DefaultView.
                int AttributeID = (int)((DataRowView)Attribute.SelectedItem)["ID"];
                WhereClause = "ATTRIBUTE = " + AttributeID.ToString();
            }

            ValueGrid.AddWhere("AT", WhereClause);
            ValueGrid.Reset();
        }

        private void Attribute_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until Reposition finishes, because Reposition changes the selection itself
            // and applies the filter explicitly.
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }               

        public void GetAttributes()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                // Sorted by NAME, so index 0 is the alphabetically first attribute.
                SqlCommand Command = new SqlCommand("SELECT ID, NAME FROM ONEX.ATTRIBUTE ORDER BY NAME;", Connection);
                DataSet DS = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");
                T = DS.Tables["T"];
                Attribute.ItemsSource = T.DefaultView;
                // GetAttributes is called only from Reposition, where Started is false, so this
                // default selection does not trigger a re-filter.
                Attribute.SelectedIndex = 0;
            }

            catch (Exception excp)
            {
                // Failures are shown here and not rethrown, so Reposition carries on with whatever
                // the combo holds.
                this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);
            }            
        }
        
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME"; Column.IsSortColumn = true;
            Column.Width = 300; Column.FillGrid = true;
            ValueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID"; Column.IsPrimaryKey = true;
            Column.Hidden = true; Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ValueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "A";
            Column.Footer = "";
            // The hidden ATTRIBUTE column lets Reposition read which attribute a found value
            // belongs to.
            Column.FieldName = "ATTRIBUTE";
            Column.Hidden = true; Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ValueGrid.Columns.Add(Column);

            // Enter and Escape pressed in the grid run Select and Cancel through ProcessKey, which
            // reports only those two keys as handled.
            ValueGrid.ProcessKey = ProcessKey;
            ValueGrid.BrowseData = new SQLBrowse(ValueGrid, ConnectionString.Database, "ONEX.ATTRIBUTEDOMAIN");
            ValueGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            switch (Key)
            {
                case Key.Return:
                    Select(); Result = true;
                    break;

                case Key.Escape:
                    Cancel(); Result = true;
                    break;
            }

            return Result;
        }

        private void Select()
        {
            if (this.IsValid() && ValueGrid.HasRows())
            {
                try
                {
                    FieldValue FieldReturnValue;
                    // If NAME is missing, ID has already been written, but Cancelled stays
                    // unchanged and the window stays open.
                    FieldReturnValue = ValueGrid.GetCurrentFieldValue("ID");
                    if (FieldReturnValue.Present)
                        RetParams.ID = (int)FieldReturnValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FieldReturnValue = ValueGrid.GetCurrentFieldValue("NAME");
                    if (FieldReturnValue.Present)
                        RetParams.Name = (string)FieldReturnValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    Close();
                }

                catch (Exception excp)
                {
                    this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            ValueGrid.Focus();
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
            Select(); PushFocus(); 
        }

        private void NewAttribute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Attributes AttributesWindow = new Attributes();
                if (Attribute.SelectedIndex >= 0)
                {
                    // The current attribute's ID is passed in Params so the Attributes window
                    // opens positioned on it.
                    AttributesWindow.Params.ID = (int)((DataView)Attribute.ItemsSource)[Attribute.SelectedIndex]["ID"];
                }

                AttributesWindow.Owner = this;
                AttributesWindow.ShowDialog();
                // LastID is positive only if a value was created there, and Reposition then moves
                // to it. With zero, Reposition only reloads the attributes and filters on the
                // first one.
                Reposition(AttributesWindow.LastID);
            }

            catch (Exception excp)
            {
                this.Invalidate(); ExceptionMessage.ShowError(excp, "Error");
            }

            PushFocus();
        }

        public void Reposition(int DID)
        {
            bool SearchValue = false;
            Started = false;
            // The AT condition is removed and the grid reset so that RepositionNew can find the
            // value whichever attribute it belongs to.
            ValueGrid.RemoveWhere("AT", true);
            ValueGrid.Reset();
            GetAttributes();

            if (DID > 0)
            {                
                ValueGrid.RepositionNew(DID.ToString());

                FieldValue AttributeFV = ValueGrid.GetCurrentFieldValue("ATTRIBUTE");

                if (AttributeFV.Present)
                {
                    int Index = -1;
                    // Scans the combo's rows for the value's attribute. For example, value 42 with
                    // ATTRIBUTE 5 stored at row 2 gives Index 2.
                    for(int i=0; i < ((DataView)Attribute.ItemsSource).Count; i++)
                    {
                        if((int)((DataView)Attribute.ItemsSource)[i]["ID"] == (int)AttributeFV.Value)
                            Index = i;
                    }
                    if(Index >= 0)
                    {
                        Attribute.SelectedIndex = Index;
                        SetFilter();
                        // Filtering and resetting moves the grid's position, so the value is
                        // looked up a second time within the filtered rows.
                        ValueGrid.RepositionNew(DID.ToString());
                        SearchValue = true;
                    }
                }
            }

            // When DID is zero, or the value or its attribute was not found, the filter follows
            // the combo's current selection, which is normally the first attribute.
            if (!SearchValue)            
                SetFilter();
            
            Started = true;
        }             
    }
}
