using System;
using System.Windows;
using System.Windows.Controls;
using Dorleno.Miscellaneous;
using System.Collections.Generic;

namespace Dorleno.Documents
{
    public partial class ViewUnits : Window
    {
        /// <summary>
        /// Rebuilt on every load from I.Goods.Items. It holds ItemObject instances typed as object
        /// for BrowseList.
        /// </summary>
        public List<object> Units;
        public InvetoryObject I;

        public ViewUnits()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Content = I.Goods.Name;
            Units = new List<object>();
            foreach (ItemObject IO in I.Goods.Items) Units.Add(IO);
            StartGrid();
            PushFocus();            
        }

        public void PushFocus()
        {
            UnitsGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, UnitsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial Number";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            UnitsGrid.Columns.Add(Column);

            UnitsGrid.BrowseData = new BrowseList(UnitsGrid, Units);
            UnitsGrid.Start();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (UnitsGrid.HasRows())
            {
                try
                {
                    // The grid's rows are the ItemObjects themselves, so the current data object
                    // is cast straight back.
                    ItemObject IO = (ItemObject)UnitsGrid.GetCurrentDataObject();
                    // Params is built from the current unit and its goods, then ReadProperties is
                    // called. Any exception is shown and the window stays open.
                    PropertyParams Params = new PropertyParams(IO.Name, "U", IO.ID, I.Goods.ID, 0);
                    Params.Name = IO.Name;
                    Params.ReadProperties();
                }
                catch (Exception exp)
                {
                    ExceptionMessage.ShowError(exp, "Error");
                }
            }
            PushFocus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (UnitsGrid.HasRows())
            {
                try
                {
                    Miscellaneous.EntityImages EI = new EntityImages();
                    EI.ImageEntity = ImageEntity.SerialNumber;
                    EI.IsEdit = false;
                    ItemObject IO = (ItemObject)UnitsGrid.GetCurrentDataObject();
                    EI.ID = IO.ID;
                    // The caption joins the goods name and the serial number, for example "Drill
                    // [SN01]".
                    EI.EntityName = I.Goods.Name + " [" + IO.Name + "]";
                    EI.ShowDialog();
                }
                catch (Exception exp)
                {
                    ExceptionMessage.ShowError(exp, Title);
                }
            }
            PushFocus();
        }
    }
}
