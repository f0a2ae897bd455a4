/*
 * Shows the accounting rows of one document. On load it writes a header from Params into the Info
 * text block, sets up the grid's columns and data source, starts the grid and gives it focus.
 * Params must be assigned before the window loads, because both the header and the grid filter
 * read it without a null check. Errors raised while setting up the grid are caught: the window is
 * invalidated and the error is shown under its title. Escape in the grid or the OK button closes
 * the window.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
namespace Dorleno.Documents
{
	public partial class FinancialData : Window
	{
		/// <summary>
		/// Must be set by the caller before the window is shown, since Window_Loaded reads
		/// DocumentName, Date, Number and ID from it.
		/// </summary>
		public ReportParams Params;
		public FinancialData()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SolidColorBrush Brush = AllColors.LabelBrush;
			// The innermost call runs first and each outer call receives its result. This builds a
			// 16-point title, two line breaks, then the document, date and number lines, each
			// separated by one break.
			InlinesBuilder.AddText
			(
				InlinesBuilder.AddLineBreak
				(
					InlinesBuilder.AddText
					(
						InlinesBuilder.AddLineBreak
						(
							InlinesBuilder.AddText
							(
								InlinesBuilder.AddLineBreak
								(
									InlinesBuilder.AddLineBreak
									(
										InlinesBuilder.AddText
										(
											Info, "Financial Data",
											FontStyles.Normal, FontWeights.ExtraLight, Brush, 16, "Arial"
										)
									)
								),
								"Document : " + Params.DocumentName,
								FontStyles.Normal, FontWeights.Normal, Brush, 11, "Arial"
							)
						),
						"Date : " + Params.Date.ToString (Settings.Global.DateFormatString),
						FontStyles.Normal, FontWeights.Normal, Brush, 11, "Arial"
					)
				),
				"Number : " + Params.Number,
				FontStyles.Normal, FontWeights.Normal, Brush, 11, "Arial"
			);
			// The header is written before this guard, so only grid setup errors are caught and
			// reported here.
			try
			{
				StartGrid();
			}
			catch (System.Exception ex)
			{
				WinExtension.Invalidate (this);
				ExceptionMessage.ShowError (ex, this.Title);
			}
			// Runs whether or not grid setup failed.
			PushFocus();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public void PushFocus()
		{
			FinDataGrid.Focus();
		}

		public void StartGrid()
		{
			DGridColumn Col = new (DGridColumnType.TextBox, FinDataGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Particulars";
			Col.Footer = "";
			Col.FieldName = "PART";
			// Particulars text comes from this database function applied to each row's ACCOUNT.
			Col.Function = "ONEX.GETACCOUNT (ACCOUNT)";
			Col.FillGrid = true;
            FinDataGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, FinDataGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = "Debit";
			Col.Footer = "";
			Col.FieldName = "DEBIT";
			Col.FormatString = Settings.Global.NumberFormat;
			Col.CoerceDecimal = Utility.CoerceDecimal;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			FinDataGrid.Columns.Add(Col);

			Col = new (DGridColumnType.TextBox, FinDataGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = "Credit";
			Col.Footer = "";
			Col.FieldName = "CREDIT";
			Col.FormatString = Settings.Global.NumberFormat;
			Col.CoerceDecimal = Utility.CoerceDecimal;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			FinDataGrid.Columns.Add(Col);

			// The hidden TRANSORT column sets the row order, and the hidden ID column is the
			// primary key.
			Col = new (DGridColumnType.TextBox, FinDataGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "SORT";
			Col.Footer = "";
			Col.FieldName = "TRANSORT";
			Col.IsSortColumn = true;
			Col.Hidden = true;
			FinDataGrid.Columns.Add(Col);

			Col = new (DGridColumnType.TextBox, FinDataGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = "ID";
			Col.Footer = "";
			Col.FieldName = "ID";
			Col.IsPrimaryKey = true;
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			FinDataGrid.Columns.Add(Col);
			
			var Dict = new Dictionary<string, string>();
			// For example, a Params.ID of 42 gives the filter "TRANS = 42", which limits
			// ONEX.FINTRANS to this document's rows.
			Dict.Add("FDATA", "TRANS = " + Params.ID.ToString());
			FinDataGrid.BrowseData = new SQLBrowse(FinDataGrid, ConnectionString.Database, "ONEX.FINTRANS", null, Dict);
			FinDataGrid.ProcessKey = ProcessKey;
			FinDataGrid.Start();
		}
		
		/// <summary>
		/// Returns true only for Escape, after closing the window; other keys return false so the
		/// grid handles them.
		/// </summary>
		public bool ProcessKey (DGrid Grid, Key Key)
		{
			bool Processed = false;
			if (Key == Key.Escape)
            {   
				Close();
				Processed = true;
            }
			return Processed;
		}
    }
}
