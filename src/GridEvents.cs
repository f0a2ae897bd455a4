/*
 * Declares a page-setup callback that takes a table and a rows-per-page count.
 */
using System.Data;

namespace Dorleno
{
    public delegate bool ConfigureDocumentPages(DataTable T, int RowsPerPage);
}
