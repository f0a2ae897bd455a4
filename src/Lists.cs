/*
 * Turns stored short codes into display text and back-end values. Each method in Lists switches on
 * one code string and returns its matching label, so a caller can show a readable name for a value
 * kept as a single letter. Two labels are read from Settings at call time, not fixed in the code.
 * PartyType keeps a static list of party codes with descriptions, and maps a code either to a
 * DealerType member or to its position in that list. The only shared state is that list and the
 * settings read during lookups.
 */
using System;
using System.Collections.Generic;

namespace Dorleno
{
    public static class Lists
    {
        
        /// <summary>
        /// Matching is exact and case-sensitive, as in every method of this class: "t" or " T"
        /// returns "", not "Text". A null argument matches no case, so it also falls through to the
        /// empty string.
        /// </summary>
        public static string GetPropertyType(string Type)
        {
            // An empty string is the result for any code the switch does not list, so callers
            // cannot tell an unknown code from a missing one.
            string type = "";
            switch (Type)
            {
                case "T":
                    type = "Text";
                    break;
                case "L":
                    type = "List";
                    break;
                case "N":
                    type = "Number";
                    break;
                case "D":
                    type = "Date";
                    break;
                case "C":
                    type = "Option";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Some letters here also appear in other methods with other meanings, such as "G" and "A"
        /// in GetGSAType. The same letter must be decoded by the method for its own field.
        /// </summary>
        public static string GetEntityType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "A":
                    type = "Account";
                    break;
                case "G":
                    type = "Goods";
                    break;
                case "J":
                    type = "Production Order";
                    break;
                case "W":
                    type = "Workorder";
                    break;
                case "P":
                    type = "Project";
                    break;
            }
            return type;
        }

        public static string GetGSAType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "G":
                    type = "Goods Only";
                    break;
                case "S":
                    type = "Services Only";
                    break;
                case "A":
                    type = "Goods and Services";
                    break;
            }
            return type;

        }

        /// <summary>
        /// Codes are N, S, U and C. Any other value, including an empty string, gives "", not
        /// "None"; only "N" yields "None".
        /// </summary>
        public static string GetChargeBaseType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "N":
                    type = "None";
                    break;
                case "S":
                    type = "Sale Value less Discount";
                    break;
                case "U":
                    type = "Current Net Amount";
                    break;
                case "C":
                    type = "On Specific Charge";
                    break;
            }
            return type;
        }

        public static string GetAddDeductType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "A":
                    type = "Add";
                    break;
                case "D":
                    type = "Deduct";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Accepts five codes, where GetUnitValuationMethodType accepts only P, S and C.
        /// </summary>
        public static string GetValuationMethodType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "F":
                    type = "FIFO - First In First Out";
                    break;
                case "W":
                    type = "Weighted Average";
                    break;
                case "P":
                    type = "Purchase Price";
                    break;
                case "S":
                    // The label for "S" is taken from Settings.SellingRates.SaleRateA on every
                    // call, so it follows changes to that setting instead of being fixed text.
                    type = Settings.SellingRates.SaleRateA;
                    break;
                case "C":
                    type = "Cost";
                    break;
            }
            return type;
        }
        
        /// <summary>
        /// For "S" this returns the fixed text "Sale Price", while GetValuationMethodType reads its
        /// "S" label from settings, so the two methods can show different text for the same code.
        /// </summary>
        public static string GetUnitValuationMethodType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "P":
                    type = "Purchase Price";
                    break;
                case "S":
                    type = "Sale Price";
                    break;
                case "C":
                    type = "Cost";
                    break;
            }
            return type;
        }

        public static string GetGoodsType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "R":
                    type = "Raw Material";
                    break;
                case "S":
                    type = "Stock in Trade";
                    break;
                case "F":
                    type = "Finished Goods";
                    break;
                case "W":
                    type = "Work in Progress";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Same mapping as GetGoodsType, plus the code "X" for "All", so one list can also hold a
        /// no-filter choice. The other four codes must stay the same as GetGoodsType for both to
        /// agree.
        /// </summary>
        public static string GetAllGoodsType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "X":
                    type = "All";
                    break;
                case "R":
                    type = "Raw Material";
                    break;
                case "S":
                    type = "Stock in Trade";
                    break;
                case "F":
                    type = "Finished Goods";
                    break;
                case "W":
                    type = "Work in Progress";
                    break;
            }
            return type;
        }

        public static string GetGoodsServiceType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "G":
                    type = "Goods";
                    break;
                case "S":
                    type = "Service";
                    break;
            }
            return type;
        }

        /// <summary>
        /// "O" means "None" here because "N" is already taken for "Name".
        /// </summary>
        public static string GetMoveToType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "O":
                    type = "None";
                    break;
                case "N":
                    type = "Name";
                    break;
                case "Q":
                    type = "Quantity";
                    break;
                case "R":
                    type = "Rate";
                    break;
                case "A":
                    type = "Amount";
                    break;
                case "D":
                    type = "Down";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Only returns the label for a rounding mode and does no rounding. The numbers in each
        /// label show the effect: with "C", 5.35 becomes 6.00; with "F", 5.85 becomes 5.00; with
        /// "R", 5.35 becomes 5.00 and 5.50 becomes 6.00.
        /// </summary>
        public static string GetRoundOffType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "N":
                    type = "No Round Off";
                    break;
                case "C":
                    type = "5.35 or 5.85 = 6.00";
                    break;
                case "F":
                    type = "5.35 or 5.85 = 5.00";
                    break;
                case "R":
                    type = "5.35 = 5.00 but 5.50 or above = 6.00";
                    break;
            }
            return type;
        }

        public static string GetPeriodType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "M":
                    type = "Month";
                    break;
                case "Q":
                    type = "Quarter";
                    break;
                case "H":
                    type = "Half Year";
                    break;
                case "Y":
                    type = "Year";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Returns a .NET custom date format pattern and not a name, so the result can be passed
        /// straight to a DateTime format call.
        /// </summary>
        public static string GetDateFormatType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "D":
                    // The full-date pattern comes from Settings.Global.DateFormatString at call
                    // time. The month and year patterns below are fixed in the code.
                    type = Settings.Global.DateFormatString;
                    break;
                case "M":
                    // "M" puts the two-digit month before the four-digit year; "Y" reverses that
                    // order.
                    type = "MM-yyyy";
                    break;
                case "Y":
                    type = "yyyy-MM";
                    break;
            }
            return type;
        }

        /// <summary>
        /// Each letter names one user type label. "F" is the label that combines the "I" and "R"
        /// names.
        /// </summary>
        public static string GetUserType(string Type)
        {
            string type = "";
            switch (Type)
            {
                case "A":
                    type = "Regular";
                    break;
                case "R":
                    type = "Receipts and Payments";
                    break;
                case "I":
                    type = "Invoice";
                    break;
                case "F":
                    type = "Invoice, Receipts and Payments";
                    break;
                case "M":
                    type = "Inventory Documents";
                    break;
                case "S":
                    type = "Salesman";
                    break;
                case "W":
                    type = "Warehouse";
                    break;
            }
            return type;
        }

    }

    /// <summary>
    /// Holds one party code and its description. The static list gives the full set of choices, and
    /// the two static methods convert a stored code.
    /// </summary>
    public class PartyType
    {
        /// <summary>
        /// The position of each entry is the value GetIndex returns, so adding or reordering
        /// entries changes the indexes a caller gets for stored codes. "Others" uses the empty code
        /// and must stay first, because GetIndex falls back to index 0.
        /// </summary>
        public static List<PartyType> PartyTypes = new List<PartyType>() { new PartyType() { Type = "", Description = "Others" }, 
            new PartyType() { Type = "SEZ", Description = "Special Economic Zone" },
            new PartyType() { Type = "SEZD", Description = "Special Economic Zone Developer" },
            new PartyType() { Type = "DEX", Description = "Deemed Export" },
            new PartyType() { Type = "GOV", Description = "Government" },
            new PartyType() { Type = "ECOM", Description = "e-Commerce Operator" },
            new PartyType() { Type = "RCM", Description = "RCM (Reverse Charge Mechanism)" }};

        public string Type { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Maps each listed code to its DealerType. The default branch sends the empty code, a null
        /// value and any unknown or different-case code to DealerType.Others, which matches the
        /// "Others" entry in PartyTypes.
        /// </summary>
        public static DealerType GetDealerType(string PartyType)
        {
            switch (PartyType)
            {
                case "SEZ":
                    return DealerType.SEZ;
                case "SEZD":
                    return DealerType.SEZ_Developer;
                case "DEX":
                    return DealerType.Deemed_Export;
                case "GOV":
                    return DealerType.Government;
                case "ECOM":
                    return DealerType.ECom;
                case "RCM":
                    return DealerType.RCM;
                default:
                    return DealerType.Others;
            }
        }

        /// <summary>
        /// Scans PartyTypes in order and stops at the first entry whose Type equals the argument
        /// exactly. For example, "GOV" gives 4.
        /// </summary>
        public static int GetIndex(string type)
        {
            // Starting at 0 means a code not in the list, including null, returns the index of
            // "Others" and not an error value such as -1.
            int index = 0;
            for (int i = 0; i < PartyTypes.Count; i++)
            {
                if (PartyTypes[i].Type == type)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }
    }
}
