/*
 * Shows and edits the inter-location transfer details held on the caller-supplied IL object:
 * whether the document is a transfer, the other location, the responsible person and, for incoming
 * ("I") transfers, a source document. Window_Loaded copies IL's values into the controls and
 * fields, then loads the currently linked source document into DocList. Read_Click lists candidate
 * source documents for a date range, and the list selection keeps Trans in step. Saving validates
 * the input and writes it back to IL, and incoming transfers also copy the source document's
 * header and item rows into a DocGoodsExport. IsSelectable is switched off during loads so that
 * list changes made by code do not overwrite Trans.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Data;

namespace Dorleno.Documents
{
    public partial class ILTransfer : Window
    {
        /// <summary>
        /// Id of the chosen source document, where 0 means none. It is set from IL.Sdid on load,
        /// from the first row of a query, from the user's list selection, and reset when the
        /// location changes.
        /// </summary>
        int Trans = 0;
        DateTime Date;
        string Number;
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads its fields and
        /// saving writes them back.
        /// </summary>
        public InterLocTransfer IL;
        /// <summary>
        /// Set by the caller before showing the window; when true, editing is disabled and only the
        /// linked document is shown.
        /// </summary>
        public bool IsViewMode = false;
        /// <summary>
        /// Gates Source_Selected. StartWait and SetLocation clear it so that Clear() and
        /// SelectedIndex changes made by code leave Trans alone.
        /// </summary>
        bool IsSelectable = false;
        /// <summary>
        /// Starts as this installation's location and is replaced by IL.Dloc on load; validation
        /// rejects it if it still equals Settings.Location.
        /// </summary>
        int Location = Settings.Location;
        ObservableCollection<TranferSource> SourceDocs;

        public ILTransfer()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Notice.Text = "Please Note : The information collected here is used for reconciliation purposes and therefore Stock Transfer Document once saved can NOT be edited later. But you can delete it if permitted.";
                // For incoming transfers the chosen location is the source, so the caption changes
                // and the source-document panel becomes visible.
                if (IL.InOut == "I")
                {
                    LocCaption.Text = "Source Location";
                    DocPanel.Visibility = Visibility.Visible;
                }
               
                Transfer.IsChecked = IL.Tloc;
                Location = IL.Dloc;
                if (Location > 0)
                {
                    LocationName.Text = InventoryLocation.GetLocation(Location);
                }
                else
                {
                    LocationName.Text = "Please select a Location";
                }
                // The operator control loads the responsible person by the ID stored on IL.
                Oper.ID = IL.Oper;
                Oper.ReadData();
                Trans = IL.Sdid;
                // Created here, before any call to SetLocation or GetDocumentsAsync, both of which
                // clear this collection.
                SourceDocs = new ObservableCollection<TranferSource>();
                DocList.ItemsSource = SourceDocs;

                // View mode disables the whole content grid, hides document selection and Save,
                // and turns Cancel into a plain OK.
                if (IsViewMode)
                {
                    ContentGrid.IsEnabled = false;
                    DocSelPanel.Visibility = Visibility.Hidden;
                    SourceCaption.Visibility = Visibility.Visible;
                    SaveButton.Visibility = Visibility.Hidden;
                    CancelButton.Content = "OK";
                    CancelButton.Tag = "H";
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            // Placed outside the try so it still runs if setup failed. With Init true it loads
            // only the row whose ID is Trans, which makes the existing link visible.
            GetDocumentsAsync(true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the modal location picker seeded with the current Location; the picker reports
        /// through RetVal, and a cancelled pick changes nothing.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetVal = new ReturnValue();
            Locations.LocationSelection DL = new Locations.LocationSelection();
            RetVal.ID = Location;
            DL.RetParams = RetVal;
            DL.Owner = this;
            DL.ShowDialog();
            if (!RetVal.Cancelled)
            {
                SetLocation(RetVal);
            }
        }

        /// <summary>
        /// The listed documents belong to the previous location, so the list and Trans are cleared.
        /// IsSelectable stays false during Clear so the selection event it raises is ignored.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            IsSelectable = false;
            Location = R.ID;
            LocationName.Text = R.Name;
            SourceDocs.Clear();
            Trans = 0;
            IsSelectable = true;
        }

        /// <summary>
        /// Builds a right-click menu for ChangeLocation with a single item that opens the same
        /// picker as a click. The font string from CommonProperties is converted into a FontFamily.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter converter = new System.Windows.Media.FontFamilyConverter();
            ContextMenu AccessContextMenu = new ContextMenu();
            MenuItem LocationItem = new MenuItem();
            LocationItem.Header = "Select a Location";
            LocationItem.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            LocationItem.Tag = "Select";
            LocationItem.Click += new RoutedEventHandler(Menu_Click);
            AccessContextMenu.Items.Add(LocationItem);
            ChangeLocation.ContextMenu = AccessContextMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Selection = (string)((MenuItem)sender).Tag;
            if (Selection == "Select")
            {
                GetLocation();
            }
        }

        /// <summary>
        /// Shows the wait indicator, disables the window and blocks the selection handler. StopWait
        /// reverses these, and both run as a pair through try/finally.
        /// </summary>
        private void StartWait()
        {
            Wait.StartWait();
            IsEnabled = false;
            IsSelectable = false;
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
            IsSelectable = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ReadDataAsync();
        }

        /// <summary>
        /// When Transfer is checked, checks run in this order: location chosen, not this
        /// installation's own location, operator set, and for incoming transfers a source document.
        /// The first failure throws a DorlenoException, which the catch displays, and the window
        /// stays open. On success the window closes and true is returned.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            bool Event = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                if (Transfer.IsChecked.GetValueOrDefault())
                {
                    if (Location == 0) throw new DorlenoException("Please select a Location !");
                    if (Settings.Location == Location) throw new DorlenoException("Location : " + LocationName.Text + "\nCan not tranfer to the same Location !");
                    if (Oper.ID == 0) throw new DorlenoException("Responsible Person is not selected !");
                    if (IL.InOut == "I")
                    {
                        if (Trans == 0) throw new DorlenoException("Source Document is not selected !");
                        // The header of the selected source document is read again from the
                        // database, and anything other than exactly one row is reported as
                        // unavailable.
                        DocGoodsExport D = new DocGoodsExport();
                        Connection = await ConnectionString.GetConnectionAsync();
                        string Sql = "SELECT * FROM ONEX.TRANS WHERE TYPE = 'R' AND ID = @ID";
                        SqlCommand Command = new SqlCommand(Sql, Connection);
                        Command.Parameters.AddWithValue("@ID", Trans);
                        DataTable Doc = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        if (Doc.Rows.Count == 1)
                        {
                            DataRow R = Doc.Rows[0];
                            D.Trans = Trans;
                            D.Date = (DateTime)R["DATE"];
                            D.Number = (string)R["NUMBER"];
                            D.Document = (int)R["DOCUMENT"];
                            D.Location = (int)R["LOCATION"];
                            D.LocationName = InventoryLocation.GetLocation(D.Location);
                        }
                        else
                        {
                            throw new DorlenoException("Source Document is not available now !");
                        }
                        // Reuses Command, so the @ID parameter is still bound to Trans. Each item
                        // row gets a constant SELECTED column of 'Y'.
                        Sql = "SELECT I.*, G.NAME AS GOODSNAME, B.NAME AS BATCHNAME, 'Y' AS SELECTED FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE I.TRANS = @ID;";
                        Command.CommandText = Sql;
                        D.T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        IL.DocGoodsExport = D;
                    }
                    // Reached only after every check and read has succeeded, so a failed save
                    // leaves IL's transfer fields as they were.
                    IL.Tloc = true;
                    IL.Dloc = Location;
                    IL.Oper = Oper.ID;
                    IL.Sdid = Trans;
                }
                else
                {
                    // With Transfer unchecked, the transfer data is handed to IL.Reset instead of
                    // being saved.
                    IL.Reset();
                }
                Event = true;
            }
            catch (Exception Ex)
            {
                Event = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Runs on success and on failure alike. Connection is still null when no query
                // ran, as in an outgoing save.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (Event) Close();
            return Event;
        }

        /// <summary>
        /// With Init true, fetches only the document with ID Trans. Otherwise it lists TYPE 'R'
        /// documents from the chosen Location whose DLOC is this installation, with TLOC 'Y', SDID
        /// 0 and a date within From–To. A From later than To throws "Invalid Period".
        /// </summary>
        private async Task<bool> GetDocumentsAsync(bool Init = false)
        {
            bool Event = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                SourceDocs.Clear();

                string Sql = "";
                Connection = await ConnectionString.GetConnectionAsync();
                // The command is created with empty text; its SQL is assigned after the branch has
                // chosen it.
                SqlCommand Command = new SqlCommand(Sql, Connection);
                if (!Init)
                {
                    DateTime F = From.Date.Value.GetJustDate();
                    DateTime T = To.Date.Value.GetJustDate();
                    if (F > T) throw new DorlenoException("Invalid Period !");
                    if (Settings.Location == Location) throw new DorlenoException("Location : " + LocationName.Text + "\nCan not tranfer to the same Location !");
                    Sql = "SELECT ID, DATE, NUMBER, ONEX.GETUSERNAME(OPER) AS OPERATOR FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND LOCATION = @LOCATION AND DLOC = @DLOC AND DATE >= @FROM AND DATE <= @TO AND TLOC = 'Y' AND SDID = 0;";
                    Command.Parameters.AddWithValue("@FROM", F);
                    Command.Parameters.AddWithValue("@TO", T);
                    Command.Parameters.AddWithValue("@LOCATION", Location);
                    Command.Parameters.AddWithValue("@DLOC", Settings.Location);
                }
                else
                {
                    Sql = "SELECT *, ONEX.GETUSERNAME(OPER) AS OPERATOR FROM ONEX.TRANS WHERE ID = @ID";
                    Command.Parameters.AddWithValue("@ID", Trans);
                }
                Command.CommandText = Sql;
                DataTable Docs = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Each row becomes a TranferSource, with its date turned into a string using the
                // global date format.
                foreach (DataRow R in Docs.Rows)
                {
                    SourceDocs.Add(new TranferSource
                    {
                        Id = (int)R["ID"],
                        Date = ((DateTime)R["DATE"]).ToString(Settings.Global.DateFormatString),
                        Number = (string)R["NUMBER"],
                        Operator = (string)R["OPERATOR"]
                    });
                }
                // The first row is preselected and Trans is set directly, because Source_Selected
                // ignores this change while IsSelectable is false. An empty result leaves Trans at
                // 0, so an incoming save then fails with "Source Document is not selected".
                if (SourceDocs.Count > 0)
                {
                    DocList.SelectedIndex = 0;
                    Trans = SourceDocs[0].Id;
                }
                else
                {
                    Trans = 0;
                }
                Event = true;
            }
            catch (Exception Ex)
            {
                Event = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Event;
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            GetDocumentsAsync(false);
        }

        /// <summary>
        /// Trans is reset first, so a cleared selection (index -1) leaves no stale document chosen.
        /// </summary>
        private void Source_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (IsSelectable)
            {
                Trans = 0;
                if (SourceDocs.Count > 0 && DocList.SelectedIndex >= 0)
                {
                    Trans = SourceDocs[DocList.SelectedIndex].Id;
                }
            }
        }
    }
}
