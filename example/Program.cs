using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BinEditor;

namespace BinEditorExample
{
    /// <summary>
    /// Example host: opens the file named on the command line in a BinASCIIGrid and writes one
    /// console line for each event the control raises.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            BinASCIIGrid grid = new BinASCIIGrid();
            grid.OnSetCellText += c => Console.WriteLine("OnSetCellText: " + c.Text);
            grid.OnCellRightClick += c => Console.WriteLine("OnCellRightClick: " + (c == null ? "no cell" : c.Text));
            grid.OnScrollMove += address => Console.WriteLine("OnScrollMove: 0x" + address.ToString("X"));
            grid.OnChangeColumnCount += g => Console.WriteLine("OnChangeColumnCount");
            grid.OnCopyCells = () => Console.WriteLine("OnCopyCells: " + BitConverter.ToString(grid.SELECTED));
            grid.OnOwerriteCells = () => Console.WriteLine("OnOwerriteCells: " + BitConverter.ToString(grid.SELECTED));
            grid.OnInsertCells = () => Console.WriteLine("OnInsertCells: " + BitConverter.ToString(grid.SELECTED));
            grid.OnRemoveCells = () => Console.WriteLine("OnRemoveCells: " + BitConverter.ToString(grid.SELECTED));

            // The default 16 px cell is too narrow for two hex digits.
            grid.CellSize = new Size(24, 20);
            grid.RedrawBinAscciiGrid();

            try
            {
                byte[] bytes = File.ReadAllBytes(args[0]);
                grid.AddBytes(Array.ConvertAll(bytes, b => (char)b), bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("No file loaded (" + e.Message + "); the grid is empty.");
            }

            Form form = new Form();
            form.Text = "BinEditor example";
            // The scroll bar sits right of the text column, outside the control's own width.
            form.ClientSize = new Size(grid.Width + SystemInformation.VerticalScrollBarWidth, grid.Height);
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            Application.Run(form);
        }
    }
}
