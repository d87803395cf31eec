/*
 * Callback type the grid uses to report a single cell, for right-clicks and completed text entry.
 */
namespace BinEditor
{
	public delegate void OnCellNotify(Cell c);
}
