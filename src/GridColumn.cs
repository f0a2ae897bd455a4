/*
 * Declares the delegate and enum types that grid columns use as hooks. The coerce delegates take
 * the edited value and a null flag by ref, so a handler can change the value or mark it null in
 * place, while the string variant returns the new text instead.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    #region EditCoerce
    public delegate void DGridCoerceDateTime(ref DateTime Input, ref bool IsNull);
    public delegate void DGridCoerceDecimal(ref decimal Input, ref bool IsNull);
    public delegate void DGridCoerceInteger(ref int Input, ref bool IsNull);
    public delegate string DGridCoerceString(string Input);

    #endregion

    #region ProcessData
    /// <summary>
    /// EditType defaults to NumberBox when a caller omits it.
    /// </summary>
    public delegate bool DGridProcessData(DGrid Grid, DGridEditBoxType EditType = DGridEditBoxType.NumberBox);
    public delegate bool DGridProcessCheckBoxData(DGridColumn Column);
    public delegate bool DGridProcessIconData(DGridColumn Column);
    #endregion

    public enum DGridColumnType { TextBox, CheckBox, DatePickerBox, ImageBox, PathBox, IconBox };
    public enum DGridDataType { Char, String, Integer, Decimal, DateTime }
    public enum DGridEditBoxType { TextBox, NumberBox, ComboBox }
    public delegate DGridRowColor DGridGetRowColor(object o, DGridColumn c);
    public delegate bool DGridGetBool(string Input);
    public delegate bool DGridIsHiddenCell(DataRow Row, DGridColumn Column);

}
