/*
 * Lets a user search the transaction table by date range, location, document type and class,
 * supply type, tax flags and many optional criteria, and browse the matches in a grid.
 * Window_Loaded fills the selectors, each ending with a preselected "all" entry, and then calls
 * StartGrid. StartGrid defines the grid columns and attaches a SQL browse over ONEX.TRANS, using
 * the WHERE text that GetFilters stores under FilterKey. Refresh_Click rebuilds that text and
 * swaps it into the grid, but only once Started is set at the end of loading. Choosing goods
 * reloads BatchList, and View_Click opens the document behind the current row.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class FindAllTransactions: Window
	{
		/// <summary>
		/// Starts from the settings location. A value of 0 means all locations, because GetFilters
		/// adds a LOCATION condition only when this is above 0, and the "All" menu item sets it to
		/// 0.
		/// </summary>
		public int Location = Settings.Location;
		/// <summary>
		/// Bound to the batch selector. AddBatches refills it whenever the goods selection changes.
		/// </summary>
		public ObservableCollection<BatchItem> BatchList { get; set; } = [];

		/// <summary>
		/// Class codes for the document-class selector. Selector indexes 0 to Length-1 match this
		/// array, and index Length is the extra "(All Types)" entry.
		/// </summary>
		private readonly string[] DocClasses = ["R", "F", "T", "D", "P"];
		/// <summary>
		/// Local copy of the document list, so that adding the ID 0 "all" entry leaves
		/// Settings.Documents unchanged.
		/// </summary>
		private List<Document>? Documents;
		/// <summary>
		/// Local copy of the supply types, so the ID 0 "all" entry can be appended the same way.
		/// </summary>
		private List<SupplyType>? SupplyTypes;
        /// <summary>
        /// Dictionary key under which GetFilters returns the WHERE text and under which
        /// Refresh_Click replaces it in the grid.
        /// </summary>
        public string FilterKey = "TRANSFILT";
		/// <summary>
		/// Set at the end of Window_Loaded, even if StartGrid threw, because that exception is
		/// caught. Until then Refresh_Click leaves the grid alone.
		/// </summary>
		public bool Started = false;

        public FindAllTransactions()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // Without this permission the location picker is hidden, so Location keeps the
            // settings value.
            if(!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation)) ChangeLocation.Visibility = Visibility.Hidden;
            HelpBox.ToolTip = Document.GetVisuals();
            // The range starts at the period start. It ends today if today lies inside the period,
            // otherwise at the period end. For example, for a period running from 1 April to 31
            // March, a run in June ends on that June day.
            From.OriginalDate = DateExtension.GetJustDate(Settings.StartDate!.Value.Date);
            DateTime today = DateExtension.GetJustDate(DateTime.Now);
            if (today >= Settings.StartDate && today <= Settings.EndDate) To.OriginalDate = today;
            else To.OriginalDate = DateExtension.GetJustDate(Settings.EndDate!.Value.Date);
            // Checkbox captions take the configured tax system's name as a prefix.
            Exempt.Content = Settings.Global.TaxSystem + " Exempted";
            ZeroRate.Content = Settings.Global.TaxSystem + " Zero-Rated";
			RTaxType.Content = Settings.Global.TaxSystem + " Component";
            AddContextMenu();
            Documents = [];
            foreach (Document D in Settings.Documents)
            {
                Documents.Add(D);
            }
            // The ID 0 entry is appended last and selected. For it, GetFilters adds no DOCUMENT
            // condition.
            Documents.Add(new Document { ID = 0, Name = "(All Documents)" });
            TTypes.ItemsSource = Documents;
            TTypes.SelectedIndex = Documents.Count - 1;
            // With five codes, entries 0–4 are the classes and entry 5, "(All Types)", is selected
            // by setting the index to DocClasses.Length.
            foreach (string S in DocClasses)
            {
                DocClass.Items.Add(Document.GetDocumentClass(S).ToString() + " (" + S + ")");
            }
            DocClass.Items.Add("(All Types)");
            DocClass.SelectedIndex = DocClasses.Length;
            SupplyTypes = [];
            foreach (SupplyType T in Settings.TaxSystem.SupplyTypes)
            {
                SupplyTypes.Add(T);
            }
            // The same "all" pattern as documents: ID 0 means no SUPPLYTYPE condition.
            SupplyTypes.Add(new SupplyType { ID = 0, Name = "(All Supply Types)" });
            SupplyType.ItemsSource = SupplyTypes;
            SupplyType.SelectedIndex = SupplyTypes.Count - 1;
            TaxType.ItemsSource = Settings.TaxSystem.TaxTypes;
            // If the grid fails to start, the error is shown and the window stays open.
            try { StartGrid(); }
			catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Close();
		}
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The shared ReturnValue carries the current location into the dialog and brings the
        /// choice back. The choice is applied only when the dialog was not cancelled.
        /// </summary>
        private void GetLocation()
		{
			ReturnValue R = new()
			{
				ID = Location
			};
			Locations.LocationSelection s = new()
			{
				RetParams = R,
				Owner = this
			};
			s.ShowDialog();
			if (!R.Cancelled) SetLocation(R);
		}

        /// <summary>
        /// Only the field and its label change. The grid picks up the new location on the next
        /// Refresh_Click.
        /// </summary>
        public void SetLocation(ReturnValue R)
		{
			Location = R.ID;
			LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds a two-item menu whose Tag values tell Menu_Click which action to take.
        /// </summary>
        private void AddContextMenu()
        {
            var converter = new FontFamilyConverter();
            ContextMenu M = new();
            MenuItem Item = new()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily) converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            }; Item.Click += Menu_Click; M.Items.Add(Item);
            Item = new()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            }; Item.Click += Menu_Click; M.Items.Add(Item);
            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
		{
			// Any tag other than "Select" is treated as "All" and sets location ID 0.
			if ((string)((MenuItem)sender).Tag == "Select")
			{
				GetLocation();
				return;
			}
			ReturnValue R = new()
            {
                ID = 0,
                Name = "All"
            };
            SetLocation(R);
		}

        public void PushFocus() => AllTransGrid.Focus();

		/// <summary>
		/// Column order gives display order. A Function entry is a server-side SQL expression whose
		/// alias matches its FieldName. TRANSORT is the hidden sort column and also the column the
		/// date range filters on. DOCUMENT and ID are hidden, but View_Click reads them. If
		/// GetFilters fails, the browse starts with an empty filter dictionary.
		/// </summary>
		public void StartGrid()
		{
			DGridColumn DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.DateTime,
				Header = "Date",
				Footer = "",
				FieldName = "DATE",
				FormatString = Settings.Global.DateFormatString
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "Type",
				ToolTip = "Document Type",
				Footer = "",
				FieldName = "DTYPE",
				Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE"
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "C",
				ToolTip = "Document Class",
                Footer = "",
				FieldName = "TYPE",
				HorizontalContentAlignment = HorizontalAlignment.Center
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.CheckBox, AllTransGrid)
		    {
		        DataType = DGridDataType.String,
		        Header = "L",
		        Footer = "",
				ToolTip = "Locked",
		        FieldName = "LOCKED",
		        GetBool = 
		        (string X) =>
		        {
			        // LOCKED holds "Y" or "N", and only "Y" shows as ticked.
			        return X == "Y" ? true : false;
		        }, 
				HorizontalContentAlignment = HorizontalAlignment.Center
            };
            AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "Number",
				Footer = "",
				FieldName = "NUMBER"
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "Particulars",
				Footer = "",
				FieldName = "PART",
				Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART"
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.Decimal,
				Header = "Amount",
				Footer = "",
				FieldName = "AMOUNT",
				FormatString = Settings.Global.NumberFormat,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "Name",
				Footer = "",
				FieldName = "CUSTOMER",
				Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER"
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.String,
				Header = "SORT",
				Footer = "",
				FieldName = "TRANSORT",
				IsSortColumn = true,
				Hidden = true
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "D",
				Footer = "",
				FieldName = "DOCUMENT",
				Hidden = true,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			AllTransGrid.Columns.Add(DCol);
			DCol = new(DGridColumnType.TextBox, AllTransGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "ID",
				Footer = "",
				FieldName = "ID",
				IsPrimaryKey = true,
				Hidden = true,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			AllTransGrid.Columns.Add(DCol);
			Dictionary<string, string> Filters = GetFilters();
            AllTransGrid.BrowseData = new SQLBrowse(AllTransGrid, ConnectionString.Database, "ONEX.TRANS", null, Filters);
			AllTransGrid.Start();
		}

		/// <summary>
		/// Both dates are turned into TRANSORT keys through ONEX.GETDATESORT. One day is added to
		/// the end date so that the upper bound is exclusive yet the whole end day is included. For
		/// example, From 1 Jan and To 31 Jan give TRANSORT &gt;= key(1 Jan) AND TRANSORT &lt; key(1
		/// Feb). On a database error the dictionary comes back empty, which is how callers detect
		/// failure.
		/// </summary>
		public Dictionary<string, string> GetFilters()
		{
			string From = ""; string To = ""; bool OK = false;
            Dictionary<string, string> Filter = [];
			Microsoft.Data.SqlClient.SqlConnection? Connection = null;
			try
			{
				Connection = ConnectionString.GetConnection();
				Microsoft.Data.SqlClient.SqlCommand Command = new("SELECT ONEX.GETDATESORT(@DATE);", Connection);
				// this.From and this.To are the date controls, which the local From and To strings
				// shadow.
				Command.Parameters.AddWithValue("@DATE", this.From.Date);
				From = (string)Command.ExecuteScalar();
				// The same command runs again with only the parameter value changed.
				Command.Parameters[0].Value = this.To.Date!.Value.Date.AddDays(1);
				To = (string)Command.ExecuteScalar();
				OK = true;
            }
			catch (Exception ex) { OK = false; ExceptionMessage.ShowError(ex, Title); }
			finally { ConnectionString.CloseConnection(Connection); }
            if (OK)
            {
                // The range is compared as text, so it depends on the keys ordering the same way
                // as the dates they stand for.
                StringBuilder Where = new("TRANSORT >= '" + From + "' AND TRANSORT < '" + To + "'");
                if (Location > 0) Where.Append(" AND LOCATION = " + Location.ToString());
                if (((Document)TTypes.SelectedValue).ID != 0)
                    Where.Append(" AND DOCUMENT = " + ((Document)TTypes.SelectedValue).ID.ToString());
                // The "(All Types)" entry sits at index Length and adds no TYPE condition.
                if (DocClass.SelectedIndex != DocClasses.Length)
                    Where.Append(" AND TYPE = '" + DocClasses[DocClass.SelectedIndex] + "'");
                if (((SupplyType)SupplyType.SelectedValue).ID != 0)
                    Where.Append(" AND SUPPLYTYPE = " + ((SupplyType)SupplyType.SelectedValue).ID.ToString());
                string Validated;
                // These checkboxes are three-state. Null adds no condition, true requires "Y" and
                // false requires "N".
                if (Registered.IsChecked.HasValue) Where.Append(" AND REGISTERED = '" + ((bool)Registered.IsChecked ? "Y" : "N") + "'");
                if (RCM.IsChecked.HasValue) Where.Append(" AND RCM = '" + ((bool)RCM.IsChecked ? "Y" : "N") + "'");
                if (Composit.IsChecked.HasValue) Where.Append(" AND COMPOSIT = '" + ((bool)Composit.IsChecked ? "Y" : "N") + "'");
                if (ZeroRate.IsChecked.HasValue) Where.Append(" AND ZERORATE = '" + ((bool)ZeroRate.IsChecked ? "Y" : "N") + "'");
                if (Exempt.IsChecked.HasValue) Where.Append(" AND EXEMPT = '" + ((bool)Exempt.IsChecked ? "Y" : "N") + "'");
                if (Appropriation.IsChecked.HasValue) Where.Append(" AND APPROPRIATION = '" + ((bool)Appropriation.IsChecked ? "Y" : "N") + "'");
                if (Advance.IsChecked.HasValue) Where.Append(" AND ADVANCE = '" + ((bool)Advance.IsChecked ? "Y" : "N") + "'");
                // Each criterion below applies only when its option is checked. Picker-based
                // criteria also need a selected ID above 0.
                if ((RAccount.IsChecked == true) && Account.ID > 0)
                    Where.Append(" AND ONEX.ACCOUNTDOCUMENT(ID, " + Account.ID.ToString() + ") = 'Y'");
                if ((RPeople.IsChecked == true) && People.ID > 0)
                    Where.Append(" AND PEOPLE = " + People.ID.ToString());
                if ((RName.IsChecked == true))
                {
                    // Free text goes through Utility.GetValidatedSQLText and is trimmed. An empty
                    // result adds no condition.
                    Validated = Utility.GetValidatedSQLText(CName.Text).Trim();
                    if (!string.IsNullOrEmpty(Validated)) Where.Append(" AND NAME LIKE '%" + Validated + "%'");
                }
                if ((RCheque.IsChecked == true))
                {
                    Validated = Utility.GetValidatedSQLText(Cheque.Text).Trim();
                    if (!string.IsNullOrEmpty(Validated)) Where.Append(" AND ONEX.CHEQUEDOCUMENT(ID, '" + Validated + "') = 'Y'");
                }
                if ((RTIN.IsChecked == true))
                {
                    Validated = Utility.GetValidatedSQLText(TIN.Text).Trim();
                    if (!string.IsNullOrEmpty(Validated)) Where.Append(" AND TIN LIKE '%" + Validated + "%'");
                }
                if ((RConsultant.IsChecked == true) && Consultant.ID > 0)
                    Where.Append(" AND CONSULTANT = " + Consultant.ID.ToString());
                if ((RCard.IsChecked == true) && Card.ID > 0)
                    Where.Append(" AND CARDHOLDER = " + Card.ID.ToString());
                // The most specific goods choice wins. A chosen item comes first, then a batch
                // with ID above 0, and otherwise any document for the goods.
                if ((RGoods.IsChecked == true) && Goods.ID > 0)
                {
                    if (Item.ID > 0) Where.Append(" AND ONEX.ITEMDOCUMENT(ID, " + Item.ID.ToString() + ") = 'Y'");
                    else
					{
						int Batch = ((BatchItem)Batches.SelectedValue).ID;
						if (Batch > 0) Where.Append(" AND ONEX.BATCHDOCUMENT(ID, " + Batch.ToString() + ") = 'Y'");
						else
							Where.Append(" AND ONEX.GOODSDOCUMENT(ID, " + Goods.ID.ToString() + ") = 'Y'");
					}
                }
                if ((RMainTax.IsChecked == true) && MainTax.ID > 0)
                    Where.Append(" AND ONEX.MAINTAXDOCUMENT(ID, " + MainTax.ID.ToString() + ") = 'Y'");
                // Unlike the pickers, the tax type has no ID check. The selected value's ID is
                // used as it is.
                if ((RTaxType.IsChecked == true))
                    Where.Append(" AND ONEX.TAXTYPEDOCUMENT(ID, " + ((TaxType)TaxType.SelectedValue).ID.ToString() + ") = 'Y'");
                if ((RSalesman.IsChecked == true) && Salesman.ID > 0)
                    Where.Append(" AND SALESMAN = " + Salesman.ID.ToString());
                if ((RRoute.IsChecked == true) && Route.ID > 0)
                    Where.Append(" AND ROUTE = " + Route.ID.ToString());
                if ((RJobWork.IsChecked == true) && JobWork.ID > 0)
                    Where.Append(" AND JOBWORK = " + JobWork.ID.ToString());
                if ((RWorkOrder.IsChecked == true) && WorkOrder.ID > 0)
                    Where.Append(" AND WORKORDER = " + WorkOrder.ID.ToString());
                if ((RProject.IsChecked == true) && Project.ID > 0)
                    Where.Append(" AND PROJECT = " + Project.ID.ToString());
                if ((RBOM.IsChecked == true) && BOM.ID > 0)
                    Where.Append(" AND BOM = " + BOM.ID.ToString());
                if ((RState.IsChecked == true) && State.ID > 0)
                    Where.Append(" AND STATE = " + State.ID.ToString());
                if ((RCountry.IsChecked == true) && Country.ID > 0)
                    Where.Append(" AND COUNTRY = " + Country.ID.ToString());
				if ((RTransporter.IsChecked == true) && Transporter.ID > 0)
                    Where.Append(" AND ONEX.TRANSPORTERDOCUMENT(ID, " + Transporter.ID.ToString() + ") = 'Y'");
                if ((RVehicle.IsChecked == true))
                {
                    Validated = Utility.GetValidatedSQLText(Vehcle.Text).Trim();
                    if (!string.IsNullOrEmpty(Validated)) Where.Append(" AND ONEX.VEHICLEDOCUMENT(ID, '" + Validated + "') = 'Y'");
                }
                if ((REWay.IsChecked == true))
                {
                    Validated = Utility.GetValidatedSQLText(EWay.Text).Trim();
                    if (!string.IsNullOrEmpty(Validated)) Where.Append(" AND ONEX.EWAYDOCUMENT(ID, '" + Validated + "') = 'Y'");
                }
                if ((RAdjustment.IsChecked == true) && TaxAdjustment.ID > 0)
                    Where.Append(" AND TAXADJUSTMENT = " + TaxAdjustment.ID.ToString());
                if ((RRule.IsChecked == true) && TaxRule.ID > 0)
                    Where.Append(" AND TAXRULE = " + TaxRule.ID.ToString());
                // Added only after the date keys were read, so a non-empty dictionary always holds
                // this key.
                Filter.Add(FilterKey, Where.ToString());
            }
            return Filter;
		}

		/// <summary>
		/// The old condition under FilterKey is removed before the new one is added, and Reset
		/// reloads the rows. If GetFilters fails, the grid keeps its previous filter.
		/// </summary>
		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			if (Started)
			{
				Dictionary<string, string> Filters = GetFilters();
				if (Filters.Count > 0)
				{
					AllTransGrid.RemoveWhere(FilterKey, true);
                    AllTransGrid.AddWhere(FilterKey, Filters[FilterKey]);
					AllTransGrid.Reset();
				}
			}
			PushFocus();
		}

		/// <summary>
		/// Clears the item picker and scopes it to the chosen goods. The caption shows only when
		/// goods are selected. Batches are then reloaded for the same goods.
		/// </summary>
		private void Goods_Selected(object sender, RoutedEventArgs e)
		{
			Item.ResetData();
			Item.Goods = Goods.ID;
			Item.GoodsName = Goods.EntityName;
			Item.Type = Goods.Type;
			ItemCaption.Text = "[ " + Goods.EntityName + " ]";
			ItemCaption.Visibility = Goods.ID > 0 ? Visibility.Visible : Visibility.Hidden;
			AddBatches();
		}

		/// <summary>
		/// Loads the chosen goods' batches, latest expiry first, turning a database null expiry
		/// into null. A blank entry is then appended and selected, so the selector has a default
		/// even when no goods are chosen or the query fails.
		/// </summary>
		public void AddBatches()
		{
			BatchList.Clear();
			if (Goods.ID > 0)
			{
				Microsoft.Data.SqlClient.SqlConnection? Connection = null;
				try
				{
					Connection = ConnectionString.GetConnection();
					Microsoft.Data.SqlClient.SqlCommand Command = new("SELECT * FROM ONEX.BATCH WHERE GOODS = " + Goods.ID.ToString() + " ORDER BY EXPDATE DESC;", Connection);
					DataSet Result = new();
					Microsoft.Data.SqlClient.SqlDataAdapter Adapter = new(Command);
					Adapter.Fill(Result, "T");
					foreach (DataRow Row in Result.Tables["T"].Rows)
					{
						BatchList.Add(new BatchItem
						{
							ID = (int)Row["ID"],
							Name = (string)Row["NAME"],
							Expiry = Row["EXPDATE"] == DBNull.Value ? null : (DateTime)Row["EXPDATE"],
						});
					}
				}
				catch (Exception ex) { WinExtension.Invalidate(this); ExceptionMessage.ShowError(ex, Title); }
				finally { ConnectionString.CloseConnection(Connection); }
			}
			// This blank entry is what GetFilters reads when no specific batch was picked.
			BatchList.Add(new BatchItem());
			Batches.SelectedIndex = BatchList.Count - 1;
		}

        /// <summary>
        /// Reads the hidden ID and DOCUMENT values and the class code from the current row. A
        /// missing value raises an error that is shown to the user. The document opens only when
        /// both IDs are above 0.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (AllTransGrid.HasRows())
            {
                try
                {
                    int ID = 0, DocumentID = 0;
                    DocumentClass DocumentClass = DocumentClass.Regular;
                    FieldValue FV = AllTransGrid.GetCurrentFieldValue("ID");
                    if (FV.Present) ID = (int)FV.Value!; else throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = AllTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present) DocumentID = (int)FV.Value!; else throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = AllTransGrid.GetCurrentFieldValue("TYPE");
                    if (FV.Present) DocumentClass = Document.GetDocumentClass((string)FV.Value!); else throw new DorlenoException(ErrorStrings.DataReadError);
                    if (ID > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass, ID, this, true);
                    }
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            }
            // Focus returns to the grid whether or not a document was opened.
            PushFocus();
        }
    }
}
