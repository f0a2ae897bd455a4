/*
 * Shared helpers and data shapes: an upload response, an in-memory line table with fixed columns,
 * an inline arithmetic evaluator, records for machine use, raw materials and machines, and image
 * files stored under a prefix and id. The evaluator strips spaces, replaces bracketed parts with
 * their values one pair at a time, and then evaluates what is left. Images live in the configured
 * images folder, one file per entity prefix and id.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;

namespace Dorleno;

public class FileResponse
{
    public string status { get; set; } = "fail";
    public string message { get; set; } = "";
    public string url { get; set; } = "";
}

public static class ExtendibleType
{
    /// <summary>
    /// NewRow and Renumber rely on these column names; SNO, LOCATION, GOODS and BATCH hold Int32
    /// values, and QUANTITY and AMOUNT hold decimal values.
    /// </summary>
    public static System.Data.DataTable GetTable()
    {
        System.Data.DataTable table = new();
        var column = new System.Data.DataColumn("SNO", typeof(Int32));
        table.Columns.Add(column);
        column = new System.Data.DataColumn("LOCATION", typeof(Int32));
        table.Columns.Add(column);
        column = new System.Data.DataColumn("GOODS", typeof(Int32));
        table.Columns.Add(column);
        column = new System.Data.DataColumn("BATCH", typeof(Int32));
        table.Columns.Add(column);
        column = new System.Data.DataColumn("QUANTITY", typeof(decimal));
        table.Columns.Add(column);
        column = new System.Data.DataColumn("AMOUNT", typeof(decimal));
        table.Columns.Add(column);
        return table;
    }

    /// <summary>
    /// The row is already added to the table when returned, with every column at zero.
    /// </summary>
    public static System.Data.DataRow NewRow(System.Data.DataTable t)
    {
        System.Data.DataRow row = t.NewRow();

        row["SNO"] = 0;
        row["LOCATION"] = 0;
        row["GOODS"] = 0;
        row["BATCH"] = 0;
        row["QUANTITY"] = 0;
        row["AMOUNT"] = 0;

        t.Rows.Add(row);

        return row;
    }

    /// <summary>
    /// Sets SNO from row order, so three rows get 1, 2 and 3 whatever they held before.
    /// </summary>
    public static void Renumber(System.Data.DataTable t)
    {
        for (int i = 0; i < t.Rows.Count; i++)
        {
            t.Rows[i]["SNO"] = i + 1;
        }
    }
}

public class InlineCalculator
{
    public string Equation = "";
    /// <summary>
    /// Used when a bracket's value is written back into the equation; with Decimals 2 it is F2, so
    /// those values are rounded mid-evaluation.
    /// </summary>
    string Format = "F6";
    string ErrorMsg = "Invalid equation !";

    /// <summary>
    /// GetValue splits at the first operator found in this order, not by the usual precedence.
    /// </summary>
    string[] Operators = ["+", "-", "*", "/", "%", "^"];

    public InlineCalculator(string equation, int Decimals = 6)
    {
        Equation = equation;
        Format = "F" + Decimals.ToString();
        Strip();
    }

    public void Strip()
    {
        Equation = Equation.Replace(" ", "");
    }

    /// <summary>
    /// After checking that bracket counts match, each pass takes the first closing bracket and the
    /// last opening bracket before it, evaluates the text between them and splices in the formatted
    /// value. With the default F6, (2+3)*4 becomes 5.000000*4 and then 20. Brackets holding fewer
    /// than two characters, such as () or (5), throw.
    /// </summary>
    public decimal Compute()
    {
        int LeftPos = -1, RightPos = -1;

        if (Equation.Count(c => c == '(') != Equation.Count(c =>c == ')'))
            throw new DorlenoException(ErrorMsg);

        do
        {
            bool Replaced = false;
            for (int i = 0; i < Equation.Length; i++)
            {
                if (Equation[i] == '(')
                    LeftPos = i;
                if ((Equation[i] == ')') && (LeftPos >= 0))
                {
                    RightPos = i;
                    if (RightPos - LeftPos > 2)
                    {
                        decimal value = GetValue(Equation.Substring(LeftPos + 1, RightPos - LeftPos - 1));
                        string left = LeftPos == 0 ? "" : Equation.Substring(0, LeftPos);
                        string right = Equation.Substring(RightPos + 1);
                        Equation = left + value.ToString(Format) + right;
                        Replaced = true;
                        break;
                    }
                    else
                        throw new DorlenoException(ErrorMsg);
                }
            }
            // A pass that finds no closable pair while an opening bracket remains, as in )(,
            // throws instead of looping.
            if (!Replaced && (Equation.IndexOf('(') >= 0))
                throw new DorlenoException(ErrorMsg);
        } while ((Equation.IndexOf('(') >= 0) || (Equation.IndexOf(')') >= 0));

        return GetValue(Equation);
    }

    /// <summary>
    /// Performs at most one binary operation. An operator counts only after position 0 and when not
    /// preceded by another operator, so a sign stays with its number: in 5*-3 the minus is skipped
    /// and the result is 5 × -3 = -15. Both sides must parse, so 5+4+3 throws because 4+3 is not a
    /// number.
    /// </summary>
    public decimal GetValue(string Term)
    {
        decimal answer = 0;

        int pos = -1;
        for (int i = 0; i < Operators.Length; i++)
        {
            pos = Term.IndexOf(Operators[i], Math.Min(1, Term.Length));
            while ((pos > 0) && Operators.Contains(Term.Substring(pos - 1, 1)))
                pos = Term.IndexOf(Operators[i], pos + 1);
            if (pos > -1)
                break;
        }

        if ((pos == 0) || (pos == Term.Length))
            throw new DorlenoException(ErrorMsg);

        if (pos == -1)
        {
            if (!decimal.TryParse(Term, out answer))
                throw new DorlenoException(ErrorMsg);
        }
        else
        {
            decimal d1 = 0;
            if (!decimal.TryParse(Term.Substring(0, pos), out d1))
                throw new DorlenoException(ErrorMsg);

            decimal d2 = 0;
            // A trailing operator, as in 5+, leaves an empty right side that fails to parse.
            if (!decimal.TryParse(Term.Substring(pos + 1), out d2))
                throw new DorlenoException(ErrorMsg);

            switch (Term.Substring(pos, 1))
            {
                case "+":
                    answer = d1 + d2;
                    break;
                case "-":
                    answer = d1 - d2;
                    break;
                case "*":
                    answer = d1 * d2;
                    break;
                case "/":
                    answer = d1 / d2;
                    break;
                // Percent of a value: 560%12.5 gives 560 × 12.5 / 100 = 70.
                case "%":
                    answer = d1 * d2 / 100;
                    break;
                case "^":
                    // Computed in double, so precision is lost, and a NaN or a result beyond the
                    // decimal range throws OverflowException.
                    answer = (decimal)Math.Pow((double)d1, (double)d2);
                    break;
            }
        }

        return answer;
    }
}

public class MachineUse()
{
    public int Id { get; set; } 
    public string ProductionOrder { get; set; } 
    public string Machine { get; set; } 
    public string Foreman { get; set; } 
    public string Start { get; set; } 
    public string Stop { get; set; } 
    public decimal IQuantity { get; set; } 
    public decimal Quantity { get; set; } 
    public int StartMinute { get; set; }
    public int StopMinute { get; set; }
    public string Color { get; set; } 
    public string Reason { get; set; } 
    public string Date { get; set; }
    public string Minutes { get; set; }
    public string Duration { get; set; }
}

public class RawMaterial()
{
    public int Goods { get; set; }
    public string GoodsName { get; set; }
    public int Batch { get; set; }
    public string BatchName { get; set; }
    public string InOut { get; set; }
    public string Scrap { get; set; }
    public string Unit { get; set; }
    public decimal Quantity { get; set; }
    public decimal Rate { get; set; }
    public decimal Amount { get; set; }
}

public class Machine()
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Sequence { get; set; }
    public int Minutes { get; set; } = 0;
    public int Allocated { get; set; } = 0;
    /// <summary>
    /// For example, 135 minutes gives "135 mins ( 0002 : 15 )"; zero or negative minutes give an
    /// empty string.
    /// </summary>
    public string Duration
    {
        get
        {
            string value = "";
            if (Minutes > 0)
            {
                var hours = (int)Math.Floor((double)Minutes / 60);
                var mins = Minutes % 60;
                value = Minutes.ToString() + " mins ( " + hours.ToString().PadLeft(4, '0') + " : " 
                    + mins.ToString().PadLeft(2, '0') + " )";
            }
            return value;
        }
    }
}

public static class ImageHelper
{
    public static string GetImagePrefix(ImageEntity imageEntity)
    {
        return imageEntity.ToString()[..1];
    }

    public static void CheckImagesPath()
    {
        if (!Directory.Exists(Settings.Global.ImagesPath))
            Directory.CreateDirectory(Settings.Global.ImagesPath);
    }

    /// <summary>
    /// Deletes each file named prefix plus id with any extension, then copies FullPath in under
    /// that name, keeping its extension; an empty FullPath only removes the image. Errors are shown
    /// to the user and return false.
    /// </summary>
    public static bool SaveImageFile(ImageEntity imageEntity, int Id, string FullPath)
    {
        bool result = false;
        try
        {
            CheckImagesPath();

            string prefix = GetImagePrefix(imageEntity);
            string pattern = prefix + Id.ToString();
            // The dot in the pattern must follow the id, which keeps ids such as 4 and 42 apart.
            foreach (string filename in Directory.EnumerateFiles(Settings.Global.ImagesPath, pattern + ".*"))
                File.Delete(filename);

            if (!string.IsNullOrEmpty(FullPath))
            {
                string FileName = Settings.Global.ImagesPath + "\\" + prefix + Id.ToString() + new FileInfo(FullPath).Extension;
                File.Copy(FullPath, FileName);
            }

            result = true;
        }
        catch (Exception ex)
        {
            result = false;
            ExceptionMessage.ShowError(ex, "Error");
        }
        return result;
    }

    /// <summary>
    /// Returns the first file for this prefix and id, or an empty string when none exists or
    /// listing fails.
    /// </summary>
    public static string GetImageFile(ImageEntity imageEntity, int Id)
    {
        string result = "";

        try
        {
            CheckImagesPath();

            string prefix = GetImagePrefix(imageEntity);
            string pattern = prefix + Id.ToString();
            var files = Directory.EnumerateFiles(Settings.Global.ImagesPath, pattern + ".*");
            if(files.Count()>0)
                result = files.First();

        }
        catch (Exception ex)
        {
            result = "";
            ExceptionMessage.ShowError(ex, "Error");
        }
        return result;
    }
}
