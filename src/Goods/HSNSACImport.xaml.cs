/*
 * Parses a CSV file into an in-memory table of serial number, code and description, then sends the
 * whole table to ONEX.IMPORTHSNSAC as a table-valued parameter. File_Click enables Import only
 * after at least one valid row is read. ImportAsync disables the window and shows a wait indicator
 * while it runs, then restores the controls whatever the outcome. The SAC option sends the rows as
 * services ("S"), otherwise as goods ("G").
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Goods
{
	public partial class HSNSACImport : Window
	{
		public HSNSACImport()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// Columns are built once on load, and each file choice refills the rows.
		/// </summary>
		DataTable T;

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			BuildTable();
		}

		private void BuildTable()
		{
			T = new DataTable();
			DataColumn c;

			c = new DataColumn("SNO", typeof(int));
			T.Columns.Add(c);

			c = new DataColumn("CODE", typeof(string));
			T.Columns.Add(c);

			c = new DataColumn("DESCRIPTION", typeof(string));
			T.Columns.Add(c);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		void WriteMessage(string msg)
		{
			Message.Text = msg;
		}

		private void File_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string file = Utility.FileExplorer(this, true, "CSV");

				if (!string.IsNullOrEmpty(file))
				{
					WriteMessage("");
					T.Rows.Clear();
					Import.IsEnabled = false;
					FileName.Text = file;

					string[] lines = System.IO.File.ReadAllLines(file);
					int sno = 0;
					// Starts at 1 to skip the header. Each line is split at its first comma only,
					// so "12,Cats, dogs" gives code "12" and description "Cats, dogs". Lines with
					// no comma, a leading comma, or an empty code or description are dropped. SNO
					// counts only accepted rows.
					for (int i = 1; i < lines.Length; i++)
					{
						string line = lines[i];
						int pos = line.IndexOf(',');
						if (pos > 0)
						{
							string code = line.Substring(0, pos).Replace('"', ' ').Trim();
							// Double quotes, semicolons and single quotes become spaces before
							// trimming.
							string desc = line.Substring(pos + 1).Replace('"', ' '). Replace(';', ' ').Replace("'", " ").Trim();
							if ((code.Length > 0) && (desc.Length > 0))
							{
								DataRow row = T.NewRow();
								row["SNO"] = ++sno;
								row["CODE"] = code;
								row["DESCRIPTION"] = desc;
								T.Rows.Add(row);
							}
						}
					}

					if (T.Rows.Count == 0)
					{
						WriteMessage("No valid data in the file !");
						// Import stays disabled, and the message stays on screen as well as in the
						// error dialog.
						throw new DorlenoException(Message.Text);
					}

					Message.Text = T.Rows.Count.ToString() + " rows available. Click on Import to save.";
					Import.IsEnabled = true;
				}
			}
			catch(Exception Exc)
			{
				ExceptionMessage.ShowError(Exc, "Error");
			}
		}

		private void Import_Click(object sender, RoutedEventArgs e)
		{
			// The task is not awaited, because ImportAsync handles its own errors and UI state.
			ImportAsync();
		}

		public async Task<bool> ImportAsync()
		{
			bool Done = false;

			Container_Grid.IsEnabled = false;
			Wait.Visibility = Visibility.Visible;
			WriteMessage("Importing HSN/SAC.  Please wait . . .");
			Wait.StartWait();

			SqlConnection Connection = null;

			try
			{
				Connection = await ConnectionString.GetConnectionAsync();

				SqlCommand cmd = new SqlCommand("EXEC ONEX.IMPORTHSNSAC @OPERATOR, @SESSION, @TYPE, @HSNSAC;", Connection);
				cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
				cmd.Parameters.AddWithValue("@TYPE", SAC.IsChecked == true ? "S" : "G");
				cmd.Parameters.Add("@HSNSAC", SqlDbType.Structured);
				cmd.Parameters["@HSNSAC"].TypeName = "ONEX.HSNSACTYPE";
				cmd.Parameters["@HSNSAC"].Value = T;
				// Zero removes the command timeout, so a large import is not cut off.
				cmd.CommandTimeout = 0;

				await cmd.ExecuteNonQueryAsync();

				Done = true;
			}
			catch (Exception Exc)
			{
				Done = false;
				ExceptionMessage.ShowError(Exc, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				Wait.Visibility = Visibility.Collapsed;
				WriteMessage("Import " + (Done ? "succeeded !" : "failed !"));
				Container_Grid.IsEnabled = true;
			}
			return Done;
		}
	}
}
