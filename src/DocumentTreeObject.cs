/*
 * Loads the rows returned by the ONEX.DOCUMENTTREE SQL function for one transaction ID and turns
 * them into a nested tree for display. GetDocumentTree first builds a flat list, one node per row,
 * with ready-made "Document : ", "Date : " and "Number : " labels, and marks the node whose ID
 * equals the requested ID as Current. It then calls BuildTree, which uses FindParent to hang each
 * node under the node whose LID equals its PID and drops it from the top level. The nodes left in
 * the list are the roots. On any error the list is emptied and the error shown, so callers get an
 * empty list, not an exception.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
    public class DocumentTreeObject
    {
        public string Type { get; set; }
        public int Level { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// LID is the key that children point at; PID holds the LID of this node's parent, and the
        /// two are matched in FindParent.
        /// </summary>
        public int LID { get; set; }
        public int PID { get; set; }
        public int DocumentID { get; set; }
        public string Document { get; set; }
        /// <summary>
        /// Date, Number and Document hold labelled display text, not raw values, so they are not
        /// suitable for sorting or comparing.
        /// </summary>
        public string Date { get; set; }
        public string Number { get; set; }
        public bool Current { get; set; }
        public System.Collections.Generic.List<DocumentTreeObject> Children { get; set; }

        public DocumentTreeObject()
        {
            Current = false;
            // Children starts as an empty list so FindParent can add to it and recurse into it
            // without null checks.
            Children = new System.Collections.Generic.List<DocumentTreeObject>();
        }

        /// <summary>
        /// Gets the Document Tree for an Item
        /// </summary>
        /// <param name="ID">Current Document ID</param>
        /// <returns>Return the List of Documents forming the Tree</returns>
        public static async Task<System.Collections.Generic.List<DocumentTreeObject>> GetDocumentTree(int ID)
        {
            System.Collections.Generic.List<DocumentTreeObject> Tree = new System.Collections.Generic.List<DocumentTreeObject>();
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX.DOCUMENTTREE(" + ID.ToString() + ");", Connection)));

                foreach (DataRow R in T.Rows)
                {
                    DocumentTreeObject O = new DocumentTreeObject();
                    O.Type = (string)R["TYPE"];
                    O.Level = (int)R["LEVEL"];
                    O.ID = (int)R["ID"];
                    O.LID = (int)R["LID"];
                    O.PID = (int)R["PID"];
                    O.DocumentID = (int)R["DOCUMENT"];
                    // Each row looks up its document definition by ID to get the name for the
                    // label.
                    O.Document = "Document : " + Dorleno.Document.GetDocument(O.DocumentID).Name;
                    O.Date = "Date : " + ((DateTime)R["DATE"]).ToShortDateString();
                    O.Number = "Number : " + (string)R["NUMBER"];

                    // Only the node for the requested transaction is flagged; every other node
                    // keeps the constructor's false.
                    if (O.ID == ID)
                    {
                        O.Current = true;
                    }

                    Tree.Add(O);
                }

                // BuildTree changes Tree in place, removing every node it attaches under a parent.
                BuildTree(Tree);
            }
            catch (System.Exception ex)
            {
                // Clearing drops any nodes built before the failure, so a partial tree is never
                // returned.
                Tree.Clear();
                ExceptionMessage.ShowError(ex, "Document Tree");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Tree;
        }

        /// <summary>
        /// Attaches children to the Document Tree parents
        /// </summary>
        /// <param name="Tree">List of Parent Documents</param>
        public static void BuildTree(System.Collections.Generic.List<DocumentTreeObject> Tree)
        {
            // IDs are copied first because Tree shrinks inside the loop; enumerating Tree itself
            // while removing from it would throw InvalidOperationException.
            System.Collections.Generic.List<int> T = new System.Collections.Generic.List<int>();

            foreach (DocumentTreeObject O in Tree)
            {
                T.Add(O.ID);
            }

            // Get Parents
            foreach (int ID in T)
            {
                DocumentTreeObject CT = null;

                // Find the current Item
                foreach (DocumentTreeObject O in Tree)
                {
                    if (O.ID == ID)
                    {
                        CT = O;

                        break;
                    }
                }

                if (CT != null)
                {
                    // Order does not matter for chains. With A(LID 1, PID 0), B(LID 2, PID 1) and
                    // C(LID 3, PID 2), B goes under A, then C is found under A's children, giving
                    // A→B→C. The reversed order C, B, A gives the same result. A node whose parent
                    // is not found stays at the top level.
                    if (FindParent(Tree, CT))
                    {
                        Tree.Remove(CT);
                    }
                }
            }
        }

        /// <summary>
        /// Find and add children to the Tree
        /// </summary>
        /// <param name="Tree">List of parents</param>
        /// <param name="CT">Current Document Tree</param>
        /// <returns>true on success and false on failure</returns>
        public static bool FindParent(System.Collections.Generic.List<DocumentTreeObject> Tree, DocumentTreeObject CT)
        {
            // Depth-first search. Each node's LID is compared with CT.PID, and if it does not
            // match, that node's children are searched. The first match receives CT and stops the
            // search, so CT is attached at most once.
            bool Done = false;

            foreach (DocumentTreeObject O in Tree)
            {
                if (O.LID == CT.PID)
                {
                    O.Children.Add(CT);
                    Done = true;
                }
                else
                {
                    // Done is overwritten by the recursive result, so only a match somewhere in
                    // this subtree ends the loop.
                    Done = FindParent(O.Children, CT);
                }

                if (Done)
                {
                    break;
                }
            }

            return Done;
        }
    }
}
