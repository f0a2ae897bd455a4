/*
 * Lets the user pick one row from ONEX.TAXADJUSTMENT and hands the choice back through RetParams,
 * which the caller supplies. On load the grid is built and, when RetParams.ID is positive, moved
 * to that row. Enter or the Select button write the row's ID and NAME into RetParams and set
 * Cancelled to false before closing. Escape, the Cancel button or the close control just close the
 * window, leaving RetParams as it was.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses;

public partial class AdjustmentSelection : Window
{
	/// <summary>
	/// Must be set before the window loads, since Window_Loaded reads its ID; if it is null,
	/// loading fails and the window is invalidated.
	/// </summary>
	public ReturnValue RetParams;

	public AdjustmentSelection()
	{
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			StartGrid();
			if (RetParams.ID > 0)
			{
				AdjustGrid.RepositionNew(RetParams.ID.ToString());
			}
		}
		catch (Exception exc)
		{
			WinExtension.Invalidate(this);
			ExceptionMessage.ShowError(exc, base.Title);
		}
		PushFocus();
	}

	public void StartGrid()
	{
		DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Name";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "NAME";
		dGridColumn.IsSortColumn = true;
		dGridColumn.FillGrid = true;
		AdjustGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Applied To";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "INOUT";
		// Only "I" maps to Inwards Tax; every other code shows as Outwards Tax.
		dGridColumn.CoerceString = (string g) => (!(g == "I")) ? "Outwards Tax" : "Inwards Tax";
		AdjustGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Effect";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "CHANGE";
		// Only "I" maps to Increase; every other code shows as Decrease.
		dGridColumn.CoerceString = (string g) => (!(g == "I")) ? "Decrease" : "Increase";
		AdjustGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
		dGridColumn.DataType = DGridDataType.Integer;
		dGridColumn.Header = "ID";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "ID";
		// Hidden key column, used to reposition on RetParams.ID and read back in Select.
		dGridColumn.IsPrimaryKey = true;
		dGridColumn.Hidden = true;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		AdjustGrid.Columns.Add(dGridColumn);
		AdjustGrid.ProcessKey = ProcessKey;
		AdjustGrid.BrowseData = new SQLBrowse(AdjustGrid, ConnectionString.Database, "ONEX.TAXADJUSTMENT", null, null);
		AdjustGrid.Start();
	}

	/// <summary>
	/// Returns true for Return and Escape after acting on them, and false for any other key.
	/// </summary>
	public bool ProcessKey(DGrid Grid, Key Key)
	{
		bool result = false;
		switch (Key)
		{
		case Key.Return:
			Select();
			result = true;
			break;
		case Key.Escape:
			Cancel();
			result = true;
			break;
		}
		return result;
	}

	private void Select()
	{
		// Once a load or select failure has invalidated the window, Select does nothing, and only
		// Cancel closes it.
		if (!WinExtension.IsValid(this) || !AdjustGrid.HasRows())
		{
			return;
		}
		try
		{
			FieldValue currentFieldValue = AdjustGrid.GetCurrentFieldValue("ID");
			if (currentFieldValue.Present)
			{
				RetParams.ID = (int)currentFieldValue.Value;
			}
			else
			{
				// A missing ID or NAME raises an error that the catch below shows. When only NAME
				// is missing, RetParams.ID is already overwritten but Cancelled is left unchanged.
				throw new DorlenoException(ErrorStrings.DataReadError);
			}
			currentFieldValue = AdjustGrid.GetCurrentFieldValue("NAME");
			if (currentFieldValue.Present)
			{
				RetParams.Name = (string)currentFieldValue.Value;
			}
			else
			{
				throw new DorlenoException(ErrorStrings.DataReadError);
			}
			// Cancelled becomes false only here; Cancel never touches it.
			RetParams.Cancelled = false;
			Close();
		}
		catch (Exception exc)
		{
			WinExtension.Invalidate(this);
			ExceptionMessage.ShowError(exc, base.Title);
		}
	}

	private void Cancel()
	{
		Close();
	}

	public void PushFocus()
	{
		AdjustGrid.Focus();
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
		// PushFocus also runs after a failed or ignored selection, returning focus to the grid.
		Select();
		PushFocus();
	}
}
