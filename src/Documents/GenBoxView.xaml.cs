/*
 * Hosts a GenBox document editor in its own window. The caller sets Params before the window
 * loads. On load a new GenBox is created, placed in ContainerBox, configured from Params and
 * started.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Data.SqlClient;
using System.Windows.Controls.Primitives;
using static Dorleno.Documents.GenBox;

namespace Dorleno.Documents {
	public partial class GenBoxView : Window {
		public GenBox GenBox;
		public GenBoxParams Params;

		public GenBoxView() {
			this.InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			try {
				this.Title = (this.Params.IsViewMode ? "View" : "Edit") + " Document";
				this.GenBox = new GenBox();
				this.ContainerBox.Child = this.GenBox;

				this.GenBox.Document = this.Params.Document;
				this.GenBox.SubDocument = new SubDocument();
				this.GenBox.IsViewMode = this.Params.IsViewMode;
				this.GenBox.DashBoard = new DashBoardWrapper(this, DocumentWindowTypes.GenBoxView);
				// Mode is always Edit here; read-only behaviour comes from IsViewMode instead.
				this.GenBox.Mode = DocumentEditMode.Edit;
				this.GenBox.ParentId = this.Params.ID;
				this.GenBox.ExpectedParentDocumentClass = this.Params.ExpectedParentDocumentClass;
				this.GenBox.Start();
			} catch (Exception ex) {
				// If setup fails, the window is invalidated and, outside view mode, the save
				// button is disabled before the error is shown.
				this.Invalidate();
				if (!this.Params.IsViewMode) this.GenBox.SaveButton.IsEnabled = false;
				ExceptionMessage.ShowError(ex, "Error");
			}
		}
	}
}
