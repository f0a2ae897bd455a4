/*
 * Declares grid callback types: menu actions, after-paint and data hooks, key handlers that return
 * bool, and row filters over objects or data rows.
 */
namespace Dorleno
{
    public delegate void DGridAction(string MenuName, DGrid dGrid);
    public delegate void DGridAfterPaintAction(DGrid Grid);
    public delegate void DGridDataAction(DGrid Grid);
    public delegate bool DGridProcessKey(DGrid Grid, System.Windows.Input.Key Key);

    public delegate bool DGridIsDesiredRow(object o);
    public delegate bool DGridIsHiddenRow(System.Data.DataRow Row);

}
