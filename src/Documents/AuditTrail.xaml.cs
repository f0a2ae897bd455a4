/*
 * Lists audit entries for a document from the DataTable T, showing who created and edited each
 * entry, when, and on which machine. T and Caption must be set before the window loads. The Loaded
 * handler shows the caption and builds the grid, and reports any error in a message titled with
 * the window title. View_Document opens the selected row's document through DocumentView, as
 * regular when its STATUS is "Y" and as deleted otherwise, then returns focus to the grid.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Documents
{
	public partial class AuditTrail : Window
	{
		/// <summary>
		/// Besides the displayed columns, each row must carry int ID and DOCUMENT values and a
		/// string STATUS, which View_Document reads.
		/// </summary>
		public DataTable T;
		public string Caption = "";

		public AuditTrail()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				DCaption.Text = Caption;
				StartGrid();
			} catch (Exception x)
			{
				ExceptionMessage.ShowError(x, Title);
			}
		}
		#region "Components"
		public void PushFocus()
		{
			AuditGrid.Focus();
		}
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		public void StartGrid()
		{
			DGridColumn D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.DateTime;
			D.Header = "Date";
			D.Footer = "";
			D.FieldName = "DATE";
			D.FormatString = Settings.Global.DateFormatString;
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Number";
			D.Footer = "";
			D.FieldName = "NUMBER";
			AuditGrid.Columns.Add(D);

			// STATUS is drawn as a check box that is ticked only for the exact value "Y".
			D = new DGridColumn(DGridColumnType.CheckBox, AuditGrid);
			D.Header = "C";
			D.ToolTip = "Current Document";
			D.Footer = "";
			D.FieldName = "STATUS";
			D.GetBool = new DGridGetBool((string Value) => Value == "Y");
			D.HorizontalContentAlignment = HorizontalAlignment.Center;
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Particulars";
			D.Footer = "";
			D.FieldName = "PARTY";
			D.FillGrid = true;
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.Decimal;
			D.Header = "Amount";
			D.Footer = "";
			D.FieldName = "AMOUNT";
			D.FormatString = Settings.Global.NumberFormat;
			D.HorizontalContentAlignment = HorizontalAlignment.Right;
			AuditGrid.Columns.Add(D);

			// Creation details come from CUSERNAME, TIMESTAMP and CMACHINE; edit details come from
			// DUSERNAME, DELDATE and DMACHINE.
			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Created by";
			D.Footer = "";
			D.FieldName = "CUSERNAME";
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.DateTime;
			D.Header = "Created on";
			D.Footer = "";
			D.FieldName = "TIMESTAMP";
			D.FormatString = Settings.Global.DateTimeFormatString;
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Machine";
			D.Footer = "";
			D.FieldName = "CMACHINE";
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Edited by";
			D.Footer = "";
			D.FieldName = "DUSERNAME";
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.DateTime;
			D.Header = "Edited on";
			D.Footer = "";
			D.FieldName = "DELDATE";
			D.FormatString = Settings.Global.DateTimeFormatString;
			AuditGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AuditGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Machine";
			D.Footer = "";
			D.FieldName = "DMACHINE";
			AuditGrid.Columns.Add(D);

			AuditGrid.BrowseData = new BrowseTable(AuditGrid, T);
			AuditGrid.Start();
		}
		#region "View"
		private void View_Document(object sender, RoutedEventArgs e)
		{
			// With no rows nothing opens, but focus still returns to the grid.
			if (AuditGrid.HasRows())
			{
				try
				{
					// A missing column or a DBNull value makes these casts throw, and the
					// exception is shown in the catch below instead of propagating.
					DataRow D = AuditGrid.GetCurrentDataRow();
					int ID = (int)D["ID"];
					int Doc = (int)D["DOCUMENT"];
					string Status = (string)D["STATUS"];
					// Rows with an ID or DOCUMENT of zero or less are skipped without a message.
					if (ID > 0 && Doc > 0)
					{
						// For example, a row with ID 12, DOCUMENT 3 and STATUS "N" passes the
						// document found for 3, DocumentClass.Deleted and ID 12, with this window
						// as the last object argument.
						DocumentView.ViewDocument(Document.GetDocument(Doc), Status == "Y" ? DocumentClass.Regular : DocumentClass.Deleted, ID, this, true);
					}
				} catch (Exception x)
				{
					ExceptionMessage.ShowError(x, Title);
				}
			}
			PushFocus();
		}
		#endregion
		#endregion
	}
}
