/*
 * Hosts a FinBox control in a window. On load it creates the box, places it in ContainerBox,
 * copies the caller's Params into it and calls Start, so Params has to be assigned before the
 * window loads. If setup fails, the window is invalidated, saving is disabled in edit mode, and
 * the error is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class FinBoxView : Window
    {
        public FinBox FinBox;
        public FinBoxParams Params;

        public FinBoxView()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = (Params.IsViewMode ? "View" : "Edit") + " Document";

                FinBox = new FinBox();
                ContainerBox.Child = FinBox;

                FinBox.Document = Params.Document;
                FinBox.SubDocument = new SubDocument();
                FinBox.IsViewMode = Params.IsViewMode;
                FinBox.DashBoard = new DashBoardWrapper(this, DocumentWindowTypes.FinBoxView);
                FinBox.Mode = DocumentEditMode.Edit;
                FinBox.ParentId = Params.ID;
                FinBox.ExpectedParentDocumentClass = Params.ExpectedParentDocumentClass;
                FinBox.Start();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                // FinBox is assigned before any setup step, so it is null here only if its
                // constructor threw.
                if (!Params.IsViewMode && FinBox != null) FinBox.SaveButton.IsEnabled = false;

                ExceptionMessage.ShowError(ex, "Error");
            }
        }
    }
}
