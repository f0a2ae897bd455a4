/*
 * Shows the warehouse hierarchy of the current location as a tree, loaded by a single query in
 * BuildTree and rebuilt from scratch on load and after every successful save or delete. Each
 * TreeViewItem carries an Element in its Tag, and the Selected property reads it back for the
 * button handlers. Adding a warehouse, adding a child and renaming all go through Save, which
 * takes the name from the one NameBox, so the text there at click time decides the name.
 * SetButtons keeps the child button enabled only while the selected element's type can have
 * children.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    /// <summary>
    /// The warehouses of the current location as a tree: Warehouse, Storage Location, Isle, Rack
    /// and Bin, each under the one before it. Elements are added, renamed and deleted through
    /// ONEX.NEWEDITWAREHOUSE and ONEX.DELETEWAREHOUSE, which keep the rules.
    /// </summary>
    public partial class Warehouse : Window
    {
        /// <summary>One element of the tree, kept in its TreeViewItem's Tag.</summary>
        private class Element
        {
            public int ID;
            public string Type;
            public string Name;
        }

        public Warehouse()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BuildTree();
        }

        /// <summary>
        /// The type of an element's child: W, S, I, R, B in turn; a Bin has none ("").
        /// </summary>
        public static string ChildType(string Type)
        {
            switch (Type)
            {
                case "W": return "S";
                case "S": return "I";
                case "I": return "R";
                case "R": return "B";
                default: return "";
            }
        }

        private void BuildTree()
        {
            DataTable T = null;
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                // Children are attached in table order, so siblings appear in the order this query
                // returns them.
                SqlCommand cmd = new("SELECT ID, TYPE, NAME, PARENT FROM ONEX.WAREHOUSETREE(0, @LOCATION, 'W') ORDER BY LEVEL, NAME;", cn);
                cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                DataSet ds = new();
                new SqlDataAdapter(cmd).Fill(ds, "T");
                T = ds.Tables["T"];
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
            // When the query fails, T stays null and the method returns before Items.Clear, so the
            // tree already on screen is left as it was.
            if (T == null) return;
            WarehouseTree.Items.Clear();
            foreach (DataRow Row in T.Rows)
            {
                // Only W rows start a branch; every other row is reached through AddChildren by
                // its PARENT value.
                if ((string)Row["TYPE"] == "W")
                {
                    TreeViewItem TV = NewItem(Row);
                    WarehouseTree.Items.Add(TV);
                    AddChildren(TV, T, (int)Row["ID"]);
                }
            }
            // Runs after the items are replaced, so the child button reflects whatever selection
            // remains.
            SetButtons();
        }

        private static TreeViewItem NewItem(DataRow Row)
        {
            return new TreeViewItem
            {
                Header = (string)Row["NAME"],
                IsExpanded = true,
                Tag = new Element { ID = (int)Row["ID"], Type = (string)Row["TYPE"], Name = (string)Row["NAME"] }
            };
        }

        private static void AddChildren(TreeViewItem TV, DataTable T, int ParentID)
        {
            foreach (DataRow Row in T.Rows)
            {
                // Each call scans the whole table for rows naming ParentID, and the recursion
                // stops at an item no row names as parent. For example, S row 5 with PARENT 1 goes
                // under W row 1.
                if ((int)Row["PARENT"] == ParentID)
                {
                    TreeViewItem Child = NewItem(Row);
                    TV.Items.Add(Child);
                    AddChildren(Child, T, (int)Row["ID"]);
                }
            }
        }

        private Element Selected
        {
            // Both as-casts make this null when nothing is selected or the Tag is not an Element,
            // which every handler checks before use.
            get { return (WarehouseTree.SelectedItem as TreeViewItem)?.Tag as Element; }
        }

        private void SetButtons()
        {
            // For example, a selected Bin has ChildType "" and so disables the child button.
            ChildButton.IsEnabled = Selected != null && ChildType(Selected.Type) != "";
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Copying the name into NameBox lets Rename save the edited text, but the new-element
            // handlers also read this box.
            if (Selected != null) NameBox.Text = Selected.Name;
            SetButtons();
        }

        /// <summary>
        /// Adds (ID 0) or renames an element; the procedure checks parent, type and unique names.
        /// </summary>
        private void Save(int ID, string Type, int Parent, string ParentType)
        {
            string Name = NameBox.Text.Trim();
            // A blank or all-space name warns and returns before any database call.
            if (Name.Length == 0)
            {
                AlertBox.MessageBoxEx("Please provide the name !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new("EXEC ONEX.NEWEDITWAREHOUSE @OPERATOR, @SESSION, @ID, @NAME, @TYPE, @LOCATION, @PARENT, @PARENTTYPE, @UNIQUE, @STATE, @COUNTRY, @NID OUTPUT;", cn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@ID", ID);
                cmd.Parameters.AddWithValue("@NAME", Name);
                cmd.Parameters.AddWithValue("@TYPE", Type);
                cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                cmd.Parameters.AddWithValue("@PARENT", Parent);
                cmd.Parameters.AddWithValue("@PARENTTYPE", ParentType);
                // The UniqueBin setting is passed as "Y" or "N".
                cmd.Parameters.AddWithValue("@UNIQUE", Settings.UniqueBin ? "Y" : "N");
                cmd.Parameters.AddWithValue("@STATE", Settings.StateId);
                cmd.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                cmd.Parameters.Add("@NID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
                // Returning here skips BuildTree, while finally still closes the connection.
                return;
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
            // The tree is rebuilt from the database, so it shows what the procedure stored rather
            // than a local edit.
            BuildTree();
        }

        private void NewWarehouse_Click(object sender, RoutedEventArgs e)
        {
            // A warehouse is top level, so it has parent 0 and an empty parent type.
            Save(0, "W", 0, "");
        }

        private void NewChild_Click(object sender, RoutedEventArgs e)
        {
            Element P = Selected;
            if (P == null || ChildType(P.Type) == "") return;
            // For example, a selected Isle with ID 12 gives Save(0, "R", 12, "I").
            Save(0, ChildType(P.Type), P.ID, P.Type);
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            Element E = Selected;
            if (E == null) return;
            // For a top-level warehouse the container is the TreeView itself, not a TreeViewItem,
            // so Parent is null and the rename sends parent 0 and type "", as for a new warehouse.
            TreeViewItem Parent = ItemsControl.ItemsControlFromItemContainer((TreeViewItem)WarehouseTree.SelectedItem) as TreeViewItem;
            Element P = Parent?.Tag as Element;
            Save(E.ID, E.Type, P?.ID ?? 0, P?.Type ?? "");
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Element E = Selected;
            if (E == null) return;
            // Only an explicit Yes continues; any other answer leaves the data alone.
            if (AlertBox.MessageBoxEx(E.Name + "\nand everything under it will be deleted.\nAre you sure ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new("EXEC ONEX.DELETEWAREHOUSE @OPERATOR, @SESSION, @ID, @LOCATION, @TYPE;", cn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@ID", E.ID);
                cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                cmd.Parameters.AddWithValue("@TYPE", E.Type);
                // The procedure receives only ID, location and type, so removing the elements
                // beneath is left to it.
                cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
                return;
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
            // On failure the early return skips this rebuild, so the tree keeps the element shown.
            BuildTree();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
