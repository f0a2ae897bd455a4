/*
 * Lets the user manage the print forms of a chosen document. A grid over ONEX.PRINTFORM lists the
 * forms, filtered by the selected document and by the Text/Graphical choice. Buttons create or
 * delete forms through stored procedures, or open a form in the matching designer window. On load
 * the help text, the grid columns and the filter are set up in that order, so SetFilter runs only
 * after StartGrid has given the grid its columns and browse source. The Started flag keeps the
 * selection and type handlers from rebuilding the filter before loading has finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Printing
{		
	public partial class DocumentDesigner : System.Windows.Window
	{
		/// <summary>
		/// Set true at the end of Window_Loaded; until then Document_Changed and Type_Checked
		/// ignore events raised while the window initialises.
		/// </summary>
		public bool Started;

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				SetHelp();
				StartGrid();
				SetFilter();
			}
			catch (Exception ex)
			{
				// Invalidate is paired with the IsValid checks that guard New_Click, Delete_Click
				// and Open_Designer.
				this.Invalidate();
				ExceptionMessage.ShowError(ex, Title);
			}
			// Set even when setup threw, so later selection or type changes still call SetFilter.
			Started = true;
			PushFocus();
		}

		public DocumentDesigner()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		public void SetHelp()
		{
			// Built as a chain of AddText runs; the button names use the highlight brush and the
			// rest uses the label brush.
			HelpText.AddText("Select a Document from the list on the left." +
				" Select the type (Text/Graphical) you want. Click on ", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11, "Arial")
					.AddText("New", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11, "Arial")
						.AddText(" to add a Print Form of the selected type." +
							" Click on ", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11, "Arial")
							.AddText("Open in Designer", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11, "Arial")
								.AddText(" to open the selected Print Form in its designer.", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11, "Arial");
		}

		public void StartGrid()
		{
			DGridColumn Col;

			// NAME is the only visible column and the sort column.
			Col = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.String,
				Header = "Name",
				Footer = "",
				FieldName = "NAME",
				IsSortColumn = true,
				Width = 300
			};
			PrintFormGrid.Columns.Add(Col);



			// Hidden, but Open_Designer reads it to choose between the text and graphical
			// designers.
			Col = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.String,
				Header = "Type",
				Footer = "",
				FieldName = "TYPE",
				Hidden = true
			};
			PrintFormGrid.Columns.Add(Col);


			// Hidden primary key; Delete_Click and Open_Designer cast its value to int, and
			// New_Click passes the new ID as a string to RepositionNew.
			Col = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "ID",
				Footer = "",
				FieldName = "ID",
				IsPrimaryKey = true,
				Hidden = true,
				HorizontalContentAlignment = HorizontalAlignment.Center
			};
			PrintFormGrid.Columns.Add(Col);

			// The browse source is assigned after all columns are added and before Start.
			PrintFormGrid.BrowseData = new SQLBrowse(PrintFormGrid, ConnectionString.Database, "ONEX.PRINTFORM");
			PrintFormGrid.Start();
		}

		private Document GetCurrentDocument()
		{
			// Returns null when no document is selected, which is why the change handlers test it
			// before filtering.
			return (Document)DocumentList.SelectedItem;
		}

		public void SetFilter()
		{
			// Example: document ID 7 with Graphical checked gives "REPORT = 'D' AND DOCUMENT = 7
			// AND TYPE = 'G'"; unchecked or null selects 'T'. With no document selected the ID
			// access throws, which during load lands in Window_Loaded's catch.
			string Filter = "REPORT = 'D' AND DOCUMENT = " + GetCurrentDocument().ID.ToString() + " AND TYPE = '" + (Graphical.IsChecked == true ? "G" : "T") + "'" ;
			PrintFormGrid.AddWhere("DC", Filter);
			PrintFormGrid.Reset();

			PushFocus();
		}

		private void Document_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(Started && GetCurrentDocument() != null)
			{
				SetFilter();
			}
		}

		private void Type_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if(Started && GetCurrentDocument() != null)
			{
				SetFilter();
			}
		}

		private void PushFocus()
		{
			PrintFormGrid.Focus();
		}

		private void New_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Creates a form named with the current tick count, with report 'D', the current
			// document and the current type, then moves the grid to it.
			if (this.IsValid())
			{
				int ID = 0;
				bool Valid = false;

				SqlConnection Connection = null;

				try
				{
					// Example: a tick count of 123456 gives "Document Print Form - 123456".
					string Name = "Document Print Form - " + Environment.TickCount.ToString();

					Connection = ConnectionString.GetConnection();
					SqlCommand Command = new SqlCommand("EXEC ONEX.NEWPRINTFORM @OPERATOR, @SESSION, @NAME, @REPORT, @DOCUMENT, @TYPE, @NID OUTPUT; ", Connection);
					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@NAME", Name);
					Command.Parameters.AddWithValue("@REPORT", "D");
					Command.Parameters.AddWithValue("@DOCUMENT", GetCurrentDocument().ID);
					Command.Parameters.AddWithValue("@TYPE", Graphical.IsChecked == true ? "G" : "T");
					// The new form's ID comes back in this output parameter and is read after
					// ExecuteNonQuery.
					Command.Parameters.Add("@NID", SqlDbType.Int);
					Command.Parameters["@NID"].Direction = ParameterDirection.Output;
					Command.ExecuteNonQuery();
					ID = (int)Command.Parameters["@NID"].Value;
					// Valid is set only after the ID was read, so the grid repositions only when
					// the whole call succeeded.
					Valid = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}
				finally
				{
					// Runs even when GetConnection threw and Connection is still null.
					ConnectionString.CloseConnection(Connection);
				}
				if (Valid == true)
				{
					PrintFormGrid.RepositionNew(ID.ToString());
				}
			}
			PushFocus();
		}

		private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Deletion needs a valid window, a current row with both ID and NAME present, and a
			// Yes answer to the confirmation.
			if (this.IsValid())
			{
				if (PrintFormGrid.HasRows())
				{
					FieldValue ID = PrintFormGrid.GetCurrentFieldValue("ID");
					FieldValue Name = PrintFormGrid.GetCurrentFieldValue("NAME");
					if (ID.Present == true && Name.Present == true)
					{
						if (AlertBox.MessageBoxEx((string)Name.Value + "\nDelete this Print Form ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							// Stays NoError unless the catch replaces it with ShowError's result,
							// and only NoError lets the grid drop the row.
							ErrorReturnResult ErrorNumber = ErrorReturnResult.NoError;

							int PrintFormID = (int)ID.Value;
							SqlConnection Connection = null;

							try
							{
								Connection = ConnectionString.GetConnection();
								SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEPRINTFORM @OPERATOR, @SESSION, @ID; ", Connection);
								Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
								Command.Parameters.AddWithValue("@SESSION", Settings.Session);
								Command.Parameters.AddWithValue("@ID", PrintFormID);
								Command.ExecuteNonQuery();
							}
							catch (Exception ex)
							{
								ErrorNumber = ExceptionMessage.ShowError(ex, "Delete Print Form");
							}
							finally
							{
								ConnectionString.CloseConnection(Connection);
							}
							if (ErrorNumber == ErrorReturnResult.NoError)
							{
								PrintFormGrid.RepositionDelete();
							}
						}
					}
				}
			}
			PushFocus();
		}

		private void Open_Designer(object sender, System.Windows.RoutedEventArgs e)
		{
			// TYPE "T" opens the text designer and any other value opens the graphical one. Both
			// are modal, get the document print fields, and the grid is refreshed after the dialog
			// closes.
			if (this.IsValid())
			{
				if (PrintFormGrid.HasRows())
				{
					FieldValue ID = PrintFormGrid.GetCurrentFieldValue("ID");
					FieldValue Name = PrintFormGrid.GetCurrentFieldValue("NAME");
					FieldValue Type = PrintFormGrid.GetCurrentFieldValue("TYPE");
					if (ID.Present == true && Name.Present == true && Type.Present == true)
					{
						IOParams Params = new IOParams
						{
							ID = (int)ID.Value,
							Name = (string)Name.Value,
							Type = (string)Type.Value
						};
						if (Params.Type == "T")
						{
							Designers.TextDocument Window = new Designers.TextDocument
							{
								PrintFields = PrintDataSet.DocumentData.Fields,
								Params = Params,
								Owner = this
							};
							Window.ShowDialog();
							PrintFormGrid.RepositionRefresh();
						}
						else
						{
							Designers.GraphicalDocument Window = new Designers.GraphicalDocument
							{
								PrintFields = PrintDataSet.DocumentData.Fields,
								Params = Params,
								Owner = this
							};
							Window.ShowDialog();
							PrintFormGrid.RepositionRefresh();
						}
					}
				}
			}
			PushFocus();
		}

		private void Copy_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Opens the copy settings dialog modally with this window as owner.
			InvoiceCopy Window = new InvoiceCopy
			{
				Owner = this
			};
			Window.ShowDialog();
			PushFocus();
		}

		private void Desc_Settings(object sender, RoutedEventArgs e)
		{
            try
            {
                // Only administrators get the settings window; other users see an "Access Denied"
                // message.
                if (Settings.Global.IsAdministrator)
                {
                    Documents.MDSettings Window = new Documents.MDSettings
                    {
                        Owner = this
                    };
                    Window.ShowDialog();
                }
                else
                {
                    MessageBox.Show("Access Denied !", "Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

        }
	}
}
