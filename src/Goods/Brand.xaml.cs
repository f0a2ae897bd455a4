/*
 * Maintains a grid of brands or, when Type is anything other than "B", of sale types filtered by a
 * document chosen in a combo. The caller sets Type and AutoSelect before showing the window.
 * Window_Loaded fills the document combo from Settings.Documents, configures and starts the grid,
 * and then applies the document filter. New and Edit open NewEditBrand with a shared IOParams
 * object and read Done and ID back from it afterwards, to reposition or refresh the grid.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Dorleno.Utility;

namespace Dorleno.Goods;

public partial class Brand : Window
{
    /// <summary>
    /// When true, TrySelect closes the window once the grid sits on the row just created through
    /// New.
    /// </summary>
    public bool AutoSelect;

    private ObservableCollection<GeneralClass> DocList;
    
    /// <summary>
    /// ID of the row last created through New; TrySelect compares the current grid row against it.
    /// </summary>
    public int LastID;

    /// <summary>
    /// Stays false until Window_Loaded ends. Setting SelectedIndex during load raises Doc_Selected,
    /// and this flag stops that handler from filtering a grid that has not been started yet.
    /// </summary>
    private bool Started;

    /// <summary>
    /// "B" browses ONEX.BRAND; any other value browses ONEX.SALETYPE, shows the document combo and
    /// filters by document.
    /// </summary>
    public string Type = "B";
    private readonly string Forced = "N";
    public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

    public Brand()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            Title = Type == "B" ? "Brands" : "Document Types";
            DocPanel.Visibility = Type == "B" ? Visibility.Hidden : Visibility.Visible;

            // Built in the same order as Settings.Documents, so a combo SelectedIndex indexes
            // straight into this list to get the document ID.
            DocList = [];
            foreach (Document Doc in Settings.Documents)
            {
                DocList.Add(new GeneralClass() { ID = Doc.ID, Name = Doc.Name });
            }

            Doc.ItemsSource = DocList;
            Doc.SelectedIndex = 6;

            // Columns and the data source must exist before SetFilter adds its condition to the
            // grid.
            StartGrid();
            if (Type != "B")
                SetFilter();
        }
        catch (Exception ex)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(ex, Title);
        }

        PushFocus();
        Started = true;
    }

    private void SetFilter()
    {
        // Condition on the DOCUMENT column for the selected document. For example, a document ID
        // of 3 gives "DOCUMENT  = 3".
        string SC_Doc = "DOCUMENT  = " + DocList[Doc.SelectedIndex].ID;

        BrandGrid.AddWhere("DOC", SC_Doc);
        BrandGrid.Reset();
    }

    /// <summary>
    /// Defines the visible Name column (sort column) and Short Name column, plus a hidden integer
    /// ID primary key that New, Edit and TrySelect read. It then binds the grid to the brand or
    /// sale type table chosen by Type and starts it.
    /// </summary>
    public void StartGrid()
    {
        DGridColumn Col;

        Col = new DGridColumn(DGridColumnType.TextBox, BrandGrid)
        {
            DataType = DGridDataType.String,
            Header = "Name",
            Footer = "",
            FieldName = "NAME",
            IsSortColumn = true,
            Width = 300
        };
        BrandGrid.Columns.Add(Col);

        Col = new DGridColumn(DGridColumnType.TextBox, BrandGrid)
        {
            DataType = DGridDataType.String,
            Header = "Short Name",
            Footer = "",
            FieldName = "SHORTNAME"
        };
        BrandGrid.Columns.Add(Col);

        Col = new DGridColumn(DGridColumnType.TextBox, BrandGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        BrandGrid.Columns.Add(Col);

        string SC_Table = Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE";
        BrandGrid.BrowseData = new SQLBrowse(BrandGrid, ConnectionString.Database, SC_Table, null, null);

        BrandGrid.Start();
    }

    private void PushFocus() => BrandGrid.Focus();

    private void New_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid())
        {
            try
            {
                // The document currently picked in the combo is passed even for brands; for sale
                // types it ties the new row to that document.
                IOParams NewParams = new()
                {
                    Type = Type,
                    Document = DocList[Doc.SelectedIndex].ID
                };

                NewEditBrand NB = new()
                {
                    Params = NewParams,
                    Owner = this
                };
                NB.ShowDialog();

                // Done and ID are read back from the same IOParams object after the dialog closes.
                // LastID is recorded so TrySelect can tell whether repositioning landed on the new
                // row.
                if (NewParams.Done)
                {
                    LastID = NewParams.ID;
                    BrandGrid.RepositionNew(NewParams.ID.ToString());
                    TrySelect();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        PushFocus();
    }

    /// <summary>
    /// Closes only when AutoSelect is set, the grid has rows and the current row's ID equals
    /// LastID. Otherwise the window stays open; errors while reading are shown but not rethrown.
    /// </summary>
    public void TrySelect()
    {
        if (AutoSelect)
        {
            if (this.IsValid() && BrandGrid.HasRows())
            {
                try
                {
                    FieldValue Val = BrandGrid.GetCurrentFieldValue("ID");
                    if (Val.Present && (int)Val.Value == LastID)
                        Close();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid() && BrandGrid.HasRows())
        {
            try
            {
                IOParams NewParams = new()
                {
                    Type = Type
                };

                // A missing ID is treated as a read error and reported, rather than opening the
                // editor without an ID.
                FieldValue Val = BrandGrid.GetCurrentFieldValue("ID");
                if (Val.Present)
                {
                    NewParams.ID = (int)Val.Value;

                    NewEditBrand NB = new()
                    {
                        Params = NewParams,
                        Owner = this
                    };
                    NB.ShowDialog();

                    if (NewParams.Done)
                        BrandGrid.RepositionRefresh();
                }
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        PushFocus();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void Window_Close(object sender, MouseButtonEventArgs e) => Close();

    /// <summary>
    /// Does nothing while loading or for brands; otherwise it refilters the grid for the newly
    /// picked document.
    /// </summary>
    private void Doc_Selected(object sender, SelectionChangedEventArgs e)
    {
        if (Started)
            if (Type != "B")
                SetFilter();
    }
}
