/*
 * Declares why a grid redraws and which redraw action follows.
 */
namespace Dorleno
{
    public enum DGridRedrawReason { New, Refresh, Delete, Search }
    public enum DGridRedrawAction { Redraw, Reset, DoNothing}
}
