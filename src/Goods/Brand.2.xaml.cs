/*
 * Shows a browsable list of either brands or document types, chosen by Type. "B" reads ONEX.BRAND;
 * any other value reads ONEX.SALETYPE and shows a document picker whose selected document ID
 * filters the list. New and Edit open NewEditBrand with an IOParams object and, when it reports
 * Done, move the grid to the new row or refresh the current one. When AutoSelect is set, adding an
 * entry that becomes the current row closes the window, so a caller can create and pick an entry
 * in one step.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class Brand : Window
    {
        public string Type = "B"; // can be document or brand
        private string Forced = "N";
        /// <summary>
        /// Is truw if this is called to form selection rather than Browsing this brand list
        /// </summary>
        public bool AutoSelect = false;
        /// <summary>
        /// Holds one entry per Settings.Documents item, in the same order, so the combo box index
        /// maps straight into this list.
        /// </summary>
        ObservableCollection<GeneralClass> DocList;
        /// <summary>
        /// ID of the last entry added through New; TrySelect closes the window only when the grid's
        /// current row has this ID.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// What was the error value on return from this window
        /// </summary>
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;
        /// <summary>
        /// Has the grid and other items been started
        /// </summary>
        private bool Started = false;
        
        public Brand()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        /// <summary>
        /// Setting SelectedIndex below raises Doc_Selected before the grid exists. Started is still
        /// false then, so the filter is applied afterwards by the explicit SetFilter call instead.
        /// Any failure invalidates the window, so later button handlers, which check IsValid, do
        /// nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = Type == "B" ? "Brands" : "Document Types";
                DocPanel.Visibility = Type == "B" ? Visibility.Collapsed : Visibility.Visible;
                DocList = new ObservableCollection<GeneralClass>{};
                foreach (Document document in Settings.Documents)
                {
                    DocList.Add(new GeneralClass{ ID = document.ID, Name = document.Name});
                }
                Doc.ItemsSource = DocList;
                Doc.SelectedIndex = 6;
                StartGrid();
                if (Type != "B") SetFilter();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
            Started = true;
        }

        private void SetFilter()
        {
            // For a document with ID 3 this gives the text "DOCUMENT  = 3", which is registered
            // with the grid under the name DOC before Reset is called.
            string FilterCaption = "DOCUMENT  = " + DocList[Doc.SelectedIndex].ID.ToString();
            BrandGrid.AddWhere("DOC", FilterCaption);
            BrandGrid.Reset();
        }

        /// <summary>
        /// Builds three columns: a sortable Name, a Short Name, and a hidden ID marked as primary
        /// key. The ID is what RepositionNew, GetCurrentFieldValue and TrySelect use to find rows.
        /// The source view depends on Type, so Type must be set before loading.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dgridColumn = new DGridColumn(DGridColumnType.TextBox, BrandGrid);
            dgridColumn.DataType = DGridDataType.String;
            dgridColumn.Header = "Name";
            dgridColumn.Footer = "";
            dgridColumn.FieldName = "NAME";
            dgridColumn.IsSortColumn = true;
            dgridColumn.Width = 300;
            BrandGrid.Columns.Add(dgridColumn);

            dgridColumn = new DGridColumn(DGridColumnType.TextBox, BrandGrid);
            dgridColumn.DataType = DGridDataType.String;
            dgridColumn.Header = "Short Name";
            dgridColumn.Footer = "";
            dgridColumn.FieldName = "SHORTNAME";
            BrandGrid.Columns.Add(dgridColumn);

            dgridColumn = new DGridColumn(DGridColumnType.TextBox, BrandGrid);
            dgridColumn.DataType = DGridDataType.Integer;
            dgridColumn.Header = "ID";
            dgridColumn.Footer = "";
            dgridColumn.FieldName = "ID";
            dgridColumn.IsPrimaryKey = true;
            dgridColumn.Hidden = true;
            dgridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            BrandGrid.Columns.Add(dgridColumn);

            BrandGrid.BrowseData = new SQLBrowse(BrandGrid, ConnectionString.Database, Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE", null, null);
            BrandGrid.Start();
        }

        void PushFocus()
        {
            BrandGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if(WinExtension.IsValid(this))
            {
                try
                {
                    IOParams ObjParams = new IOParams();
                    ObjParams.Type = Type;
                    // The selected document is passed even for brands, where the picker is hidden.
                    ObjParams.Document = DocList[Doc.SelectedIndex].ID;

                    NewEditBrand NewEdit = new NewEditBrand
                    {
                        Params = ObjParams,
                        Owner = this
                    };
                    NewEdit.ShowDialog();

                    // When the dialog reports Done, ObjParams.ID holds the new entry, which
                    // becomes LastID and the grid's current row before TrySelect checks it.
                    if (ObjParams.Done)
                    {
                        LastID = ObjParams.ID;
                        BrandGrid.RepositionNew(ObjParams.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        public void TrySelect()
        {
            // Does nothing unless AutoSelect is set, the window is still valid and the grid has
            // rows. Errors reading the current row are shown but leave the window open.
            if (AutoSelect && WinExtension.IsValid(this) && BrandGrid.HasRows()) // called to form selection process
            {
                try
                {
                    var currentValue = BrandGrid.GetCurrentFieldValue("ID");
                    if (currentValue.Present)
                    {
                        if ((int)currentValue.Value == LastID) //only closes if last added is the current entry 
                        {
                            Close();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && BrandGrid.HasRows())
            {
                try
                {
                    IOParams ObjParams = new IOParams();
                    ObjParams.Type = Type;

                    // A missing ID value is turned into a DataReadError exception so it reaches
                    // the same error display as other failures.
                    var currentValue = BrandGrid.GetCurrentFieldValue("ID");
                    if (currentValue.Present)
                    {
                        ObjParams.ID = (int)currentValue.Value;
                        NewEditBrand NewEdit = new NewEditBrand
                                {
                                    Params = ObjParams,
                                    Owner = this
                                };
                        NewEdit.ShowDialog();
                        if (ObjParams.Done)
                        {
                            BrandGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Doc_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignored while loading and for brands, where the picker is hidden.
            if (Started && Type != "B")
            {
                SetFilter();
            }
        }
    }
}
