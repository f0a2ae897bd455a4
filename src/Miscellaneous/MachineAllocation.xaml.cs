/*
 * Shows one production order's details and its machines, and lets the user view and change the
 * selected machine's time slots for one day. Window_Loaded creates the Machines, Usage and
 * Schedule collections, builds both grids over them, then starts ReadDataAsync. ReadDataAsync
 * fills the caption, the date range, the approved and ended flags and the machine list.
 * GetScheduling then reloads the day's slots, the allocated minutes and the full schedule for
 * whichever machine is current. Date arrows, a change of machine row, Add and Delete all end in
 * ReadScheduling, and the InProcess flag lets only one load run at a time.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Miscellaneous
{
	/// <summary>
	/// Interaction logic for MachineAllocation.xaml
	/// </summary>
	public partial class MachineAllocation : Window
	{
		/// <summary>
		/// The grid's current row, replaced in GridAfterPaint. Its Id is compared there to detect a
		/// change of machine, and GetScheduling and Add_Click act only while it is positive.
		/// </summary>
		private Machine Machine;
		/// <summary>
		/// Lower and upper bounds for the date arrows. EndDate is the ENDED date, or the global
		/// end-all date while the order is open.
		/// </summary>
		private DateTime StartDate;
		private DateTime EndDate;
		/// <summary>
		/// Id of the production order. The caller must set it before the window loads, because
		/// every query in ReadDataAsync and GetScheduling is built from it.
		/// </summary>
		public int Production;
		/// <summary>
		/// Together with a successful load, these two flags decide whether the Add and Delete panel
		/// is enabled.
		/// </summary>
		private bool IsApproved;
		private bool IsEnded;
		/// <summary>
		/// Shared with the machine grid's BrowseList, so GetScheduling can set Allocated on these
		/// objects in place and then refresh the grid.
		/// </summary>
		private List<object> Machines;
		/// <summary>
		/// Slots of the current machine on the selected day; this list backs MDSHGrid.
		/// </summary>
		private List<object> Usage;
		/// <summary>
		/// Bound to SchList. The first item is always a header row of column titles.
		/// </summary>
		private ObservableCollection<MachineUse> Schedule;
		/// <summary>
		/// Holds 0 when idle and 1 while GetScheduling is loading; it is set and cleared with
		/// Interlocked.
		/// </summary>
		private int InProcess;
		private bool Started;

		public MachineAllocation()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		#region Window Methods

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The collections must exist before StartUseGrid and StartMachineGrid hand them to
				// the grids.
				Machines = new List<object>();
				Usage = new List<object>();
				Schedule = new ObservableCollection<MachineUse>();

				Machine = new Machine();
				SchList.ItemsSource = Schedule;

				StartUseGrid();
				StartMachineGrid();
			}
			catch (Exception E)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(E, Title);
			}
			// This call sits after the try block, so the load starts even if the grid setup threw.
			// The task is discarded, and ReadDataAsync reports its own errors.
			_ = ReadDataAsync();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void PushFocus()
		{
			MPSHGrid.Focus();
		}

		/// <summary>
		/// Disables the whole window and shows the spinner and message until StopWait reverses each
		/// step.
		/// </summary>
		private void StartWait()
		{
			IsEnabled = false;
			Wait.Visibility = Visibility.Visible;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
		}

		private void StopWait()
		{
			IsEnabled = true;
			Wait.StopWait();
			Wait.Visibility = Visibility.Collapsed;
			Message.Visibility = Visibility.Collapsed;
		}

		private void Prev_Date(object sender, MouseButtonEventArgs e)
		{
			// Steps back one day only while the date is after StartDate. For example, with
			// StartDate on the 10th and the date on the 11th, the date moves to the 10th and
			// further clicks do nothing.
			if (Date.Date.Value.GetJustDate() > StartDate)
			{
				Date.Date = Date.Date.Value.AddDays(-1);
				ReadScheduling();
			}
		}

		private void Next_Date(object sender, MouseButtonEventArgs e)
		{
			// Steps forward one day only while the date is before EndDate.
			if (Date.Date.Value.GetJustDate() < EndDate)
			{
				Date.Date = Date.Date.Value.AddDays(1);
				ReadScheduling();
			}
		}

		private void ReadScheduling()
		{
			WeekDay.Text = Date.Date.Value.DayOfWeek.ToString();
			// The task is discarded, so callers return at once; GetScheduling shows its own
			// errors.
			_ = GetScheduling();
		}

		public void StartMachineGrid()
		{
			// Each FieldName binds the column to the Machine property of the same name: Name,
			// Minutes, Duration and Allocated.
			DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, MPSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "Activity",
				Footer = "",
				FieldName = "Name",
				FillGrid = true
			};
			MPSHGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, MPSHGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "Required",
				ToolTip = "In Minutes",
				FieldName = "Minutes",
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			MPSHGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, MPSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "Duration",
				FieldName = "Duration",
			};
			MPSHGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, MPSHGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "Allocated",
				ToolTip = "In Minutes",
				FieldName = "Allocated",
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			MPSHGrid.Columns.Add(Col);

			MPSHGrid.BrowseData = new BrowseList(MPSHGrid, Machines);
			MPSHGrid.AfterPaintAction = GridAfterPaint;
			MPSHGrid.Start();
		}

		/// <summary>
		/// Runs after each paint of the machine grid. It copies the current row into Machine and
		/// reloads scheduling only when the Id differs, so repainting the same row, as after
		/// RefreshGrid, does not start another load.
		/// </summary>
		public void GridAfterPaint(DGrid Grid)
		{
			MCaption.Text = "(None)";
			MachineSchedule.Header = "(None)";

			if (this.IsValid() && MPSHGrid.HasRows())
			{
				try
				{
					int MachineId = Machine.Id;
					Machine = (Machine)MPSHGrid.GetCurrentDataObject();
					MCaption.Text = Machine.Name;
					MachineSchedule.Header = " Scheduling : " + Machine.Name;

					if (MachineId != Machine.Id)
						ReadScheduling();
				}
				catch (Exception E)
				{ ExceptionMessage.ShowError(E, Title); }
			}
		}

		public void StartUseGrid()
		{
			DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, MDSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "Production Order",
				Footer = "",
				FieldName = "ProductionOrder",
				FillGrid = true,
			};
			MDSHGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, MDSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "Start",
				ToolTip = "",
				Footer = "",
				FieldName = "Start",
			};
			MDSHGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, MDSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "Stop",
				ToolTip = "",
				Footer = "",
				FieldName = "Stop",
			};
			MDSHGrid.Columns.Add(Col);

			// Draws each slot's Color string as an ellipse, the same colour used for that slot's
			// brush on UseLine.
			Col = new DGridColumn(DGridColumnType.PathBox, MDSHGrid)
			{
				DataType = DGridDataType.String,
				Header = "L",
				ToolTip = "Legend",
				Footer = "",
				FieldName = "Color",
				GeometryName = Geometries.Ellipse,
				BrushType = DGridBrushType.Solid
			};
			MDSHGrid.Columns.Add(Col);

			MDSHGrid.BrowseData = new BrowseList(MDSHGrid, Usage);
			MDSHGrid.Start();
		}

		public async Task<bool> ReadDataAsync()
		{
			bool Done = false;
			StartWait();
			SqlConnection Connection = null;

			try
			{
				Connection = await ConnectionString.GetConnectionAsync();

				// Reads the order row together with the goods, batch and unit names that the
				// caption needs.
				string SQLString = "SELECT *, PELRINEX.GETGOODSNAME(GOODS) AS GNAME, PELRINEX.GETBATCHNAME(BATCH) AS BNAME, PELRINEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME " +
					"FROM PELRINEX.PRODUCTION WHERE ID = " + Production.ToString();
				SqlCommand Command = new SqlCommand(SQLString, Connection);
				// A CommandTimeout of 0 lets the query run without a time limit.
				Command.CommandTimeout = 0;

				DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				// Exactly one row is required; zero rows raise the "Could not find" error, which
				// the catch reports and which marks the window invalid.
				if (Table.Rows.Count == 1)
				{
					DataRow Row = Table.Rows[0];

					Caption.Text = "Production Order : " + (string )Row["NAME"];
					Caption.Text += "\nItem : " + (string)Row["GNAME"];
					// The batch name is added in parentheses only when it is not empty.
					if (!string.IsNullOrEmpty((string)Row["BNAME"]))
						Caption.Text += " ( " + (string)Row["BNAME"] + " )";

					decimal QTY = (decimal)Row["QUANTITY"];
					Caption.Text += "\nQuantity : " + QTY.ToString(Settings.Global.NumberFormat) + " " + (string)Row["UNAME"];
					StartDate = (DateTime)Row["STARTED"];
					Caption.Text += "\nStart Date : " + StartDate.ToString(Settings.Global.DateFormatString);
					// Sets the date box's initial value and its lower bound to the order's start
					// date.
					Date.OriginalDate = StartDate;
					Date.StartDate = StartDate;

					if (Row["PROJECTED"] != DBNull.Value)
						Caption.Text += "\nDate Expected to Complete : " + ((DateTime)Row["PROJECTED"]).ToString(Settings.Global.DateFormatString);

					if (Row["ENDED"] != DBNull.Value)
					{
						EndDate = (DateTime)Row["ENDED"];
						Date.EndDate = EndDate;
						Caption.Text += "\nDate Completed : " + EndDate.ToString(Settings.Global.DateFormatString);
						IsEnded = true;
					}
					else
					{
						// When the order is still open, the global end-all date is used so that
						// Next_Date can keep moving forward.
						EndDate = Settings.Global.EndAllDate.Value;
						Date.EndDate = EndDate;
						Caption.Text += "\nDate Completed : ( Not Completed )";
						IsEnded = false;
					}

					// The order counts as approved only when APPROVED holds exactly "Y".
					IsApproved = (string)Row["APPROVED"] == "Y" ? true : false;
					Caption.Text += "\nApproved : " + (IsApproved ? "Yes" : "No");

					// Reuses the same command and connection to list the order's machines with
					// their required minutes; Allocated is filled in later by GetScheduling.
					Command.CommandText = "SELECT *, PELRINEX.GETMACHINENAME(MACHINE) AS MNAME FROM PELRINEX.PRODUCTIONMACHINE WHERE PRODUCTION = " + Production.ToString();
					Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

					foreach (DataRow M in Table.Rows)
					{
						Machines.Add(new Machine() { Id = (int)M["MACHINE"], Name = (string)M["MNAME"], Minutes = (int)M["MINUTES"] });
					}
				}
				else
					throw new DorlenoException("Could not find the Production Order !");

				Done = true;
			}
			catch (Exception E)
			{
				Done = false;
				this.Invalidate();
				ExceptionMessage.ShowError(E, Title);
			}
			finally
			{
				// This block runs after both success and failure. Add and Delete are enabled only
				// when the load succeeded and the order is approved and not ended.
				ConnectionString.CloseConnection(Connection);
				StopWait();

				if (Done && !IsEnded && IsApproved)
					ButtonPanel.IsEnabled = true;
				else
					ButtonPanel.IsEnabled = false;

				MPSHGrid.Reset();
				// Loads slots for the current machine. If a load started by GridAfterPaint is
				// already running, the InProcess guard turns this call into a no-op.
				ReadScheduling();
			}
			return Done;
		}

		private async Task<bool> GetScheduling()
		{
			bool Done = false;

			// Returns false at once when no machine is selected. Exchange stores 1 and returns the
			// old value, so only a caller that sees 0 proceeds; the finally block puts 0 back.
			if (Machine.Id > 0 && Interlocked.Exchange(ref InProcess, 1) == 0)
			{
				// The three views are emptied before loading, so if the load fails they stay empty
				// rather than stale.
				Usage.Clear();
				Schedule.Clear();
				UseLine.Slots.Clear();
				StartWait();
				SqlConnection Connection = null;
				string SQLString;

				try
				{
					Connection = await ConnectionString.GetConnectionAsync();
					SQLString = "SELECT *, PELRINEX.GETPRODUCTIONNAME(PRODUCTION) AS PONAME, PELRINEX.GETMACHINENAME(MACHINE) AS MNAME " +
							"FROM PELRINEX.MACHINEALLOCATION WHERE MACHINE = @MACHINE AND DATE = @DATE ORDER BY START;";

					SqlCommand Command = new SqlCommand(SQLString, Connection);
					Command.Parameters.AddWithValue("@MACHINE", Machine.Id.ToString());
					Command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
					Command.CommandTimeout = 0;

					DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
					foreach (DataRow Row in Table.Rows)
					{
						Usage.Add(new MachineUse()
						{
							Id = (int)Row["ID"],
							ProductionOrder = (string)Row["PONAME"],
							Start = ((int)Row["START"]).GetTime(),
							Stop = ((int)Row["STOP"]).GetTime(),
							StartMinute = (int)Row["START"],
							StopMinute = (int)Row["STOP"],
							Color = AllColors.GetRandomColorString()
						});
					}

					foreach (MachineUse Use in Usage)
					{
						UseLine.Slots.Add(
							new DayLineItem()
							{
								Start = Use.StartMinute,
								Stop = Use.StopMinute,
								Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Use.Color))
							});
					}

					// Totals each machine's minutes across all dates of this order. For example,
					// slots of 480–570 and 600–660 give 90 + 60 = 150 Allocated.
					SQLString = "SELECT MACHINE, SUM(STOP - START) AS ALLOCATED FROM PELRINEX.MACHINEALLOCATION WHERE PRODUCTION = " + Production.ToString() + " GROUP BY MACHINE;";
					// The new text has no parameters, so the earlier @MACHINE and @DATE are
					// removed.
					Command.Parameters.Clear();
					Command.CommandText = SQLString;

					Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
					foreach (Machine M in Machines)
						M.Allocated = 0;
					foreach (DataRow Row in Table.Rows)
					{
						foreach (Machine M in Machines)
						{
							if (M.Id == (int)Row["MACHINE"])
								M.Allocated = (int)Row["ALLOCATED"];
						}
					}

					SQLString = "SELECT * FROM PELRINEX.MACHINEALLOCATION WHERE PRODUCTION = " + Production.ToString() + " AND MACHINE = " + Machine.Id.ToString() + " ORDER BY DATE, START;";
					Command.Parameters.Clear();
					Command.CommandText = SQLString;

					Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
					Schedule.Add(new MachineUse() { Date = "Date", Start = "Start", Stop = "Stop", Minutes = "Minutes" });
					foreach (DataRow Row in Table.Rows)
					{
						Schedule.Add(new MachineUse() {
							Date = ((DateTime)Row["DATE"]).ToString(Settings.Global.DateFormatString),
							Start = ((int)Row["START"]).GetTime(),
							Stop = ((int)Row["STOP"]).GetTime(),
							Minutes = ((int)Row["STOP"] - (int)Row["START"]).ToString() });
					}

					Done = true;
				}
				catch (Exception E)
				{
					Done = false;
					ExceptionMessage.ShowError(E, Title);
				}
				finally
				{
					// Runs after both success and failure: it closes the connection, re-enables
					// the window, redraws both views for the loaded date, clears InProcess, and
					// refreshes the machine grid so the new Allocated values appear.
					ConnectionString.CloseConnection(Connection);
					StopWait();
					MDSHGrid.Reset();
					UseLine.Date = Date.Date.Value.GetJustDate();
					UseLine.Counter++;
					Interlocked.Exchange(ref InProcess, 0);
					MPSHGrid.RefreshGrid();
				}
			}
			return Done;
		}

		private void Add_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing until a machine is selected. The AddSchedule dialog receives the order,
			// machine and current date through IOParams.
			if (Machine.Id > 0)
			{
				IOParams Params = new IOParams()
				{
					Production = Production,
					Machine = Machine.Id,
					Date = Date.Date.Value
				};

				try
				{
					AddSchedule AddWindow = new AddSchedule() { Params = Params, Owner = this };
					AddWindow.ShowDialog();
				}
				catch (Exception E)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(E, Title);
				}
				finally
				{
					// Reloads only when the dialog set Done, so a cancelled dialog leaves the
					// views unchanged.
					if (Params.Done)
						ReadScheduling();
				}
			}
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{           
			// Acts only on a slot with a positive Id and after the user confirms. The stored
			// procedure receives the operator and session along with the slot Id.
			if (this.IsValid() && MDSHGrid.HasRows())
			{
				MachineUse Use = (MachineUse)MDSHGrid.GetCurrentDataObject();

				if (Use.Id > 0)
				{
					if (AlertBox.MessageBoxEx("Delete" + "\n" + "Production Order : " + Use.ProductionOrder + "\n" + Use.Start + " - " + Use.Stop +
						"\n" + "Activity Scheduling ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
					{
						SqlConnection Connection = null;
						try
						{
							Connection = ConnectionString.GetConnection();

							SqlCommand Command = new SqlCommand("EXEC PELRINEX.DELETEMACHINEALLOCATION @OPERATOR, @SESSION, @ID; ", Connection);
							Command.CommandTimeout = 0;
							Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
							Command.Parameters.AddWithValue("@SESSION", Settings.Session);
							Command.Parameters.AddWithValue("@ID", Use.Id);
							Command.ExecuteNonQuery();
						}
						catch (Exception E)
						{
							ExceptionMessage.ShowError(E, "Delete Activity Scheduling");
						}
						finally
						{
							ConnectionString.CloseConnection(Connection);
						}
					}
				}
			}
			// Runs on every click, including when nothing was deleted or the user answered No.
			ReadScheduling();
		}
		#endregion
	}
}
