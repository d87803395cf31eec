/*
 * Checks Grid on its own: Build makes a 100x100 grid of 4 columns with 20x20 cells, each cell's
 * text being its index. The tests cover when the vertical scroll bar may show, how scrolling and
 * ROW_OFFSET change which cell a point hits, and adding, replacing, walking and removing rows and
 * cells.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BinEditor;
using Xunit;

namespace BinEditor.Tests
{
    public class GridTests
    {
        static Grid Build(int rows)
        {
            Grid g = new Grid();
            g.CellSize = new Size(20, 20);
            g.ColumnCount = 4;
            g.FontName = "Arial";
            g.Size = new Size(100, 100);
            for (int i = 0; i < rows; i++)
            {
                Row r = g.AddRow();
                for (int j = 0; j < 4; j++)
                    r.AddCell(new Cell(r) { Text = (i * 4 + j).ToString() });
            }
            return g;
        }

        [Fact]
        public void ScrollsItsRowsWhenTheyDoNotFit()
        {
            // Ten rows make 200 px in a 100 px grid, so the bar can show and its Maximum is the
            // full 200; point (30, 45) hits column 30 / 20 = 1, row 45 / 20 = 2.
            Grid g = Build(10);
            using (Form f = Host.Show(g))
            {
                VScrollBarEx bar = Host.Part<VScrollBarEx>(g, "vScrollBar");
                Assert.False(bar.Visible);
                g.VisibleVScrollBar = true;
                Assert.True(bar.Visible);
                Assert.Equal(200, bar.Maximum);
                Assert.Same(g.rowList[2].GetCell(1), g.GetCellFromPoint(new Point(30, 45)));

                // Row 5 spans 100 to 120 px, so scrolling 20 px puts its bottom at the view's
                // bottom, and the same point now hits row 3.
                g.EnsureVisible(g.rowList[5]);
                Assert.Equal(20, bar.Value);
                Assert.Same(g.rowList[3].GetCell(1), g.GetCellFromPoint(new Point(30, 45)));
                g.EnsureVisible(g.rowList[0]);
                Assert.Equal(0, bar.Value);
                // At 45 px, not a whole number of rows, the centre from GetCellRect still hits the
                // same cell, so the two stay in step at partial offsets.
                bar.Value = 45;
                Cell c = g.rowList[3].GetCell(1);
                Assert.Same(c, g.GetCellFromPoint(Host.Center(g, c)));
                f.Refresh();
            }
        }

        [Fact]
        public void KeepsTheScrollBarHiddenWhenRowsFit()
        {
            Grid g = Build(3);
            using (Host.Show(g))
            {
                // Three rows take only 60 px, so the request to show the bar is refused.
                g.VisibleVScrollBar = true;
                Assert.False(g.VisibleVScrollBar);
                Assert.False(Host.Part<VScrollBarEx>(g, "vScrollBar").Visible);
                // An offset of one row makes the top-left point hit row 1.
                g.ROW_OFFSET = 1;
                Assert.Same(g.rowList[1].GetCell(0), g.GetCellFromPoint(new Point(5, 5)));
            }
        }

        [Fact]
        public void RowsAreAddedRemovedAndWalked()
        {
            Grid g = Build(3);
            Row first = g.rowList[0], last = g.rowList[2];
            // At either end GetNextObject and GetPrevObject return the same row instead of null.
            Assert.Same(last, g.rowList.GetNextObject(last));
            Assert.Same(first, g.rowList.GetPrevObject(first));
            Assert.Same(last, g.rowList.GetNextObject(g.rowList[1]));
            Assert.Null(first.GetCell(4));

            Cell old = first.GetCell(1), cell = new Cell(null);
            // ReplaceCell keeps the cell count at 4 and sets the new cell's row, which was null.
            first.ReplaceCell(old, cell);
            Assert.Same(cell, first.GetCell(1));
            Assert.Same(first, cell.row);
            Assert.Equal(4, first.cellList.Count);

            // Deleting row 7 of 3 does not throw, and the next deletion still removes row 1.
            g.DeleteRow(7);
            g.DeleteRow(1);
            Assert.Same(last, g.rowList[1]);
            // SetRowCount grows to 5, then shrinks to 1 and keeps the first row.
            g.SetRowCount(5);
            Assert.Equal(5, g.rowList.Count);
            g.SetRowCount(1);
            Assert.Same(first, g.rowList[0]);
            g.ClearRows();
            Assert.Empty(g.rowList);
        }
    }
}
