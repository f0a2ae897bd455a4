/*
 * Evaluates per-column display conditions for grid cells. A DGridCondition holds a comparison
 * symbol, one stored value per data type, and the brushes to apply when a cell matches. SelectCell
 * receives the cell's value for the column's type and compares it with the stored value.
 * CompareSymbol builds the shared list of comparison choices once and hands out copies filtered by
 * data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public class DGridCellProperties
    {
        /// <summary>
        /// These flags record that a brush was assigned, even a null one, so a consumer can tell a
        /// deliberate setting from an untouched property.
        /// </summary>
        public bool IsForeground;
        public bool IsBackground;
        public bool IsItalic;
        public bool IsBold;

        private Brush? foreground;
        /// <summary>
        /// La police de caractère sera décorée avec le Brush
        /// </summary>
        public Brush? Foreground
        {
            get { return foreground; }
            set
            {
                this.foreground = value;
                this.IsForeground = true;
            }
        }

        private Brush? background;
        /// <summary>
        /// L'image du fond sera décorée avec le Brush
        /// </summary>
        public Brush? Background
        {
            get { return background; }
            set
            {
                this.background = value;
                this.IsBackground = true;
            }
        }
    }

    /// <summary>
    /// Condition concernant une cellule qui demande un traitement spécial au niveau de l'affichage
    /// </summary>
    public class DGridCondition
    {
        public CompareSymbol Symbol;
        public int           IntegerValue;
        public decimal       DecimalValue = 0.0m;
        public DateTime      DateTimeValue = DateTime.Now.Date;
        public string?       StringValue = "";

        public DGridColumn      Column;
        public DGridCellProperties CellProperties = new();

        public DGridCondition(DGridColumn dGridColumn)
        {
            this.Column = dGridColumn;
        }

        /// <summary>
        /// Only the parameter matching Column.DataType is compared; the others keep their defaults.
        /// The cell value is the right-hand operand, so GreaterThan is true when the cell value
        /// exceeds the stored one. Unlisted symbols or types give false.
        /// </summary>
        public bool SelectCell(int integerValue = 0, decimal decimalValue = 0, DateTime dateTimeValue = default, string? stringValue = null)
        {
            bool Result = false;
            switch (Symbol.Symbol)
            {
                case ComparisonSymbols.Equal :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            Result = IntegerValue == integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue == decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue == dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            // String equality ignores case by lowering both sides; the stored and
                            // cell strings must both be non-null.
                            Result = (StringValue.ToLower() == stringValue.ToLower());
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.NotEqual :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            Result = IntegerValue != integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue != decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue != dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            Result = (StringValue.ToLower() != stringValue.ToLower());
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.GreaterThan :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            // Cell greater than stored: with stored 10, a cell of 12 matches and a
                            // cell of 10 does not.
                            Result = IntegerValue < integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue < decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue < dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            // The cell string must sort after the stored one; CompareTo is tested
                            // for exactly -1 on the stored side.
                            Result = (StringValue.ToLower().CompareTo(stringValue.ToLower()) == -1);
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.GreaterThanOrEqual :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            // Inclusive form: with stored 10, cells of 10 and 12 both match.
                            Result = IntegerValue <= integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue <= decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue <= dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            Result = (StringValue.ToLower().CompareTo(stringValue.ToLower()) <= 0);
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.LessThan :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            // Cell less than stored: with stored 10, a cell of 8 matches.
                            Result = IntegerValue > integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue > decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue > dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            Result = (StringValue.ToLower().CompareTo(stringValue.ToLower()) > 0);
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.LessThanOrEqual :
                {
                    switch (Column.DataType)
                    {
                        case DGridDataType.Integer :
                        {
                            Result = IntegerValue >= integerValue;
                            break;
                        }
                        case DGridDataType.Decimal :
                        {
                            Result = (DecimalValue >= decimalValue);
                            break;
                        }
                        case DGridDataType.DateTime :
                        {
                            Result = (DateTimeValue >= dateTimeValue);
                            break;
                        }
                        case DGridDataType.String :
                        {
                            Result = (StringValue.ToLower().CompareTo(stringValue.ToLower()) >= 0);
                            break;
                        }
                    }
                    break;
                }
                case ComparisonSymbols.Contains :
                {
                    if (Column.DataType == DGridDataType.String)
                    {
                        // The cell text must contain the stored text, ignoring case: stored "ab"
                        // matches cell "CAB". Other data types never match.
                        Result = stringValue.ToLower().Contains(StringValue.ToLower());
                    }

                    break;
                }
                case ComparisonSymbols.NotContains :
                {
                    if (Column.DataType == DGridDataType.String)
                    {
                        Result = !stringValue.ToLower().Contains(StringValue.ToLower());
                    }

                    break;
                }
            }
            return Result;                                
        }
    }

    public class CompareSymbol
    {
        public string Text {get; set;}
        public ComparisonSymbols Symbol {get; set;}

        /// <summary>
        /// Built lazily on first request and then shared by every caller, so every dialog sees the
        /// same CompareSymbol instances.
        /// </summary>
        public static List<CompareSymbol>? Symbols;
       
        public static List<CompareSymbol> GetCompareSymbols(DGridDataType dGridDataType)
        {
            if (Symbols == null)
            {
                Symbols = [];
                Symbols.Add(new CompareSymbol() {Text = "Equal", Symbol = ComparisonSymbols.Equal});
                Symbols.Add(new CompareSymbol() {Text = "Not equal", Symbol = ComparisonSymbols.NotEqual});
                Symbols.Add(new CompareSymbol() {Text = "Greater than", Symbol = ComparisonSymbols.GreaterThan});
                Symbols.Add(new CompareSymbol() {Text = "Greater than or equal", Symbol = ComparisonSymbols.GreaterThanOrEqual});
                Symbols.Add(new CompareSymbol() {Text = "Less than", Symbol = ComparisonSymbols.LessThan});
                Symbols.Add(new CompareSymbol() {Text = "Less than or equal", Symbol = ComparisonSymbols.LessThanOrEqual});
                Symbols.Add(new CompareSymbol() {Text = "Contains", Symbol = ComparisonSymbols.Contains});
                Symbols.Add(new CompareSymbol() {Text = "Not contains", Symbol = ComparisonSymbols.NotContains});
            }
            //select all items from list Symbols that match with the dGridDataType parameter
            List<CompareSymbol> Result = [];
            // Contains and NotContains are offered only for strings, so string columns get eight
            // choices and the other types six, in the order they were added.
            foreach (var Symbol in Symbols)
            {
                if (Symbol.Symbol == ComparisonSymbols.Contains || Symbol.Symbol == ComparisonSymbols.NotContains)
                {
                    if (dGridDataType == DGridDataType.String)
                    {
                        Result.Add(Symbol);
                    }
                }
                else
                {
                    Result.Add(Symbol);
                }
            }
            return Result;
        }

    }
}
