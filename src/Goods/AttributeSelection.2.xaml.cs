/*
 * Lets the user pick one attribute value and returns its ID and name through RetParams, which the
 * caller must set before the window loads. A combo box of attributes filters a grid of attribute
 * values. Reposition rebuilds both, so that a given value ID ends up current with its own
 * attribute shown in the combo. The Started flag silences the combo's change handler while code,
 * not the user, moves the selection. Enter or the Select button fills RetParams and closes the
 * window; Escape or the close buttons close it without touching RetParams.
 */
namespace Dorleno.Goods;

using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno;

public partial class AttributeSelection : Window
{
public ReturnValue RetParams { get; set; }
private DataTable T;
/// <summary>
/// False while Reposition rebuilds the combo and grid, so Attribute_Changed does not refilter
/// partway through the rebuild.
/// </summary>
private bool Started;

public AttributeSelection()
	{
	InitializeComponent();
	CommonProperties.SetWindowProperties(this);
	}

private void Window_Loaded(object sender, RoutedEventArgs e)
	{
	try
		{
		StartGrid();
		Reposition(RetParams.ID);
		}
	catch (Exception ex)
		{
		this.Invalidate();
		ex.ShowError(this.Title);
		}
	PushFocus();
	}

/// <summary>
/// Filters under the key AT, the same key Reposition removes. With nothing selected it filters on
/// attribute id 0. Example: a selected attribute with ID 4 gives ATTRIBUTE = 4.
/// </summary>
public void SetFilter()
	{
	string Filter = "ATTRIBUTE = 0";

	if (Attribute.SelectedIndex >= 0)
		{
		int DID;

		DID = (int)((DataRowView)Attribute.SelectedItem)["ID"];
		Filter = "ATTRIBUTE = " + DID.ToString();
		}
	ValueGrid.AddWhere("AT", Filter);
	ValueGrid.Reset();
	}

private void Attribute_Changed(object sender, SelectionChangedEventArgs e)
	{
	if (Started)
		{
		SetFilter();
		PushFocus();
		}
	}

/// <summary>
/// Loads every attribute by name into T, binds the combo to its default view and selects the first
/// entry. The connection is closed even when loading fails.
/// </summary>
public void GetAttributes()
	{
	SqlConnection sqlConn = null;
	try
		{		
		sqlConn = ConnectionString.GetConnection();
		SqlCommand sqlComm = new SqlCommand("SELECT ID, NAME FROM ONEX.ATTRIBUTE ORDER BY NAME;", sqlConn);
		DataSet D = new DataSet();
		SqlDataAdapter da = new SqlDataAdapter(sqlComm);

		da.Fill(D, "T");
		T = D.Tables["T"];
		Attribute.ItemsSource = (System.Collections.IEnumerable)T.DefaultView;
		Attribute.SelectedIndex = 0;
		}
	catch (Exception ex)
		{
		this.Invalidate();
		ex.ShowError(this.Title);
		}
	finally
		{
		ConnectionString.CloseConnection(sqlConn);
		}
	}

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
	Column.FillGrid = true;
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

	Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
	Column.DataType = DGridDataType.Integer;
	Column.Header = "A";
	Column.Footer = "";
	Column.FieldName = "ATTRIBUTE";
	Column.Hidden = true;
	Column.HorizontalContentAlignment = HorizontalAlignment.Center;
	ValueGrid.Columns.Add(Column);

	ValueGrid.ProcessKey = ProcessKey;
	ValueGrid.BrowseData = new SQLBrowse(ValueGrid, ConnectionString.Database, "ONEX.ATTRIBUTEDOMAIN");
	ValueGrid.Start();
	}

/// <summary>
/// Returns true only for Enter and Escape, marking those keys as handled.
/// </summary>
public bool ProcessKey(DGrid Grid, Key Key)
	{
	bool Done = false;

	switch (Key)
		{
		case Key.Enter:
			Select();
			Done = true;
			break;
		case Key.Escape:
			Cancel();
			Done = true;
			break;
		}
	return Done;
	}

/// <summary>
/// Sets RetParams and clears Cancelled only after both ID and NAME are read. If either field is
/// missing, the error is shown and the window stays open.
/// </summary>
private void Select()
	{
	if (this.IsValid() && ValueGrid.HasRows())
		{
		try
			{
			FieldValue FV;

			FV = ValueGrid.GetCurrentFieldValue("ID");
			if (FV.Present)
				{
				RetParams.ID = (int)FV.Value;
				}
			else
				{
				throw new DorlenoException(ErrorStrings.DataReadError);
				}

			FV = ValueGrid.GetCurrentFieldValue("NAME");
			if (FV.Present)
				{
				RetParams.Name = (string)FV.Value;
				}
			else
				{
				throw new DorlenoException(ErrorStrings.DataReadError);
				}

			RetParams.Cancelled = false;
			this.Close();
			}
		catch (Exception ex)
			{
			this.Invalidate();
			ex.ShowError(this.Title);
			}
		}
	}

private void Cancel()
	{
	this.Close();
	}

public void PushFocus()
	{
	ValueGrid.Focus();
	}

#region Actions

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
	Select();
	PushFocus();
	}

/// <summary>
/// After the editor closes, Reposition reloads both lists and selects the editor's LastID when it
/// is above zero.
/// </summary>
private void NewAttribute_Click(object sender, RoutedEventArgs e)
	{
	try
		{
		Attributes Win = new Attributes();

		if (Attribute.SelectedIndex >= 0)
			{
			Win.Params.ID = (int)((DataView)Attribute.ItemsSource)[Attribute.SelectedIndex]["ID"];
			}
		Win.Owner = this;
		Win.ShowDialog();
		Reposition(Win.LastID);
		}
	catch (Exception ex)
		{
		this.Invalidate();
		ex.ShowError("Error");
		}
	PushFocus();
	}

/// <summary>
/// Drops the AT filter so RepositionNew can find DID among all values. It then selects the combo
/// entry matching that row's ATTRIBUTE, applies the filter and repositions again. Example: DID 57
/// with ATTRIBUTE 3 at combo index 2 ends with the filter ATTRIBUTE = 3 and row 57 current.
/// Otherwise the combo's current entry sets the filter.
/// </summary>
public void Reposition(int DID)
	{
	bool Done = false;
		
	Started = false;
	ValueGrid.RemoveWhere("AT", true);
	ValueGrid.Reset();
	GetAttributes();
	if (DID > 0)
		{
		ValueGrid.RepositionNew(DID.ToString());
		FieldValue FV = ValueGrid.GetCurrentFieldValue("ATTRIBUTE");

		if (FV.Present)
			{
			int Ind = -1;

			for (int i = 0; i < ((DataView)Attribute.ItemsSource).Count; i++)
				{
				if ((int)((DataView)Attribute.ItemsSource)[i]["ID"] == (int)FV.Value)
					{
					Ind = i;
					}
				}

			if (Ind >= 0)
				{
				Attribute.SelectedIndex = Ind;
				SetFilter();
				ValueGrid.RepositionNew(DID.ToString());
				Done = true;
				}
			}
		}
	if (!Done)
		{
		SetFilter();
		}
	Started = true;
	}

#endregion

}
