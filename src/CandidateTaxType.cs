/*
 * Holds two small view-model types: LineObject is a key/value row that defaults to right-aligned
 * and not highlighted, and CandidateTaxType wraps one TaxType as a selectable entry carrying Tax
 * and ITC amounts.
 */
using System.Collections.Generic;
using Dorleno;

namespace Dorleno
{
    public class LineObject
    {
        public bool IsHighLighted;
        public string Key = "";
        public string Value = "";
        public bool IsRightAligned = true;

        public LineObject(string key, string value, bool isRightAligned = true, bool isHighLighted = false)
        {
            Key = key;
            Value = value;
            IsRightAligned = isRightAligned;
            IsHighLighted = isHighLighted;
        }
    }
    public class CandidateTaxType
    {
        public TaxType TaxType;
        private bool selected;
        public decimal Tax;
        public decimal ITC;
        public string Name => TaxType.Name;
        /// <summary>
        /// The setter keeps Icon in step with the flag: "Pass" when selected, "None" otherwise,
        /// which matches Icon's initial value.
        /// </summary>
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                Icon = selected ? "Pass" : "None";
            }
        }
        public bool Changeable { get; set; }
        public string Icon { get; set; } = "None";

        public string FieldName => TaxType.FieldName;

        public CandidateTaxType(TaxType T)
        {
            TaxType = T;
        }


        /// <summary>
        /// Builds one preselected candidate per entry in Settings.TaxSystem.TaxTypes; the list is
        /// typed object, so callers cast items back.
        /// </summary>
        public static List<object> GetAllTaxTypes()
        {
            var Candidates = new List<object>();
            foreach (var T in Settings.TaxSystem.TaxTypes)
            {
                var C = new CandidateTaxType(T);
                C.Selected = true;
                Candidates.Add(C);
            }
            return Candidates;
        }
    }
}
