/*
 * Maintains attributes and their values in two linked grids: AttributeGrid lists attributes, and
 * ValueGrid lists the values of whichever attribute is current. ShowValues runs after each paint
 * of AttributeGrid and refilters ValueGrid under the key AF, so moving through attributes keeps
 * the value list in step. The New and Edit handlers for each grid open an editor dialog with a
 * fresh IOParams; the Delete handlers run a stored procedure. Each handler then repositions the
 * grid it changed. A caller may preset Params.ID to open on an attribute, and may read LastID
 * afterwards for the last value created.
 */
namespace Dorleno.Goods;

using System;
using Microsoft.Data.SqlClient;
using System.Windows;
using Dorleno;

public partial class Attributes : Window
{
/// <summary>
/// Read in Window_Loaded: an ID above zero repositions AttributeGrid onto that attribute.
/// </summary>
public IOParams Params = new IOParams();
/// <summary>
/// Assigned only when a new value is created in N_D_Click; otherwise it stays 0.
/// </summary>
public int LastID;

public Attributes()
	{
	InitializeComponent();
	CommonProperties.SetWindowProperties(this);
	}

private void Window_Loaded(object sender, RoutedEventArgs e)
	{
	try
		{
		StartGrid();
		if (Params.ID > 0)
			{
			AttributeGrid.RepositionNew(Params.ID.ToString());
			}
		}
	catch (Exception ex)
		{
		this.Invalidate();
		ex.ShowError(this.Title);
		}
	PushAFocus();
	}

/// <summary>
/// ValueGrid is set up and started first, so it is already running when AttributeGrid's paint
/// action filters and resets it.
/// </summary>
public void StartGrid()
	{
	DGridColumn Column;

	Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
	Column.DataType = DGridDataType.String;
	Column.Header = "Name";
	Column.Footer = "";
	Column.FieldName = "NAME";
	Column.IsSortColumn = true;
	Column.Width = 300;
	ValueGrid.Columns.Add(Column);

	Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
	Column.DataType = DGridDataType.Integer;
	Column.Header = "ID";
	Column.Footer = "";
	Column.FieldName = "ID";
	Column.IsPrimaryKey = true;
	Column.Hidden = true;
	Column.HorizontalContentAlignment = HorizontalAlignment.Center;
	ValueGrid.Columns.Add(Column);

	ValueGrid.BrowseData = new SQLBrowse(ValueGrid, ConnectionString.Database, "ONEX.ATTRIBUTEDOMAIN");
	ValueGrid.Start();
		
	Column = new DGridColumn(DGridColumnType.TextBox, AttributeGrid);
	Column.DataType = DGridDataType.String;
	Column.Header = "Name";
	Column.Footer = "";
	Column.FieldName = "NAME";
	Column.IsSortColumn = true;
	Column.Width = 300;
	AttributeGrid.Columns.Add(Column);

	Column = new DGridColumn(DGridColumnType.TextBox, AttributeGrid);
	Column.DataType = DGridDataType.Integer;
	Column.Header = "ID";
	Column.Footer = "";
	Column.FieldName = "ID";
	Column.IsPrimaryKey = true;
	Column.Hidden = true;
	Column.HorizontalContentAlignment = HorizontalAlignment.Center;
	AttributeGrid.Columns.Add(Column);

	AttributeGrid.BrowseData = new SQLBrowse(AttributeGrid, ConnectionString.Database, "ONEX.ATTRIBUTE");
	AttributeGrid.AfterPaintAction = ShowValues;
	AttributeGrid.Start();
	}

/// <summary>
/// With no current attribute the filter becomes ATTRIBUTE = 0. For attribute id 12 it becomes
/// ATTRIBUTE = 12, and Reset then reloads ValueGrid.
/// </summary>
public void ShowValues(DGrid Grid)
	{
	FieldValue FV;

	FV = AttributeGrid.GetCurrentFieldValue("ID");
	if (FV.Present)
		{
		ValueGrid.AddWhere("AF", "ATTRIBUTE = " + FV.Value.ToString());
		}
	else
		{
		ValueGrid.AddWhere("AF", "ATTRIBUTE = 0");
		}
	ValueGrid.Reset();
	}

private void PushAFocus()
	{
	AttributeGrid.Focus();
	}

private void PushDFocus()
	{
	ValueGrid.Focus();
	}

#region Actions

private void Close_Click(object sender, RoutedEventArgs e)
	{
	this.Close();
	}

/// <summary>
/// The editor reports back through the shared IOParams. The grid moves to the new ID only when the
/// editor sets Done.
/// </summary>
private void N_A_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid())
		{
		try
			{
			IOParams MyParams = new IOParams();

			NewEditAttribute Win = new NewEditAttribute();
			Win.Params = MyParams;
			Win.Owner = this;
			Win.ShowDialog();
			if (MyParams.Done)
				{
				AttributeGrid.RepositionNew(MyParams.ID.ToString());
				}
			}
		catch (Exception ex)
			{
			ex.ShowError(this.Title);
			}
		}
	// Focus returns to AttributeGrid whether or not the dialog ran.
	PushAFocus();
	}

/// <summary>
/// Passes the current attribute ID to the editor and refreshes the grid in place when the editor
/// sets Done.
/// </summary>
private void E_A_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid() && AttributeGrid.HasRows())
		{
		try
			{
			IOParams MyParams = new IOParams();
			FieldValue FV;

			FV = AttributeGrid.GetCurrentFieldValue("ID");
			if (FV.Present)
				{
				MyParams.ID = (int)FV.Value;
			
				NewEditAttribute Win = new NewEditAttribute();
				Win.Params = MyParams;
				Win.Owner = this;
				Win.ShowDialog();
				if (MyParams.Done)
					{
					AttributeGrid.RepositionRefresh();
					}
				}
			else
				{
				throw new DorlenoException(ErrorStrings.DataReadError);
				}
			}
		catch (Exception ex)
			{
			ex.ShowError(this.Title);
			}
		}
	PushAFocus();
	}

/// <summary>
/// Asks for confirmation naming the attribute, then runs ONEX.DELETEATTRIBUTE with the operator,
/// session and ID. The row is removed from the grid only when Ret is still NoError after the call.
/// </summary>
private void D_A_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid() && AttributeGrid.HasRows())
		{
		FieldValue IDFV, NAMEFV;

		IDFV = AttributeGrid.GetCurrentFieldValue("ID");
		NAMEFV = AttributeGrid.GetCurrentFieldValue("NAME");
		if (IDFV.Present && NAMEFV.Present)
			{
			if (AlertBox.MessageBoxEx((string)NAMEFV.Value + "\nDelete this Attribute along with all its Values ?",
				this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
				ErrorReturnResult Ret = ErrorReturnResult.NoError;
				int DID = (int)IDFV.Value;
				SqlConnection sqlConn = null;
				try
					{
					sqlConn = ConnectionString.GetConnection();
					SqlCommand sqlComm = new SqlCommand("EXEC ONEX.DELETEATTRIBUTE @OPERATOR, @SESSION, @ID; ", sqlConn);
					sqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					sqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
					sqlComm.Parameters.AddWithValue("@ID", DID);
					sqlComm.ExecuteNonQuery();
					}
				catch (Exception ex)
					{
					// ShowError both displays the error and yields the result that gates the grid
					// update below.
					Ret = ex.ShowError("Delete Attribute");
					}
				finally
					{
					ConnectionString.CloseConnection(sqlConn);
					}
				if (Ret == ErrorReturnResult.NoError)
					{
					AttributeGrid.RepositionDelete();
					}
				}
			}
		}
	PushAFocus();
	}

/// <summary>
/// Passes the current attribute's ID as ParentID and its name to the value editor. On Done, the new
/// value ID is kept in LastID and ValueGrid moves to it.
/// </summary>
private void N_D_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid())
		{
		try
			{
			IOParams MyParams = new IOParams();
			FieldValue IDFV, NAMEFV;

			IDFV = AttributeGrid.GetCurrentFieldValue("ID");
			NAMEFV = AttributeGrid.GetCurrentFieldValue("NAME");
			if (NAMEFV.Present)
				{
				MyParams.ParentID = (int)IDFV.Value;
				MyParams.Name = (string)NAMEFV.Value;
				NewEditAttributeDomain Win = new NewEditAttributeDomain();
				Win.Params = MyParams;
				Win.Owner = this;
				Win.ShowDialog();
				if (MyParams.Done)
					{
					LastID = MyParams.ID;
					ValueGrid.RepositionNew(MyParams.ID.ToString());
					}
				}
			else
				{
				throw new DorlenoException(ErrorStrings.DataReadError);
				}
			}
		catch (Exception ex)
			{
			ex.ShowError(this.Title);
			}
		}
	PushDFocus();
	}

/// <summary>
/// Passes the current value's ID, with the name taken from AttributeGrid as in N_D_Click, and
/// refreshes ValueGrid in place on Done.
/// </summary>
private void E_D_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid() && ValueGrid.HasRows())
		{
		try
			{
			IOParams MyParams = new IOParams();
			FieldValue IDFV, NAMEFV;

			IDFV = ValueGrid.GetCurrentFieldValue("ID");
			NAMEFV = AttributeGrid.GetCurrentFieldValue("NAME");
			if (IDFV.Present && NAMEFV.Present)
				{
				MyParams.ID = (int)IDFV.Value;
				MyParams.Name = (string)NAMEFV.Value;
				NewEditAttributeDomain Win = new NewEditAttributeDomain();
				Win.Params = MyParams;
				Win.Owner = this;
				Win.ShowDialog();
				if (MyParams.Done)
					{
					ValueGrid.RepositionRefresh();
					}
				}
			else
				{
				throw new DorlenoException(ErrorStrings.DataReadError);
				}
			}
		catch (Exception ex)
			{
			ex.ShowError(this.Title);
			}
		}
	PushDFocus();
	}

/// <summary>
/// Follows the same flow as D_A_Click for a single value, via ONEX.DELETEATTRIBUTEDOMAIN, and
/// removes the row from ValueGrid on success.
/// </summary>
private void D_D_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid() && ValueGrid.HasRows())
		{
		FieldValue IDFV, NAMEFV;

		IDFV = ValueGrid.GetCurrentFieldValue("ID");
		NAMEFV = ValueGrid.GetCurrentFieldValue("NAME");
		if (IDFV.Present && NAMEFV.Present)
			{
			if (AlertBox.MessageBoxEx((string)NAMEFV.Value + "\nDelete this Attribute Value ?",
				this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
				ErrorReturnResult Ret = ErrorReturnResult.NoError;
				int DID = (int)IDFV.Value;
				SqlConnection sqlConn = null;
				try
					{
					sqlConn = ConnectionString.GetConnection();
					SqlCommand sqlComm = new SqlCommand("EXEC ONEX.DELETEATTRIBUTEDOMAIN @OPERATOR, @SESSION, @ID; ", sqlConn);
					sqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					sqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
					sqlComm.Parameters.AddWithValue("@ID", DID);
					sqlComm.ExecuteNonQuery();
					}
				catch (Exception ex)
					{
					Ret = ex.ShowError("Delete Attribute Value");
					}
				finally
					{
					ConnectionString.CloseConnection(sqlConn);
					}
				if (Ret == ErrorReturnResult.NoError)
					{
					ValueGrid.RepositionDelete();
					}
				}
			}
		}
	PushDFocus();
	}

#endregion

}
