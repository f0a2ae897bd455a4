/*
 * Edits a text print form as a grid of lines plus a separate list of numbered text fields, and
 * stores it either in the ONEX.PRINTFORM record identified by Params.ID or in a .TPF file.
 * Window_Loaded binds the grid to List and then loads the stored text, which
 * TextField.StringToTables splits into the Lines and Fields tables that BuildFromTables turns into
 * row and field objects. Saving runs the reverse: BuildLines and BuildFields rebuild both tables
 * from List and TextFields, and TextField.TablesToString serializes them. ExitCalled lets a
 * confirmed or saved close skip the exit prompt.
 */
using Dorleno.Miscellaneous;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for TextDocument.xaml
    /// </summary>
    public partial class TextDocument : Window
    {
        /// <summary>
        /// Supplies the form's Name and ID on load; Save_Click sets its Done flag after the stored
        /// procedure has run.
        /// </summary>
        public IOParams Params;

        /// <summary>
        /// Replaced by the parsed table on every load and rebuilt by BuildLines before every save
        /// or file write.
        /// </summary>
        public DataTable Lines;

        public DataTable Fields;
        /// <summary>
        /// Row objects shown by TextFormGrid; created in Window_Loaded and afterwards only cleared
        /// and refilled, because StartGrid hands this same instance to the grid's BrowseList.
        /// </summary>
        public List<object> List;

        public List<PrintField> PrintFields;

        /// <summary>
        /// TextField objects; cleared and refilled rather than replaced, so the list handed to
        /// TextFieldList and ShowPrintFields is the one BuildFields writes from.
        /// </summary>
        public List<object> TextFields;

        /// <summary>
        /// Set before a programmatic Close so Window_Closing does not ask the user a second time.
        /// </summary>
        public bool ExitCalled;

        public string LinesStart = "<LINES>";
        public string LinesEnd = "</LINES>";
        public string FieldsStart = "<FIELDS>";
        public string FieldsEnd = "</FIELDS>";
        public string HashStart = "<HASH>";
        public string HashEnd = "</HASH>";

        public TextDocument()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Cancels a close from the title bar or system menu unless the user confirms leaving
        /// without saving.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ExitCalled == false)
            {
                if (ExitEdit() == false)
                {
                    e.Cancel = true;
                }
            }
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (ExitEdit() == true)
            {
                ExitCalled = true;
                this.Close();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Returns true only when the user answers Yes; any other answer keeps the window open.
        /// </summary>
        public bool ExitEdit()
        {
            bool result = true;

            // Exit
            const string t = "Are you sure you want to exit without saving ?";
            if (AlertBox.MessageBoxEx(t, "Cancel", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                result = false;
            }

            return result;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FormName.Text = Params.Name;
            // Both lists must exist before StartGrid binds List to the grid and before GetData
            // fills them.
            List = new List<object>();
            TextFields = new List<object>();
            try
            {
                // A failure here calls Invalidate; Save_Click checks IsValid before it saves
                // anything.
                StartGrid();
                GetData();
            }
            catch (Exception error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(error, this.Title);
            }
            SetHelp();
            PushFocus();
        }

        /// <summary>
        /// Builds the help tooltip describing the B and Rows columns, the #number field syntax and
        /// the right-click field view.
        /// </summary>
        void SetHelp()
        {
            #region

            HelpBox.ToolTip =
            new TextBlock().
            AddLineBreak().
            AddText("Select a row as the body of the document by checking its ").
            AddText("B", color: Brushes.OrangeRed).
            AddText(" column.").
            AddLineBreak().
            AddText("Enter the number of the rows for the body in the ").
            AddText("Rows", color: Brushes.OrangeRed).
            AddText(" column of the body row.").
            AddLineBreak().
            AddLineBreak().
            AddText("Type ").
            AddText("#", color: Brushes.OrangeRed).
            AddText(" before a number to represent a field. Example ").
            AddText("#12", color: Brushes.OrangeRed).
            AddText(".").
            AddLineBreak().
            AddText("Click on ").
            AddText("Fields", color: Brushes.OrangeRed).
            AddText(" to set the properties of a field.").
            AddLineBreak().
            AddLineBreak().
            AddText("To view the details of all fields in a row, select it", color: Brushes.Navy).
            AddLineBreak().
            AddText("and click on it with the right mouse button.", color: Brushes.Navy).
            AddLineBreak();
            
            #endregion

        }

        /// <summary>
        /// Defines four columns, bound by FieldName to the Row, Line, Body and Rows members of each
        /// TextFormObject, then attaches List and the key, edit and body-row callbacks before
        /// starting the grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, TextFormGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Row";
            Column.ToolTip = "Row Number";
            Column.FieldName = "Row";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TextFormGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TextFormGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Print Form";
            Column.Footer = "";
            Column.FieldName = "Line";
            Column.FillGrid = true;
            TextFormGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, TextFormGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "B";
            Column.ToolTip = "Row representing\nthe Body of document";
            Column.FieldName = "Body";
            // Body holds the string Y on the body row; any other value, including null, shows
            // unchecked.
            Column.GetBool = delegate (string g)
            {
                if (g == "Y")
                {
                    return true;
                }
                return false;
            };
            // Mouse clicks do not toggle the box, so the body flag changes only through ProcessKey
            // with Return or Space.
            Column.AllowMouseClick = false;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TextFormGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TextFormGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Rows";
            Column.Footer = "";
            Column.ToolTip = "Number of rows for the Body";
            Column.FieldName = "Rows";
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TextFormGrid.Columns.Add(Column);

            TextFormGrid.BrowseData = new BrowseList(TextFormGrid, List);
            TextFormGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            TextFormGrid.ProcessData = new DGridProcessData(ProcessData);
            // BodyRow selects the rows that the white-on-orange-red DGridRowProperties are paired
            // with.
            TextFormGrid.DGridIsDesiredRow = new DGridIsDesiredRow(BodyRow);
            DGridCellProperties Color = new DGridCellProperties();
            Color.Foreground = Brushes.White;
            Color.Background = Brushes.OrangeRed;
            TextFormGrid.DGridRowProperties = Color;

            // Adds the grid action that runs ShowFields for the current row.
            TextFormGrid.Actions.Add("Show Print Fields", ShowFields);

            TextFormGrid.Start();
            TextFormGrid.BorderlessEdit();
        }

        public bool BodyRow(object o)
        {
            if (((TextFormObject)o).Body == "Y")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides per column whether a key opens an editor or toggles the body flag, and returns
        /// true when the grid should treat the key as handled.
        /// </summary>
        public bool ProcessKey(DGrid grid, Key key)
        {
            bool Handle = false;

            bool Refresh = false;

            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];

            TextFormObject Row = (TextFormObject)grid.GetCurrentDataObject();

            try
            {
                bool EditKey = DGrid.IsEditKey(key);
                // With Alt held the key is not treated as an edit key, so Alt shortcuts pass
                // through to the window.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    EditKey = false;
                }

                if (Handle == false)
                {

                    if (EditKey == true || key == Key.Return)
                    {
                        switch (Column.FieldName)
                        {
                            case "Line":
                                grid.SetEditMode(DGridEditBoxType.TextBox, null, false, 0, Key.None);
                                Handle = true;
                                break;

                            case "Body":
                                // Only Return or Space toggles the flag; other edit keys in this
                                // column are left unhandled.
                                if (key == Key.Return || key == Key.Space)
                                {
                                    if (Row.Body != "Y")
                                    {
                                        Row.SetAsBodyRow();
                                    }
                                    else
                                    {
                                        Row.RemoveAsBodyRow();
                                    }
                                    Handle = true;
                                    Refresh = true;
                                }
                                break;

                            case "Rows":
                                // The row count is editable only on a body row; the pressed key is
                                // passed on to the number box edit, whereas the Line edit gets
                                // Key.None.
                                if (Row.Body == "Y")
                                {
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                                    Handle = true;
                                }
                                break;
                        }
                        // Return is consumed even in the Row column or on a non-body row, where no
                        // editor opens.
                        if (key == Key.Return)
                        {
                            Handle = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");
            }

            // The grid is redrawn after a body toggle so the row colouring follows the new flag.
            if (Refresh == true)
            {
                TextFormGrid.RefreshGrid();
            }

            return Handle;
        }

        /// <summary>
        /// Called when an edit ends: copies the edited text or number back into the row object,
        /// refreshes the grid and always reports the edit as accepted.
        /// </summary>
        public bool ProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            TextFormObject Data = (TextFormObject)grid.EditObject;

            try
            {
                switch (grid.EditColumn.FieldName)
                {
                    case "Line":
                        Data.Line = grid.TextBox.Text;
                        break;
                    case "Rows":
                        // A value of zero or less is stored as 1, e.g. 0 or -3 becomes 1, and
                        // ReNumber then runs on the row.
                        Data.Rows = (int)grid.NumberBox.Amount;
                        if (Data.Rows <= 0)
                        {
                            Data.Rows = 1;
                        }
                        Data.ReNumber();
                        break;
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");
            }

            TextFormGrid.RefreshGrid();

            return true;
        }

        /// <summary>
        /// Loads the stored form text for Params.ID; a missing or empty value leaves the grid and
        /// field list empty, and text that StringToTables rejects (Item1 false) is ignored without
        /// a message.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string SQL = "SELECT FORMTEXT " +
                "FROM ONEX.PRINTFORM WHERE ID = @ID;";
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                // Read with as, so a database null or a non-string result becomes null and counts
                // as empty.
                string Text = Command.ExecuteScalar() as string;
                if (string.IsNullOrEmpty(Text) == false)
                {
                    Tuple<bool, DataTable, DataTable> Tuple = TextField.StringToTables(Text);
                    if (Tuple.Item1 == true)
                    {
                        this.Lines = Tuple.Item2;
                        this.Fields = Tuple.Item3;
                        BuildFromTables();
                    }
                }
            }
            catch (Exception error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(error, this.Title);
            }
            finally
            {
                // Runs after success and failure alike, so the connection is closed either way.
                ConnectionString.CloseConnection(Connection);
            }
        }

        public void PushFocus()
        {
            TextFormGrid.Focus();
        }

        void Add_Click(object sender, RoutedEventArgs e)
        {
            AddRow();
            PushFocus();
        }

        /// <summary>
        /// Appends a new row object to List and moves the grid to it.
        /// </summary>
        public void AddRow()
        {
            TextFormObject.AddObject(List);
            TextFormGrid.RepositionObjectNewRow();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            if (TextFormGrid.HasRows() == true)
            {
                int Index = TextFormGrid.BrowseData.CurrentRow;
                // Index 0 is used when the grid reports no current row.
                if (Index < 0)
                {
                    Index = 0;
                }
                TextFormObject Row = TextFormObject.InsertObject(List, Index);
                TextFormGrid.RepositionObjectRow(Row);
            }
            else
            {
                AddRow();
            }
            PushFocus();
        }

        void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (TextFormGrid.HasRows())
            {
                object Current = TextFormGrid.GetCurrentDataObject();
                int index = TextFormObject.DeleteObject(List, Current);
                // DeleteObject returns the index of the row to show next, or a negative value, in
                // which case the grid is reset instead.
                if (index >= 0)
                {
                    TextFormGrid.RepositionObjectRow(List[index]);
                }
                else
                {
                    TextFormGrid.Reset();
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the field list on the same TextFields instance, so fields changed there are what
        /// BuildFields later writes.
        /// </summary>
        private void Fields_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextFieldList Window = new TextFieldList();
                Window.TextFields = TextFields;
                Window.PrintFields = PrintFields;
                Window.Owner = this;
                Window.ShowDialog();
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Recreates Lines from the current rows; each row writes itself with the current
        /// NoPageBreak setting.
        /// </summary>
        public void BuildLines()
        {
            this.Lines = PrintData.GetDocumentTable();
            foreach (TextFormObject Row in List)
            {
                Row.WriteData(Lines, NoPageBreak.IsChecked.Value);
            }
        }

        /// <summary>
        /// Recreates Fields from TextFields in list order.
        /// </summary>
        public void BuildFields()
        {
            this.Fields = PrintData.GetTextFieldTable();
            foreach (TextField Row in TextFields)
            {
                Row.WriteData(Fields);
            }
        }

        /// <summary>
        /// Writes the current form to a .TPF file in a folder the user picks, with the form name as
        /// the suggested file name; an existing file of that name is deleted first.
        /// </summary>
        private void Write_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;
            // Default only; it is replaced when the dialog is confirmed, and the saved message
            // appears only after a real write.
            string FilePath = Settings.Global.DataPath + @"\TextPrintForm.TPF";
            try
            {
                Printer.CheckDataPath();

                Dorleno.Miscellaneous.FileFolder Dialog = new Dorleno.Miscellaneous.FileFolder();

                Dialog.FileName = FormName.Text;
                Dialog.Owner = this;
                Dialog.ShowDialog();
                if (Dialog.IsCancelled == false)
                {
                    FilePath = Dialog.FolderName + @"\" + Dialog.FileName + ".TPF";

                    if (System.IO.File.Exists(FilePath) == true)
                    {
                        System.IO.File.Delete(FilePath);
                    }

                    // Tables are rebuilt from the grid first so the file matches what is on
                    // screen.
                    BuildLines();

                    BuildFields();

                    System.IO.File.WriteAllText(FilePath, TextField.TablesToString(Lines, Fields));

                    Saved = true;
                }
            }
            catch (Exception error)
            {
                Saved = false;
                ExceptionMessage.ShowError(error, "Error");
            }
            if (Saved == true)
            {
                AlertBox.MessageBoxEx("Print Form (Text) is saved to file\n" + FilePath, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        /// <summary>
        /// Replaces the whole form with the contents of a chosen .TPF file, through the same parse
        /// path as GetData; the database record changes only on a later Save.
        /// </summary>
        private void Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string FilePath = Utility.FileExplorer(this, true, "TPF");
                if (string.IsNullOrEmpty(FilePath) == false)
                {
                    string Text = System.IO.File.ReadAllText(FilePath);
                    Tuple<bool, DataTable, DataTable> Tuple = TextField.StringToTables(Text);
                    if (Tuple.Item1 == true)
                    {
                        this.Lines = Tuple.Item2;
                        this.Fields = Tuple.Item3;
                        BuildFromTables();
                    }
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");

            }
            PushFocus();
        }

        /// <summary>
        /// Turns Lines and Fields into row objects and TextField objects, discarding whatever the
        /// grid and field list held before.
        /// </summary>
        public void BuildFromTables()
        {
            this.NoPageBreak.IsChecked = false;
            List.Clear();
            foreach (DataRow Row in Lines.Rows)
            {
                // Set once per line, so the last row decides: rows Y, Y, N leave NoPageBreak
                // checked, and any value other than Y checks it; with no rows it stays unchecked.
                this.NoPageBreak.IsChecked = ((string)Row["PAGEBREAK"] != "Y");
                TextFormObject Item = TextFormObject.AddObject(List);
                Item.ReadData(Row);
            }
            // Reset runs after List is refilled so the grid shows the loaded rows.
            TextFormGrid.Reset();

            TextFields.Clear();
            foreach (DataRow Row in this.Fields.Rows)
            {
                TextField TextField = new TextField();
                TextField.ReadData(Row);
                TextFields.Add(TextField);
            }
        }

        /// <summary>
        /// Saves through ONEX.SAVEPRINTFORMTEXT only when the window is valid; a name that is blank
        /// after GetValidatedSQLText and Trim raises an error before any connection is opened.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    string Name = Utility.GetValidatedSQLText(FormName.Text).Trim();

                    if (string.IsNullOrEmpty(Name) == true)
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEPRINTFORMTEXT @OPERATOR, @SESSION, @ID, @NAME, @FORMTEXT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", this.Params.ID);
                    Command.Parameters.AddWithValue("@NAME", Name);

                    BuildLines();

                    BuildFields();

                    // The form text comes from tables rebuilt just before, so the saved text
                    // matches the grid and field list.
                    Command.Parameters.AddWithValue("@FORMTEXT", TextField.TablesToString(Lines, Fields));

                    Command.ExecuteNonQuery();

                    this.Params.Done = true;

                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }

                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Done is set in this method only after ExecuteNonQuery returns, so an error keeps
                // the window open; on success it closes without the exit prompt.
                if (this.Params.Done)
                {
                    ExitCalled = true;
                    Close();
                }
                else
                {
                    PushFocus();
                }
            }
        }

        /// <summary>
        /// Collects the digit runs that follow # in a line, e.g. "A#12 B#3#4x" gives 12, 3 and 4. A
        /// non-digit after # ends the run, and a # right after a run starts the next one at once. A
        /// # with no digits yields an empty string, so "#" gives one empty entry. Line must not be
        /// null, since Trim is called on it.
        /// </summary>
        public List<string> ParsePrintFormString(string Line)
        {
            char[] Chars = Line.Trim().ToCharArray();
            char[] Numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            List<string> List = new List<string>();
            StringBuilder Builder = new StringBuilder();
            bool Started = false;
            for (int a = 0; a < Chars.Length; a++)
            {
                if (Started == false)
                {
                    if (Chars[a] == '#')
                    {
                        Started = true;
                    }
                }
                else
                {
                    if (Numbers.Contains(Chars[a]))
                    {
                        Builder.Append(Chars[a]);
                    }
                    else
                    {
                        List.Add(Builder.ToString());
                        Builder.Clear();
                        if (Chars[a] != '#')
                        {
                            Started = false;
                        }
                    }
                }
            }
            if (Started == true)
            {
                List.Add(Builder.ToString());
            }
            return List;
        }

        /// <summary>
        /// Right-click action: opens ShowPrintFields for the current row with its row number, the
        /// field numbers parsed from its text, and the shared field lists.
        /// </summary>
        public void ShowFields(string MenuName, DGrid grid)
        {
            try
            {
                if (TextFormGrid.HasRows())
                {
                    TextFormObject Current = (TextFormObject)TextFormGrid.GetCurrentDataObject();
                    if (Current != null)
                    {
                        ShowPrintFields Window = new ShowPrintFields();
                        Window.Row = Current.Row;
                        Window.FieldNumbers = ParsePrintFormString(Current.Line);
                        Window.TextFields = TextFields;
                        Window.PrintFields = PrintFields;
                        Window.Owner = this;
                        Window.ShowDialog();
                    }
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, "Error");
            }
            PushFocus();
        }
    }
}
