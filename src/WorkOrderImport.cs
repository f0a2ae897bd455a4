/*
 * Plain holder of an ID and a DataTable, without behavior.
 */
using System.Data;

namespace Dorleno
{
    public class WorkOrderImport
    {
        public int ID;
        public DataTable T;
    }
}
