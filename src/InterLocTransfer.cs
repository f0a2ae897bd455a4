/*
 * Data holders for stock transfers between locations. StockTransferDocument pairs source fields (S
 * prefix) with destination fields (D prefix) and a Goes value that defaults to "RightArrow".
 * TranferSource holds one source document. InterLocTransfer holds transfer options whose defaults
 * are read from Settings.
 */
namespace Dorleno
{
    public class StockTransferDocument
    {
        public int SId { get; set; }
        public string SDate { get; set; }
        public string SNumber { get; set; }
        public string SLocation { get; set; }
        public string SOperator { get; set; }
        public string Goes { get; set; } = "RightArrow";
        public string Destination { get; set; }
        public int DId { get; set; }
        public string DDate { get; set; }
        public string DNumber { get; set; }
        public string DLocation { get; set; }
        public string DOperator { get; set; }
    }

    public class TranferSource
    {
        public int Id { get; set; }
        public string Date { get; set; }
        public string Number { get; set; }
        public string Operator { get; set; }
    }

    public class InterLocTransfer
    {
        public string InOut { get; set; } = "I";
        public bool Tloc { get; set; } = false;
        /// <summary>
        /// These initializers read Settings once, when the object is created; later changes to
        /// Settings are picked up only by Reset.
        /// </summary>
        public int Dloc { get; set; } = Settings.Location;
        public int Oper { get; set; } = Settings.Operator;
        public int Sdid { get; set; } = 0;
        public DocGoodsExport DocGoodsExport { get; set; } = null;

        /// <summary>
        /// Restores the same defaults as the initializers except InOut, which keeps its current
        /// value; the two sets of defaults must be changed together.
        /// </summary>
        public void Reset()
        {
            Tloc = false;
            Dloc = Settings.Location;
            Oper = Settings.Operator;
            Sdid = 0;
            DocGoodsExport = null;
        }
    }
}
