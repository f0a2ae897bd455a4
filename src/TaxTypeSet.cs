/*
 * Caches, for each supply type, the inward and outward tax type lists from Settings.TaxSystem, and
 * serves them with or without cess types. The lists are read once in the constructor, so later
 * changes to the tax system do not reach an existing instance. ToString prints every supply type
 * with its inward and outward type names. TaxReturnsRow is a plain holder of amounts and labels
 * for one return line.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;

#nullable disable

namespace Dorleno
{
    /// <summary>
    /// Set of all tax types according to inwards and outwards for
    /// each type of supply types.
    /// </summary>
    public class TaxTypeSet
    {
        // Key is the supply type ID...
        public Dictionary<int, List<TaxType>> ITS;
        /// <summary>
        /// Outward tax types, keyed the same way as ITS.
        /// </summary>
        public Dictionary<int, List<TaxType>> OTS;

        public TaxTypeSet()
        {
            ITS = new();
            OTS = new();
            // Dictionary.Add throws if two supply types share an ID.
            foreach (SupplyType ST in Settings.TaxSystem.SupplyTypes)
            {
                var XI = Settings.TaxSystem.GetTaxTypes(ST.ID, "I");
                ITS.Add(ST.ID, XI);
                XI = Settings.TaxSystem.GetTaxTypes(ST.ID, "O");
                OTS.Add(ST.ID, XI);
            }
        }

        /// <summary>
        /// Get the tax types for a given supply type.
        /// </summary>
        public List<TaxType> GetTaxTypes(int SupplyType, string InOut,
            bool IsCess = true)
        {
            // Any InOut other than "I" reads the outward list, and a supply type missing from the
            // cache throws KeyNotFoundException.
            List<TaxType> Whole = InOut == "I" ? ITS[SupplyType] : OTS[SupplyType];
            // With IsCess true, the cached list itself is returned, so a caller that changes it
            // also changes the cache.
            if (IsCess) return Whole;

            List<TaxType> Filter = new();
            foreach (TaxType TT in Whole)
            {
                // Only types whose Cess is exactly "N" are kept; any other value counts as a cess
                // and is dropped.
                if (TT.Cess == "N")
                    Filter.Add(TT);
            }
            return Filter;
        }

        public override string ToString()
        {
            StringBuilder Sb = new();
            foreach (SupplyType ST in Settings.TaxSystem.SupplyTypes)
            {
                // For each supply type, a line such as "Inwards " followed by the description is
                // written, then one tax type name per line; the outwards block follows the same
                // pattern.
                Sb.Append("Inwards ");
                var XI = GetTaxTypes(ST.ID, "I");
                Sb.AppendLine(ST.Description);
                foreach (TaxType TT in XI)
                {
                    Sb.AppendLine(TT.Name);
                }

                Sb.Append("Outwards ");
                var XO = GetTaxTypes(ST.ID, "O");
                Sb.AppendLine(ST.Description);
                foreach (TaxType TT in XO)
                {
                    Sb.AppendLine(TT.Name);
                }
            }
            return Sb.ToString();
        }
    }

    /// <summary>
    /// Fields start at zero or the empty string, so a new row can take running totals without
    /// further setup.
    /// </summary>
    public class TaxReturnsRow
    {
        public decimal GSTRate = 0;
        public decimal Taxable = 0;
        public decimal NormalCess = 0;
        public decimal StateCess = 0;
        public decimal NonAdvolCess = 0;
        public decimal Quantity = 0;
        public decimal Amount = 0;
        public string Type = "";
        public string StateCode = "";
        public string ECom = "";
        public string GSTName = "";
        public decimal SGST = 0;
        public decimal CGST = 0;
        public decimal IGST = 0;
        public decimal CESS = 0;
        public decimal NilRated = 0;
        public decimal Exempted = 0;
        public decimal NonGST = 0;
        public string GoodsName = "";
        public string HSNCode = "";
        public string UQC = "";
    }
}
