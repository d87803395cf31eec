/*
 * Drives a BinASCIIGrid on a shown form with simulated clicks and key presses, then checks its
 * byte buffer against the text of its hex, text and address column grids. The constructor gives
 * every test 24x20 cells and reaches the private column grids and scroll bar by field name through
 * Host.Part, so assertions read cell text rather than pixels. The index helpers map byte i to row
 * i / 16, column i % 16, which matches buffer addresses only with 16 columns and an unscrolled
 * view. xUnit builds a new instance for each test, and Dispose closes that test's form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BinEditor;
using Xunit;

namespace BinEditor.Tests
{
    public class BinASCIIGridTests : IDisposable
    {
        readonly BinASCIIGrid grid = new BinASCIIGrid();
        readonly Form form;
        readonly Grid bin, ascii, address;
        readonly VScrollBarEx bar;

        public BinASCIIGridTests()
        {
            // The widths asserted in LayoutPutsColumnsSideBySide, such as 24 * 16 for the hex
            // column, follow from this cell width.
            grid.CellSize = new Size(24, 20);
            grid.RedrawBinAscciiGrid();
            form = Host.Show(grid);
            // These are private field names; if one is renamed, GetField returns null and the
            // constructor throws NullReferenceException.
            bin = Host.Part<Grid>(grid, "BinGrid");
            ascii = Host.Part<Grid>(grid, "ASCIIGrid");
            address = Host.Part<Grid>(grid, "addressGrid");
            bar = Host.Part<VScrollBarEx>(grid, "vScrollBar");
        }

        public void Dispose()
        {
            form.Dispose();
        }

        void Load(int count)
        {
            // Byte i holds i & 0xFF, so index 0x21 holds 0x21 and shows "21" and "!", which is
            // what the value assertions rely on.
            grid.AddBytes(Enumerable.Range(0, count).Select(i => (char)(i & 0xFF)).ToArray(), count);
            // Lets queued window messages run before the test reads cell text.
            Application.DoEvents();
        }

        /// <summary>
        /// Reads visible rows, not buffer addresses: index 0x25 is row 2, column 5, and after
        /// scrolling that cell shows a different address.
        /// </summary>
        Cell Hex(int i) { return bin.rowList[i / 16].cellList[i % 16]; }
        Cell Text(int i) { return ascii.rowList[i / 16].cellList[i % 16]; }
        string Address(int row) { return address.rowList[row].cellList[0].Text; }
        /// <summary>
        /// Scans 20 rows of 16, so index 319 is the last cell checked, and the hex grid must have
        /// at least 20 rows.
        /// </summary>
        int[] SelectedCells() { return Enumerable.Range(0, 16 * 20).Where(i => Hex(i).Selected).ToArray(); }

        [Fact]
        public void AddBytesShowsHexTextAndAddresses()
        {
            Load(40);
            // The count argument is 1, so only 'z' is appended and 'y' is dropped, giving 41
            // bytes.
            grid.AddBytes(new[] { 'z', 'y' }, 1);
            Assert.Equal(41, grid.Count);
            Assert.Equal("21", Hex(0x21).Text);
            Assert.Equal("!", Text(0x21).Text);
            Assert.Equal("7A", Hex(40).Text);
            // Cells past the data are blank, yet GetCellValueB(41) returns 0xFF rather than
            // throwing.
            Assert.Equal("", Hex(41).Text);
            // Addresses are hex without zero padding: row 1 starts at 16, shown as "0x10".
            Assert.Equal(new[] { "0x0", "0x10", "0x20" }, new[] { Address(0), Address(1), Address(2) });
            Assert.Equal(0x21, grid.GetCellValueB(0x21));
            Assert.Equal('z', grid.GetCellValue(40));
            Assert.Equal(0xFF, grid.GetCellValueB(41));
        }

        [Fact]
        public void SetCellValueStoresAndGrowsWithFF()
        {
            Load(40);
            grid.SetCellValue(3, 'z');
            // Index 44 lies past the 40 loaded bytes, so the buffer grows to 45 and bytes 40 to 43
            // are filled with 0xFF.
            grid.SetCellValue(44, '\x01');
            Assert.Equal("7A", Hex(3).Text);
            Assert.Equal("z", Text(3).Text);
            Assert.Equal(45, grid.Count);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1 }, Enumerable.Range(40, 5).Select(grid.GetCellValueB));
            Assert.Equal("FF", Hex(41).Text);
            Assert.Equal("01", Hex(44).Text);
        }

        [Fact]
        public void TypingTwoHexDigitsStoresTheByteAndMovesOn()
        {
            Load(40);
            var set = new List<Cell>();
            grid.OnSetCellText += set.Add;
            Host.Click(bin, Hex(5));
            // A then 7 complete one byte, 0xA7; the selection then moves to index 6, whose byte
            // value 6 is what SELECTED returns.
            Host.Keys(bin, Keys.A, Keys.D7);
            Assert.Equal(0xA7, grid.GetCellValueB(5));
            Assert.Equal("A7", Hex(5).Text);
            Assert.Equal("\u00A7", Text(5).Text);
            Assert.Equal(6, bin.GetFirstSelectedAddress());
            Assert.Equal(new byte[] { 6 }, grid.SELECTED);
            // After Enter only cell 5 has been reported and byte 6 keeps its value, so Enter with
            // no digit typed stores nothing.
            Host.Keys(bin, Keys.Enter);
            Assert.Equal(new[] { Hex(5) }, set);
            Assert.Equal(6, grid.GetCellValueB(6));
        }

        [Fact]
        public void OneDigitIsPaddedOnEnterOrEscapeAndOtherKeysAreIgnored()
        {
            Load(40);
            Host.Click(bin, Hex(7));
            // G and Space are not hex digits and are ignored; the lone C is padded to 0x0C when
            // Enter is pressed.
            Host.Keys(bin, Keys.G, Keys.Space, Keys.C, Keys.Enter);
            Assert.Equal(0x0C, grid.GetCellValueB(7));
            Assert.Equal("0C", Hex(7).Text);
            Host.Click(bin, Hex(8));
            // Escape also commits a lone digit, storing 0x01 rather than discarding it.
            Host.Keys(bin, Keys.D1, Keys.Escape);
            Assert.Equal(0x01, grid.GetCellValueB(8));

            // Past the end of the data a click selects nothing and typing stores nothing.
            Host.Click(bin, Hex(45));
            Host.Keys(bin, Keys.D2, Keys.D2);
            // The click at 45 left the earlier selection at 8, and the typed digits did not grow
            // the buffer the way SetCellValue does.
            Assert.Equal(8, bin.GetFirstSelectedAddress());
            Assert.Equal(40, grid.Count);
        }

        [Fact]
        public void TypingTheLastByteClearsTheSelection()
        {
            Load(40);
            Host.Click(bin, Hex(39));
            // Byte 39 is the last one, so after storing 0xEE there is no next cell to move to;
            // SELECTED becomes null and the buffer stays at 40 bytes.
            Host.Keys(bin, Keys.E, Keys.E);
            Assert.Equal(0xEE, grid.GetCellValueB(39));
            Assert.Null(grid.SELECTED);
            Assert.Equal(40, grid.Count);
        }

        [Fact]
        public void DragSelectsInGridOrderAndHotkeysReachTheHost()
        {
            Load(64);
            var calls = new List<string>();
            grid.OnCopyCells = () => calls.Add("copy " + grid.SELECTED.Length);
            grid.OnOwerriteCells = () => calls.Add("overwrite");
            grid.OnInsertCells = () => calls.Add("insert");
            grid.OnRemoveCells = () => calls.Add("remove");
            // With nothing selected, Ctrl+C reaches none of the host callbacks.
            Host.Keys(bin, Keys.Control | Keys.C);
            Assert.Empty(calls);

            // The drag runs backwards from 20 over 12 to 5, yet the selection comes out as 5 to 20
            // in ascending order, 16 bytes.
            Host.Mouse(bin, Host.Center(bin, Hex(20)), "OnMouseDown", MouseButtons.Left);
            Host.Mouse(bin, Host.Center(bin, Hex(12)), "OnMouseMove", MouseButtons.Left);
            Host.Mouse(bin, Host.Center(bin, Hex(5)), "OnMouseUp", MouseButtons.Left);
            Assert.Equal(Enumerable.Range(5, 16).Select(i => (byte)i), grid.SELECTED);
            Assert.Equal(5, bin.GetFirstSelectedAddress());
            Assert.Equal(Enumerable.Range(5, 16), SelectedCells());

            Host.Keys(bin, Keys.Control | Keys.C, Keys.Control | Keys.V, Keys.Control | Keys.I, Keys.Control | Keys.K);
            Assert.Equal(new[] { "copy 16", "overwrite", "insert", "remove" }, calls);

            // SetSelected takes a start and a length: 30 and 4 select indexes 30 to 33.
            bin.SetSelected(30, 4);
            Assert.Equal(new byte[] { 30, 31, 32, 33 }, grid.SELECTED);
            Assert.Equal(Enumerable.Range(30, 4), SelectedCells());
        }

        [Fact]
        public void RightClickReportsTheCellUnderThePointer()
        {
            Load(40);
            var clicked = new List<Cell>();
            grid.OnCellRightClick += clicked.Add;
            Host.Click(bin, Hex(3), MouseButtons.Right);
            // The release falls half a row below the last row, where no cell exists, so the second
            // report is null.
            Host.Mouse(bin, new Point(5, bin.rowList.Count * 20 + 10), "OnMouseUp", MouseButtons.Right);
            Assert.Equal(new[] { Hex(3), null }, clicked);
        }

        [Fact]
        public void ScrollingRefillsRowsAndMovesTheSelection()
        {
            // 1000 bytes need 63 rows of 16, more than fit, so the scroll bar appears.
            Load(1000);
            Assert.True(bar.Visible);
            Host.Click(bin, Hex(0x25));
            var moved = new List<int>();
            grid.OnScrollMove += moved.Add;

            // With 20 px rows, 45 px scrolls two whole rows, so the top row starts at 0x20 and the
            // selected byte 0x25 shows at visible index 5.
            bar.Value = 45;
            Assert.Equal("20", Hex(0).Text);
            Assert.Equal("0x20", Address(0));
            Assert.Equal(new[] { 5 }, SelectedCells());

            // 200 px is 10 rows, so the top row starts at 0xA0; each move reports the new top
            // address, and byte 0x25 stays selected although no visible cell shows it.
            bar.Value = 200;
            Assert.Equal(new[] { 0x20, 0xA0 }, moved);
            Assert.Equal("A0", Hex(0).Text);
            Assert.Empty(SelectedCells());
            Assert.Equal(0x25, bin.GetFirstSelectedAddress());

            // The hidden selection now lies past the end of the data: typing there stores nothing.
            Host.Click(bin, Hex(319));
            // Maximum - LargeChange + 1 is the largest value a user can scroll a WinForms scroll
            // bar to; there the last visible cell lies past byte 999, as its empty text shows.
            bar.Value = bar.Maximum - bar.LargeChange + 1;
            var set = new List<Cell>();
            grid.OnSetCellText += set.Add;
            Host.Keys(bin, Keys.A, Keys.B);
            Assert.Empty(set);
            Assert.Equal(1000, grid.Count);
            Assert.Equal("", Hex(319).Text);
        }

        [Fact]
        public void LayoutPutsColumnsSideBySide()
        {
            Panel hexPanel = Host.Part<Panel>(grid, "panel1"), textPanel = Host.Part<Panel>(grid, "panel2");
            // The address panel, the hex panel and the text panel sit 3 px apart, and the scroll
            // bar touches the text panel; GRID_SIZE adds 50 to the two column widths, 384 + 128.
            Assert.Equal(address.Parent.Right + 3, hexPanel.Left);
            Assert.Equal(new Size(24 * 16, 8 * 16), new Size(hexPanel.Width, textPanel.Width));
            Assert.Equal(hexPanel.Right + 3, textPanel.Left);
            Assert.Equal(textPanel.Right, bar.Left);
            Assert.Equal(24 * 16 + 8 * 16 + 50, grid.GRID_SIZE.Width);

            var changed = new List<IGridEvents>();
            grid.OnChangeColumnCount += changed.Add;
            // Changing the column count raises OnChangeColumnCount once, with the grid itself as
            // argument, and narrows the hex panel to 8 * 24 = 192.
            grid.ColumnCount = 8;
            Assert.Equal(new IGridEvents[] { grid }, changed);
            Assert.Equal(8 * 24, hexPanel.Width);
            Load(20);
            Assert.Equal("0x8", Address(1));
            Assert.Equal("08", bin.rowList[1].cellList[0].Text);
            Host.Click(bin, bin.rowList[0].cellList[7]);
            // Typing into index 7, the last cell of row 0, moves the selection to index 8, the
            // first cell of the next row.
            Host.Keys(bin, Keys.D1, Keys.D2);
            Assert.Equal(8, bin.GetFirstSelectedAddress());
            grid.ColumnCount = 32;
            // At 32 columns index 19 (0x13) sits in row 0, so the rows were refilled from the
            // buffer; ClearAll and 16 columns restore the layout later assertions expect.
            Assert.Equal("13", bin.rowList[0].cellList[19].Text);
            grid.ClearAll();
            grid.ColumnCount = 16;

            grid.Height = 208;
            // 208 / 20 = 10 visible rows, plus 2, so the row count follows the control height.
            Assert.Equal(208 / 20 + 2, bin.rowList.Count);
            Assert.Equal(208, bin.Height);
            Load(400);
            Assert.True(grid.VisibleVScrollBar);
            Assert.Equal(208 - 1, bar.Height);
            grid.CellSize = new Size(24, 10);
            // The 10 px rows give 208 / 10 + 2 = 22 rows, so unscrolled row 20 exists and starts
            // at 20 * 16 = 0x140 of the 416 bytes.
            Load(16);
            Assert.Equal("0x140", Address(20));
            grid.LockUpdates = true;
            // LockUpdates set on the control reaches all three column grids.
            Assert.True(bin.LockUpdates && ascii.LockUpdates && address.LockUpdates);
        }

        [Fact]
        public void ClearAllEmptiesBufferViewScrollAndSelection()
        {
            Load(1000);
            Host.Click(bin, Hex(3));
            Host.Keys(bin, Keys.D4);
            bar.Value = 100;
            // ClearAll is checked after an edit, a scroll and a selection, and resets all of them,
            // not only the byte count.
            grid.ClearAll();
            Assert.Equal(0, grid.Count);
            Assert.Equal("", Hex(0).Text);
            Assert.Equal("0x0", Address(0));
            Assert.Equal(0, bar.Value);
            Assert.Null(grid.SELECTED);
            Assert.Empty(SelectedCells());
        }
    }
}
