/*
 * Builds a summary of inventory opening and closing values from the input table T, grouped by the
 * dimension named in Column, and shows it in PivotGrid. On load, Window_Loaded creates the display
 * table PT and the tree table TPT, then calls BuildPivot and StartGrid. Names for the GOODSTYPE,
 * LOCATION and MAINTAX keys come from in-memory lists, while GOODSCOMPANY and GOODSGROUP read
 * names from the database. For GOODSGROUP, Bubble adds values up the group hierarchy and Drill
 * flattens it into indented rows. T, Column and Date must be set before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
  public partial class InventoryPivot
  {
    /// <summary>
    /// Chooses the branch in BuildPivot; a value other than the five handled leaves PT with no
    /// rows.
    /// </summary>
    public string Column;
    /// <summary>
    /// Only used in the tooltip of the closing value column.
    /// </summary>
    public DateTime Date;
    /// <summary>
    /// T is the input, with the group key in column 0 plus OVALUE and CVALUE decimals; PT holds the
    /// rows the grid shows; TPT holds the group tree and is only filled for GOODSGROUP.
    /// </summary>
    public DataTable T, PT, TPT;

    public InventoryPivot()
    {
      InitializeComponent();
      
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // These names match the FieldName values StartGrid binds to.
      PT = new DataTable();

      DataColumn DataColumn = new DataColumn("NAME", typeof(string));
      PT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("OVALUE", typeof(decimal));
      PT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("CVALUE", typeof(decimal));
      PT.Columns.Add(DataColumn);


      // TPT adds ID and PARENT so Bubble and Drill can walk the group tree.
      TPT = new DataTable();

      DataColumn = new DataColumn("NAME", typeof(string));
      TPT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("OVALUE", typeof(decimal));
      TPT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("CVALUE", typeof(decimal));
      TPT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("ID", typeof(int));
      TPT.Columns.Add(DataColumn);

      DataColumn = new DataColumn("PARENT", typeof(int));
      TPT.Columns.Add(DataColumn);

      try
      {
        BuildPivot();

        StartGrid();
      }
      catch (Exception Ex)
      {
        this.Invalidate();

        ExceptionMessage.ShowError(Ex, Title);
      }

      // Runs even when building failed, so focus still moves to the grid.
      PushFocus();
    }

    public void BuildPivot()
    {
      // Only this branch reads the key as a string; the other branches cast column 0 to int.
      if (Column == "GOODSTYPE")
      {
        foreach (DataRow Row in T.Rows)
        {
          DataRow R = PT.NewRow();

          R["NAME"] = Lists.GetGoodsType((string)Row[0]);
          R["OVALUE"] = Row["OVALUE"];
          R["CVALUE"] = Row["CVALUE"];
          PT.Rows.Add(R);
        }
      }
      else
      if (Column == "LOCATION")
      {
        foreach (DataRow Row in T.Rows)
        {
          DataRow R = PT.NewRow();

          int ID = (int)Row[0];
          // This placeholder stays when no location has a matching ID.
          R["NAME"] = "(No Location)";
          foreach (InventoryLocation Il in Settings.InventoryLocations)
            if (Il.ID == ID)
            {
              R["NAME"] = Il.Name;
              break;
            }
          R["OVALUE"] = Row["OVALUE"];
          R["CVALUE"] = Row["CVALUE"];
          PT.Rows.Add(R);
        }
      }
      else
      if (Column == "MAINTAX")
      {
        foreach (DataRow Row in T.Rows)
        {
          DataRow R = PT.NewRow();

          int ID = (int)Row[0];
          R["NAME"] = "(No " + Settings.Global.TaxSystem  + ")";
          foreach (MainTax Mt in Settings.TaxSystem.MainTaxes)
            if (Mt.ID == ID)
            {
              R["NAME"] = Mt.Name;
              break;
            }
          R["OVALUE"] = Row["OVALUE"];
          R["CVALUE"] = Row["CVALUE"];
          PT.Rows.Add(R);
        }
      }
      else
      if (Column == "GOODSCOMPANY")
      {
        bool ok = false;
        // This local T hides the field, so the input rows are read below through this.T.
        DataTable T = null;
        SqlConnection Connection = null;

        try
        {
          Connection = ConnectionString.GetConnection();
          SqlCommand Command = new SqlCommand("SELECT ID, NAME FROM ONEX.GOODSCOMPANY;", Connection);
          DataSet DataSet = new DataSet();
          SqlDataAdapter SqlDataAdapter = new SqlDataAdapter(Command);
          SqlDataAdapter.Fill(DataSet, "M");
          T = DataSet.Tables["M"];

          ok = true;
        }
        catch (Exception Ex)
        {
          ok = false;

          ExceptionMessage.ShowError(Ex, Title);
        }
        finally
        {
          // Runs whether or not the fill succeeded.
          ConnectionString.CloseConnection(Connection);
        }


        // If the query failed, the error has already been shown and PT gets no rows from this
        // branch.
        if (ok)
        {
          foreach (DataRow Row in this.T.Rows)
          {
            DataRow R = PT.NewRow();

            int ID = (int)Row[0];
            R["NAME"] = "(No " + Settings.Global.Manufacturer + ")"; 
            foreach (DataRow Rw in T.Rows)
              if ((int)Rw["ID"] == ID)
              {
                R["NAME"] = Rw["NAME"];
                break;
              }
            R["OVALUE"] = Row["OVALUE"];
            R["CVALUE"] = Row["CVALUE"];
            PT.Rows.Add(R);
          }
        }
      }
      else
      if (Column == "GOODSGROUP")
      {
        bool ok = false;
        DataTable T = null;
        SqlConnection Connection = null;

        try
        {
          Connection = ConnectionString.GetConnection();
          SqlCommand Command = new SqlCommand("SELECT ID, NAME, PARENT FROM ONEX.GOODSGROUP;", Connection);
          DataSet DataSet = new DataSet();
          SqlDataAdapter SqlDataAdapter = new SqlDataAdapter(Command);
          SqlDataAdapter.Fill(DataSet, "G");
          T = DataSet.Tables["G"];

          ok = true;
        }
        catch (Exception Ex)
        {
          ok = false;

          ExceptionMessage.ShowError(Ex, Title);
        }
        finally
        {
          ConnectionString.CloseConnection(Connection);
        }


        if (ok)
        {
          // Each group starts at zero so Bubble can add amounts into it and its ancestors.
          foreach (DataRow Rw in T.Rows)
          {
            DataRow R = TPT.NewRow();

            R["ID"] = Rw["ID"];
            R["NAME"] = Rw["NAME"];
            R["PARENT"] = Rw["PARENT"];
            R["OVALUE"] = 0;
            R["CVALUE"] = 0;
            TPT.Rows.Add(R);
          }

          foreach (DataRow Row in this.T.Rows)
          {
            int ID = (int)Row[0];
            bool Found = false;

            foreach (DataRow TR in TPT.Rows)
              if ((int)TR["ID"] == ID)
              {
                Bubble(TR, (decimal)Row["OVALUE"], (decimal)Row["CVALUE"]);
                Found = true;
                break;
              }

            // A key with no matching group gets its own root row with ID 0, so several unmatched
            // keys produce several separate "(No Category)" rows.
            if (!Found)
            {
              DataRow R = TPT.NewRow();
              R["ID"] = 0;
              R["PARENT"] = 0;
              R["NAME"] = "(No Category)";
              R["OVALUE"] = Row["OVALUE"];
              R["CVALUE"] = Row["CVALUE"];
              TPT.Rows.Add(R);
            }
          }

          // Only rows with PARENT 0 are roots, including the "(No Category)" rows; each root is
          // written first, followed by its descendants depth first.
          foreach (DataRow R in TPT.Rows)
            if ((int)R["PARENT"] == 0)
              Drill(R);
        }

      }
    }

    /// <summary>
    /// Adds the amounts to R, then calls itself on every row whose ID equals R's parent, walking up
    /// to the root. For example, if group 5 has parent 2 and group 2 has parent 0, adding 100 to
    /// group 5 raises both 5 and 2 by 100 and stops at 2.
    /// </summary>
    public void Bubble(DataRow R, decimal OValue, decimal CValue)
    {
      R["OVALUE"] = (decimal)R["OVALUE"] + OValue;
      R["CVALUE"] = (decimal)R["CVALUE"] + CValue;

      int Parent = (int)R["PARENT"];
      if (Parent > 0)
      {
        foreach (DataRow TR in TPT.Rows)
          if ((int)TR["ID"] == Parent)
            Bubble(TR, OValue, CValue);
      }
    }

    /// <summary>
    /// Writes R to PT indented by five spaces per level, so Level 2 gives ten spaces, then recurses
    /// into R's children in TPT order.
    /// </summary>
    public void Drill(DataRow R, int Level = 0)
    {
      DataRow N = PT.NewRow();
      N["NAME"] = new string(' ', Level * 5) + (string)R["NAME"];
      N["OVALUE"] = R["OVALUE"];
      N["CVALUE"] = R["CVALUE"];
      PT.Rows.Add(N);

      foreach (DataRow TR in TPT.Rows)
        if ((int)R["ID"] != 0 && (int)TR["PARENT"] == (int)R["ID"])
          Drill(TR, Level + 1);
    }

    public void StartGrid()
    {
      DGridColumn GridColumn = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
      GridColumn.DataType = DGridDataType.String;
      GridColumn.Header = "Name";
      GridColumn.Footer = "";
      GridColumn.FieldName = "NAME";
      GridColumn.FillGrid = true;
      PivotGrid.Columns.Add(GridColumn);

      GridColumn = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
      GridColumn.DataType = DGridDataType.Decimal;
      GridColumn.Header = "Op.Val";
      // StartDate is read through .Value, so a null StartDate throws here; Window_Loaded catches
      // it and shows the error.
      GridColumn.ToolTip = "Opening Value\n" + Settings.StartDate.Value.ToLongDateString();
      GridColumn.Footer = "";
      GridColumn.FieldName = "OVALUE";
      GridColumn.FormatString = Settings.Global.NumberFormat;
      GridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
      PivotGrid.Columns.Add(GridColumn);

      GridColumn = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
      GridColumn.DataType = DGridDataType.Decimal;
      GridColumn.Header = "Value";
      GridColumn.ToolTip = "Closing Value\n" + Date.ToLongDateString();
      GridColumn.Footer = "";
      GridColumn.FieldName = "CVALUE";
      GridColumn.FormatString = Settings.Global.NumberFormat;
      GridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
      PivotGrid.Columns.Add(GridColumn);

      // The grid reads PT only after all the columns are added, and Start runs last.
      PivotGrid.BrowseData = new BrowseTable(PivotGrid, PT);
      PivotGrid.Start();
    }

    private void PushFocus()
    {
      PivotGrid.Focus();
    }

    /// <summary>
    /// Closes the window on a mouse button event, the same as the Close button.
    /// </summary>
    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
      Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
