/*
 * Static fields shared across the program. They hold one set of name, address and contact values,
 * plus a work-order import object and a goods export object that starts as null.
 */
namespace Dorleno
{
    public static class StickyBoard
    {
        public static string Name = "";
        public static string Company = "";
        public static string Ada = "";
        public static string Adb = "";
        public static string City = "";
        /// <summary>
        /// State and Country are read from Settings once, when the class is first used, so later
        /// changes in Settings do not reach them.
        /// </summary>
        public static int State = Settings.StateId;
        public static string StateName = "";
        public static int Country = Settings.CountryId;
        public static string Pin = "";
        public static string Phone = "";
        public static string Mobile = "";
        public static string eMail = "";
        public static WorkOrderImport WOImport = new WorkOrderImport();
        public static DocGoodsExport DocGoodsExport = null;
    }
}
