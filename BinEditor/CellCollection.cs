/*
 * A plain list of cells with no added members; a row keeps its cells in it in column order.
 */
using System.Collections.Generic;

namespace BinEditor
{
    public class CellCollection:List<Cell>
    {
    }
}
