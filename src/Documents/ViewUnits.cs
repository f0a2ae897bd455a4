using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Dorleno.Presentation.Controls;

using Dorleno.Miscellaneous;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for ViewUnits.xaml
    /// </summary>
    public partial class ViewUnits : Window
    {
        /// <summary>
        /// Rebuilt on every load as a list of objects for BrowseList; every entry is an ItemObject.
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
            this.Goods.Content = this.I.Goods.Name;

            this.Units = new List<object>();
            foreach (ItemObject E in this.I.Goods.Items)
            {
                this.Units.Add(E);
            }

            this.StartGrid();
            this.PushFocus();
        }

        public void PushFocus()
        {
            UnitsGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, this.UnitsGrid);
            c.DataType = DGridDataType.String;

            c.Header = "Serial Number";
            c.FieldName = "Name";
            c.FillGrid = true;

            this.UnitsGrid.Columns.Add(c);

            this.UnitsGrid.BrowseData = new BrowseList(this.UnitsGrid, this.Units);
            this.UnitsGrid.Start();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.UnitsGrid.HasRows())
            {
                try
                {
                    ItemObject U = (ItemObject)this.UnitsGrid.GetCurrentDataObject();

                    // Properties are looked up by kind "U", the unit's ID and the ID of the owning
                    // goods.
                    PropertyParams PParams = new PropertyParams(U.Name, "U", U.ID, this.I.Goods.ID);
                    PParams.Name = U.Name;
                    PParams.ReadProperties();
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, "Error"); }
            }

            PushFocus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (this.UnitsGrid.HasRows())
            {
                try
                {
                    EntityImages I = new EntityImages();

                    I.ImageEntity = ImageEntity.SerialNumber;
                    I.IsEdit = false;

                    ItemObject U = (ItemObject)this.UnitsGrid.GetCurrentDataObject();
                    I.ID = U.ID;

                    I.EntityName = this.I.Goods.Name + " [" + U.Name + "]";
                    I.ShowDialog();
                }
                catch (Exception e1)
                {
                    ExceptionMessage.ShowError(e1, this.Title);
                }
            }

            PushFocus();
        }
    }
}
