/*
 * Loads a tax type and its related rows from the database, lets the user edit them, and saves
 * everything through one stored procedure call. Window_Loaded runs GetData first, which fills the
 * TS and BASE tables and the header controls, and then binds those tables to the two grids, so the
 * grids edit the in-memory tables directly. Checkbox clicks and the Add, Charge and Remove buttons
 * change TS and BASE. Save_Click validates them, turns them into table-valued parameters and
 * reports the result to the caller through Params.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
namespace Dorleno.TaxationClasses
{
	public partial class NewEditTaxType : Window
	{
		/// <summary>
		/// TS holds one row per supply type with Y/N flags in INW and OUTW, and BASE holds the
		/// taxable items, each with a TYPE, an ACCOUNT and a display TYPENAME. Both are filled by
		/// GetData and must exist before StartSupplyGrid and StartBaseGrid bind them.
		/// </summary>
		private DataTable TS, BASE;
		/// <summary>
		/// Set by the caller before the window opens: an ID of zero means a new tax type.
		/// Save_Click writes the new ID back here and sets Done so the caller can tell a save from
		/// a cancel.
		/// </summary>
		public IOParams Params;
		private bool Started;
		public NewEditTaxType()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Cess.Content = Settings.Global.TaxSystem + " Cess";
			this.SetHelp();
			try
			{
				this.GetData();
				if (Params.ID > 0)
				{
					this.Title = "Edit " + this.Title;
					// GetData has already copied the stored account IDs into the two boxes, so
					// ReadData can now load their display data. A failure marks the window invalid
					// but loading continues.
					if (!InwAccount.ReadData())
					{
						this.Invalidate();
					}
					if (!OutwAccount.ReadData())
					{
						this.Invalidate();
					}
				}
				else
				{
					this.Title = "New " + this.Title;
				}
				this.StartSupplyGrid();
				this.StartBaseGrid();
				// Runs after GetData so the loaded cess flag decides whether the rate box is
				// enabled, and the rate is zeroed when cess is off.
				this.EnableControls();
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}
			Started = true;
			TaxType.Focus();
		}
		private void SetHelp()
		{
			HelpBox.ToolTip = new TextBlock().AddLineBreak().AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, Brushes.Black, 14.0, "Arial").AddLineBreak().AddLineBreak().AddText("Tax Account ( Inwards/Outwards )", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddLineBreak().AddText("Select account for posting tax amounts.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddLineBreak().AddText("Rate of Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddLineBreak().AddText("You can enter global rate of cess here. This is overridden by", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddText("any specific rate set to Goods or Services.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddLineBreak().AddText("Additional Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddLineBreak().AddText("This is to indicate that this cess is an additional one to normal cess.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddLineBreak().AddText("Added to Normal Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddLineBreak().AddText("Check this box if the ", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddText("Additional Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddText(" is not independent and", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddText("its rate is added to normal cess.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddLineBreak().AddText("Taxable Amount", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11.0, "Arial").AddLineBreak().AddText("The sum of items in the list that are", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak().AddText("available in a transaction is used as the Taxable Amount.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11.0, "Arial").AddLineBreak();
		}
		/// <summary>
		/// Reads three result sets over one connection, reusing the same command object. Errors are
		/// shown here rather than rethrown, so Window_Loaded still goes on to build the grids.
		/// </summary>
		public void GetData()
		{
			SqlConnection Connection = null;
			try
			{
				Connection = ConnectionString.GetConnection();
				// The left join keeps every supply type even when it has no link to this tax type,
				// and those unlinked types get 'N' for both flags. For a new tax type the filter
				// uses ID 0.
				string SQLString = "SELECT S.ID, S.NAME, CASE WHEN T.INWARDS IS NULL THEN 'N' ELSE T.INWARDS END AS INW, CASE WHEN T.OUTWARDS IS NULL THEN 'N' ELSE T.OUTWARDS END AS OUTW, S.DESCRIPTION FROM ONEX.SUPPLYTYPE AS S LEFT OUTER JOIN (SELECT * FROM ONEX.SUPPLYTYPETAXTYPE WHERE TAXTYPE = " + Params.ID.ToString() + ") AS T ON S.ID = T.SUPPLYTYPE;";
				SqlCommand SQLCommand = new SqlCommand(SQLString, Connection);
				DataSet TSet = new DataSet();
				SqlDataAdapter SQLAdapter = new SqlDataAdapter(SQLCommand);
				SQLAdapter.Fill(TSet, "T");
				TS = TSet.Tables["T"];
				// Rows whose ACCOUNT matches no account, such as the account-0 row added by
				// Add_Click, are shown with the TaxableAmount caption instead of an account name.
				SQLString = "SELECT T.TYPE, T.ACCOUNT, CASE WHEN A.NAME IS NULL THEN '" + GlobalStrings.TaxableAmount + "' ELSE A.NAME END AS TYPENAME FROM (SELECT * FROM ONEX.TAXBASE WHERE TAXTYPE = " + Params.ID.ToString() + ") AS T LEFT OUTER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID; ";
				SQLCommand.CommandText = SQLString;
				TSet = new DataSet();
				SQLAdapter = new SqlDataAdapter(SQLCommand);
				SQLAdapter.Fill(TSet, "T");
				BASE = TSet.Tables["T"];
				if (Params.ID > 0)
				{
					SQLString = "SELECT * FROM ONEX.TAXTYPE WHERE ID = " + Params.ID.ToString() + ";";
					SQLCommand.CommandText = SQLString;
					TSet = new DataSet();
					SQLAdapter = new SqlDataAdapter(SQLCommand);
					SQLAdapter.Fill(TSet, "T");
					DataTable ItemTable = TSet.Tables["T"];
					if (ItemTable.Rows.Count == 1)
					{
						TaxType.Text = (string)ItemTable.Rows[0]["NAME"];
						ShortName.Text = (string)ItemTable.Rows[0]["SHORTNAME"];
						Active.IsChecked = (string)ItemTable.Rows[0]["ACTIVE"] == "Y";
						Cess.IsChecked = (string)ItemTable.Rows[0]["CESS"] == "Y";
						// Maps the stored code to a combo index: "D" gives 0, "S" gives 1, and any
						// other code gives 2. Save_Click maps index 2 back to "Q".
						CessType.SelectedIndex = ((string)ItemTable.Rows[0]["CESSTYPE"] == "D") ? 0 : (((string)ItemTable.Rows[0]["CESSTYPE"] == "S") ? 1 : 2);
						CessRate.OriginalAmount = (decimal)ItemTable.Rows[0]["RATE"];
						InwAccount.ID = (int)ItemTable.Rows[0]["INACCOUNT"];
						OutwAccount.ID = (int)ItemTable.Rows[0]["OUTACCOUNT"];
					}
					else
					{
						// Thrown when the record is missing, and caught below, so the user sees
						// the message and the window is invalidated.
						throw new DorlenoException("Selected Tax Type is not available now !");
					}
				}
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
			}
		}
		private void StartSupplyGrid()
		{
			DGridColumn SelectColumn = new DGridColumn(DGridColumnType.TextBox, STGrid);
			SelectColumn.DataType = DGridDataType.String;
			SelectColumn.Header = "Name";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "DESCRIPTION";
			SelectColumn.FillGrid = true;
			STGrid.Columns.Add(SelectColumn);
			SelectColumn = new DGridColumn(DGridColumnType.CheckBox, STGrid);
			SelectColumn.Header = "I";
			SelectColumn.ToolTip = "Supplies Inwards";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "INW";
			SelectColumn.GetBool = delegate(string Value)
			{
				return Value == "Y";
			};
			SelectColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			STGrid.Columns.Add(SelectColumn);
			SelectColumn = new DGridColumn(DGridColumnType.CheckBox, STGrid);
			SelectColumn.Header = "O";
			SelectColumn.ToolTip = "Supplies Outwards";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "OUTW";
			SelectColumn.GetBool = delegate(string Value)
			{
				return Value == "Y";
			};
			SelectColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			STGrid.Columns.Add(SelectColumn);
			// The grid shows TS itself, so checkbox edits land in the same rows that Save_Click
			// and GetSupplyTypes read.
			STGrid.BrowseData = new BrowseTable(STGrid, TS);
			STGrid.ProcessCheckBoxData = new DGridProcessCheckBoxData(this.ProcessCheckBoxData);
			STGrid.Start();
		}
		/// <summary>
		/// Writes the new checkbox state back into the underlying row as "Y" or "N", because the
		/// grid columns read the flags through GetBool rather than as booleans. Returning true lets
		/// the grid accept the change.
		/// </summary>
		public bool ProcessCheckBoxData(DGridColumn Column)
		{
			switch (Column.FieldName)
			{
				case "INW":
				{
					Column.DataRow["INW"] = Column.IsChecked == true ? "Y" : "N";
					break;
				}
				case "OUTW":
				{
					Column.DataRow["OUTW"] = Column.IsChecked == true ? "Y" : "N";
					break;
				}
			}
			Column.Grid.RefreshGrid();
			return true;
		}
		private void StartBaseGrid()
		{
			DGridColumn SelectColumn = new DGridColumn(DGridColumnType.TextBox, TaxableGrid);
			SelectColumn.DataType = DGridDataType.String;
			SelectColumn.Header = "Particulars";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "TYPENAME";
			SelectColumn.FillGrid = true;
			TaxableGrid.Columns.Add(SelectColumn);
			TaxableGrid.BrowseData = new BrowseTable(TaxableGrid, BASE);
			TaxableGrid.Start();
		}
		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private void Cess_Checked(object sender, RoutedEventArgs e)
		{
			this.EnableControls();
		}
		private void Cess_UnChecked(object sender, RoutedEventArgs e)
		{
			this.EnableControls();
		}
		private void SpecialCess_Checked(object sender, RoutedEventArgs e)
		{
			this.EnableControls();
		}
		private void SpecialCess_UnChecked(object sender, RoutedEventArgs e)
		{
			this.EnableControls();
		}
		/// <summary>
		/// Unchecking cess also zeroes the rate, so a disabled rate is always saved as 0.
		/// </summary>
		private void EnableControls()
		{
			if (Cess.IsChecked == true)
			{
				CessRate.IsEnabled = true;
			}
			else
			{
				CessRate.OriginalAmount = 0;
				CessRate.IsEnabled = false;
			}
		}
		/// <summary>
		/// Adds the single "A" row, which stands for the transaction's taxable amount and uses
		/// account 0. Only one such row is allowed: a second click shows a notice instead.
		/// </summary>
		private void Add_Click(object sender, RoutedEventArgs e)
		{
			bool Found = false;
			foreach (DataRow TRow in BASE.Rows)
			{
				if ((string)TRow["TYPE"] == "A")
				{
					Found = true;
					break;
				}
			}
			if (!Found)
			{
				DataRow TRow = BASE.NewRow();
				TRow["TYPE"] = "A";
				TRow["ACCOUNT"] = 0;
				TRow["TYPENAME"] = GlobalStrings.TaxableAmount;
				BASE.Rows.Add(TRow);
				TaxableGrid.Reset();
			}
			else
			{
				MessageBox.Show(GlobalStrings.TaxableAmount + "\nis already added to the Taxable Amount !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		/// <summary>
		/// Removes the grid's current row from BASE itself. Reset then redraws the grid from the
		/// changed table.
		/// </summary>
		private void Remove_Click(object sender, RoutedEventArgs e)
		{
			if (TaxableGrid.HasRows() == true)
			{
				DataRow TRow;
				TRow = TaxableGrid.BrowseData.CurrentDataRow;
				BASE.Rows.Remove(TRow);
				TaxableGrid.Reset();
			}
		}
		/// <summary>
		/// Opens the account picker and adds the chosen account as a "C" row. The same account can
		/// appear only once, which is checked by matching both TYPE and ACCOUNT.
		/// </summary>
		private void Charge_Click(Object sender, RoutedEventArgs e)
		{
			ReturnValue RetParams = new ReturnValue();
			new Accounts.AccountSelection { RetParams = RetParams, Owner = this }.ShowDialog();
			if (!RetParams.Cancelled)
			{
				bool Found = false;
				foreach (DataRow TRow in BASE.Rows)
				{
					if ((string)TRow["TYPE"] == "C" && (int)TRow["ACCOUNT"] == RetParams.ID)
					{
						Found = true;
						break;
					}
				}
				if (!Found)
				{
					DataRow TRow = BASE.NewRow();
					TRow["TYPE"] = "C";
					TRow["ACCOUNT"] = RetParams.ID;
					TRow["TYPENAME"] = RetParams.Name;
					BASE.Rows.Add(TRow);
					TaxableGrid.Reset();
				}
				else
				{
					MessageBox.Show(RetParams.Name + "\nis already added to the Taxable Amount !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
		}
		/// <summary>
		/// Builds the supply-type parameter table from TS, keeping only rows with at least one "Y".
		/// For example, INW "Y" with OUTW "N" is sent, and "N"/"N" is left out.
		/// </summary>
		private DataTable GetSupplyTypes()
		{
			DataTable StaxIDTable = CommonSQL.GetParamsTable();
			foreach (DataRow TRow in TS.Rows)
			{
				if ((string)TRow["INW"] == "Y" || (string)TRow["OUTW"] == "Y")
				{
					DataRow PRow = StaxIDTable.NewRow();
					PRow["ID"] = TRow["ID"];
					PRow["INWARDS"] = TRow["INW"];
					PRow["OUTWARDS"] = TRow["OUTW"];
					StaxIDTable.Rows.Add(PRow);
				}
			}
			return StaxIDTable;
		}
		/// <summary>
		/// Copies only TYPE and ACCOUNT for every BASE row, because TYPENAME is used only for
		/// display.
		/// </summary>
		private DataTable GetTaxable()
		{
			DataTable ItemsTable = CommonSQL.GetParamsTable();
			foreach (DataRow TRow in BASE.Rows)
			{
				DataRow PRow = ItemsTable.NewRow();
				PRow["TYPE"] = TRow["TYPE"];
				PRow["ACCOUNT"] = TRow["ACCOUNT"];
				ItemsTable.Rows.Add(PRow);
			}
			return ItemsTable;
		}
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection Connection = null;
				try
				{
					// The checks below run before any connection is opened, and each one throws so
					// the catch shows the message and Params.Done stays false.
					string LName = Utility.GetValidatedSQLText(TaxType.Text).Trim();
					if (string.IsNullOrEmpty(LName))
					{
						throw new DorlenoException("Legal Name is empty !");
					}
					string SName = Utility.GetValidatedSQLText(ShortName.Text).Trim();
					if (string.IsNullOrEmpty(SName))
					{
						throw new DorlenoException("Short Name is empty !");
					}
					bool HasInwards = false, HasOutwards = false;
					foreach (DataRow TRow in TS.Rows)
					{
						if ((string)TRow["INW"] == "Y")
						{
							HasInwards = true;
						}
						if ((string)TRow["OUTW"] == "Y")
						{
							HasOutwards = true;
						}
					}
					if (!HasInwards && !HasOutwards)
					{
						throw new DorlenoException("No\nApplicable Supply Type\nselected !");
					}
					// An account is needed only for a direction that some supply type actually
					// uses. For example, outwards-only supplies allow the inwards account to stay
					// 0.
					if (HasInwards && InwAccount.ID == 0)
					{
						throw new DorlenoException("Tax Account ( Inwards )\nnot selected !");
					}
					if (HasOutwards && OutwAccount.ID == 0)
					{
						throw new DorlenoException("Tax Account ( Outwards )\nnot selected !");
					}
					if (BASE.Rows.Count == 0)
					{
						throw new DorlenoException("Taxable Amount is empty !");
					}
					DataTable SupplyTypes = this.GetSupplyTypes();
					DataTable Taxable = this.GetTaxable();
					Connection = ConnectionString.GetConnection();
					SqlCommand SQLCommand = new SqlCommand("EXEC ONEX.NEWEDITTAXTYPE @OPERATOR, @SESSION, @ID, @NAME, @SHORTNAME, @ACTIVE, @CESS, @CESSTYPE, @RATE, @INACCOUNT, @OUTACCOUNT, @SUPPLYTYPES, @TAXABLE, @NID OUTPUT", Connection);
					SQLCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					SQLCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
					SQLCommand.Parameters.AddWithValue("@ID", Params.ID);
					SQLCommand.Parameters.AddWithValue("@NAME", LName);
					SQLCommand.Parameters.AddWithValue("@SHORTNAME", SName);
					SQLCommand.Parameters.AddWithValue("@ACTIVE", (Active.IsChecked == true ? "Y" : "N"));
					SQLCommand.Parameters.AddWithValue("@CESS", (Cess.IsChecked == true ? "Y" : "N"));
					// When cess is off, an empty cess type is sent whatever the combo shows.
					if (Cess.IsChecked == true)
					{
						SQLCommand.Parameters.AddWithValue("@CESSTYPE", ((CessType.SelectedIndex == 0) ? "D" : ((CessType.SelectedIndex == 1) ? "S" : "Q")));
					}
					else
					{
						SQLCommand.Parameters.AddWithValue("@CESSTYPE", "");
					}
					SQLCommand.Parameters.AddWithValue("@RATE", CessRate.Amount);
					SQLCommand.Parameters.AddWithValue("@INACCOUNT", InwAccount.ID);
					SQLCommand.Parameters.AddWithValue("@OUTACCOUNT", OutwAccount.ID);
					// Both tables are sent with the ONEX.PARAMSTABLE type, so their columns must
					// match the table returned by CommonSQL.GetParamsTable.
					SQLCommand.Parameters.Add("@SUPPLYTYPES", SqlDbType.Structured);
					SQLCommand.Parameters["@SUPPLYTYPES"].TypeName = "ONEX.PARAMSTABLE";
					SQLCommand.Parameters["@SUPPLYTYPES"].Value = SupplyTypes;
					SQLCommand.Parameters.Add("@TAXABLE", SqlDbType.Structured);
					SQLCommand.Parameters["@TAXABLE"].TypeName = "ONEX.PARAMSTABLE";
					SQLCommand.Parameters["@TAXABLE"].Value = Taxable;
					SQLCommand.Parameters.Add("@NID", SqlDbType.Int);
					SQLCommand.Parameters["@NID"].Direction = ParameterDirection.Output;
					SQLCommand.ExecuteNonQuery();
					// The output ID is read only for a new record. An edit keeps its existing ID.
					if (Params.ID == 0)
					{
						Params.ID = (int)SQLCommand.Parameters["@NID"].Value;
					}
					Params.Done = true;
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
				finally
				{
					ConnectionString.CloseConnection(Connection);
				}
				// On success the window closes. After any failure it stays open with focus back on
				// the name so the user can correct the input.
				if (Params.Done)
				{
					this.Close();
				}
				else
				{
					TaxType.Focus();
				}
			}
		}
	}
}
