/*
 * Lets the user view, add and rename reasons in an observable list bound to RList, with the Reason
 * text box mirroring the selected entry. Loading fills the list through MUReason.GetList. Add and
 * Update both send the text box contents to one stored procedure: Add passes Id 0, Update passes
 * the selected row's Id, and each reloads the list on success. The Started flag keeps selection
 * events raised during a reload from changing Index.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
    public partial class MUReasonList : Window
    {
        /// <summary>
        /// Position of the selected reason in reasons; GetList uses it to restore the selection
        /// after a reload.
        /// </summary>
        private int Index;
        private System.Collections.ObjectModel.ObservableCollection<MUReason> reasons;

        private bool Started;

        public MUReasonList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            reasons = new System.Collections.ObjectModel.ObservableCollection<MUReason>();
            RList.ItemsSource = reasons;
            GetList();
        }

        /// <summary>
        /// With Add true the last item is selected, so a reload that returns 5 reasons sets Index
        /// to 4; otherwise the previous Index is selected again.
        /// </summary>
        private void GetList(bool Add = false)
        {
            // Kept false while SelectedIndex is set below, so Sel_Changed ignores the events this
            // reload raises.
            Started = false;

            MUReason.GetList(reasons);
            if (reasons.Count > 0)
            {
                if (Add)
                    Index = reasons.Count - 1;

                RList.SelectedIndex = Index;
                SetText();
            }

            Started = true;
        }

        private void SetText()
        {
            // Cleared first so an empty list leaves the box blank.
            Reason.Text = "";
            if (reasons.Count > 0)
                Reason.Text = reasons[Index].Name;
        }
		
		private void Sel_Changed(Object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1, meaning no selection, is ignored.
            if (Started && reasons.Count > 0 && RList.SelectedIndex >= 0)
            {
                Index = RList.SelectedIndex;
                SetText();
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (AddReason(0))
                GetList(true);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (reasons.Count > 0 && RList.SelectedIndex >= 0)
            {
                Index = RList.SelectedIndex;
                // Passing the existing Id, rather than 0 as Add_Click does, sends the name to that
                // row.
                if (AddReason(reasons[Index].Id))
                    GetList();     
            }
        }

        /// <summary>
        /// Returns true only when the command runs without throwing; any error, including empty
        /// text, is shown and false is returned, so callers skip the reload.
        /// </summary>
        private bool AddReason(int Id = 0)
        {
            bool Success = false;
            SqlConnection cn = null;
            try
            {
                string Name = Utility.GetValidatedSQLText(Reason.Text).Trim();

                // Text of only spaces is empty after Trim and is rejected before a connection is
                // opened.
                if (string.IsNullOrEmpty(Name))
                    throw new DorlenoException("Text is empty !");

                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITMUREASON @OPERATOR, @SESSION, @ID, @NAME; ", cn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@ID", Id);
                cmd.Parameters.AddWithValue("@NAME", Name);
                cmd.ExecuteNonQuery();
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on both paths; cn is still null if validation failed.
                ConnectionString.CloseConnection(cn);
            }
            return Success;
        }
    }
}
