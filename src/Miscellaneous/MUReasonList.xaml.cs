/*
 * Lists adjustment reasons in a ListBox, mirrors the selected one in a text box, and saves that
 * text either as a new reason or over the selected one. Window_Loaded binds the
 * ObservableCollection once, and GetList refills it through MUReason.GetList after every
 * successful save. Index holds the position whose name is shown. Started stops selection events
 * from changing Index while a reload is under way.
 */
using Microsoft.Data.SqlClient;
using Dorleno;
using Dorleno.Miscellaneous;
using System;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
    public partial class MUReasonList : System.Windows.Window
    {
        /// <summary>
        /// Position in reasons of the reason shown in the text box. It starts at 0, so the first
        /// load shows the first reason.
        /// </summary>
        private int Index;
        private System.Collections.ObjectModel.ObservableCollection<MUReason> reasons;
        private bool Started = false;

        public MUReasonList()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            reasons = new System.Collections.ObjectModel.ObservableCollection<MUReason>();
            RList.ItemsSource = reasons;
            GetList();
        }

        private void GetList(bool Add = false)
        {
            // While Started is false, Sel_Changed ignores the selection changes raised by the
            // refill and by setting SelectedIndex below. SetText is called directly instead.
            Started = false;

            // Load
            MUReason.GetList(reasons);

            if (reasons.Count > 0)
            {
                // After an Add the last entry is selected; with 5 reasons, for example, Index
                // becomes 4. Otherwise the previous Index is kept.
                if (Add) Index = reasons.Count - 1;
                RList.SelectedIndex = Index;
                SetText();
            }
            Started = true;
        }

        private void SetText()
        {
            Reason.Text = "";
            if (reasons.Count > 0) Reason.Text = reasons[Index].Name;
        }

        private void Sel_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (reasons.Count > 0)
                {
                    // SelectedIndex is -1 when nothing is selected, which would be out of range
                    // for reasons, so that case is skipped.
                    if (RList.SelectedIndex >= 0)
                    {
                        // show
                        Index = RList.SelectedIndex;
                        SetText();
                    }
                }
            }
        }

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (AddReason()) GetList(true);
        }

        private void Update_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (reasons.Count > 0)
            {
                if (RList.SelectedIndex >= 0)
                {
                    // update
                    Index = RList.SelectedIndex;
                    if (AddReason(reasons[Index].Id)) GetList();
                }
            }
        }

        /// <summary>
        /// Add_Click passes the default Id of 0 and Update_Click passes the selected reason's Id;
        /// both go to the same stored procedure. Returns true only when the command ran. Empty
        /// text, a connection error or a database error is shown to the user and returns false, so
        /// the list is not reloaded.
        /// </summary>
        private bool AddReason(int Id = 0)
        {
            bool Ret = false;

            SqlConnection Connection = null;

            try
            {
                // The text is trimmed after validation, so text made only of spaces counts as
                // empty and is rejected.
                string s = Utility.GetValidatedSQLText(Reason.Text).Trim();
                if (String.IsNullOrEmpty(s)) throw new DorlenoException("Text is empty !");

                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITMUREASON @OPERATOR, @SESSION, @ID, @NAME; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", Id);
                Command.Parameters.AddWithValue("@NAME", s);

                Command.ExecuteNonQuery();

                Ret = true;
            }
            catch (Exception ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on every path, including when the empty-text check threw before any
                // connection was opened and Connection is still null.
                ConnectionString.CloseConnection(Connection);
            }

            return Ret;
        }
    }
}
