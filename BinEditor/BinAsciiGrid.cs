/*
 * Implements a hex-editor style control that shows a byte buffer in three side-by-side Grid
 * controls: an address column, an editable byte grid and a read-only character grid, with one
 * shared vertical scroll bar. All bytes live in the mBytes list, while the grids hold only a
 * window of rows that FillRows rewrites from mBytes, starting at the address of the first visible
 * cell. Scrolling turns the scroll bar's pixel value into that start address. Resizing or a new
 * cell size rebuilds the rows with SetGridCount before refilling. Edits typed into a byte cell
 * come back through ChangeBinCellText, which stores the parsed byte with SetCellValue and updates
 * the linked character cell; layout work is wrapped in LockUpdates so the grids are not repainted
 * half-built.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace BinEditor
{
    /// <summary>
    /// This component is show two grids in same columns line for bin grid and ascii grid.
    /// </summary>
    public class BinASCIIGrid : UserControl , IGridEvents

    {
        #region members
        /// <summary>
        /// Sixteen columns; the constructor also builds its first rows from this value (16 * 25 =
        /// 400 cells).
        /// </summary>
        private const int DEFAULT_COLUMN_COUNT = 0x10;

        #endregion


        /// <summary>
        /// Editable grid of byte cells; SetGridCount gives each cell a BinTag that links it to the
        /// matching character cell and holds its address.
        /// </summary>
        Grid BinGrid;
        Panel panel3;
        Panel panel2;
        Panel panel1;
        /// <summary>
        /// Shared scroll bar whose value is in pixels; it is turned into a row by dividing by the
        /// cell height.
        /// </summary>
        VScrollBarEx vScrollBar;
        /// <summary>
        /// Read-only grid that mirrors BinGrid cell for cell and is filled from the same bytes.
        /// </summary>
        Grid ASCIIGrid;
        /// <summary>
        /// Single-column grid whose cells carry the 0x address of the first byte in each row.
        /// </summary>
        Grid addressGrid;

        #region events
        /// <summary>
        /// Raised by ChangeCellCount after the panels have been resized and laid out.
        /// </summary>
        public event OnChangeGridState OnChangeColumnCount; // allert about change in grid columns count
        public event OnChangeGridState OnChangeCellSize; // allert about change in cell size

        /// <summary>
        /// Raised when BinGrid reports a right click; the cell is passed on unchanged.
        /// </summary>
        public event OnCellNotify OnCellRightClick;
        /// <summary>
        /// Raised from ChangeBinCellText before the edited byte is stored, and not raised for cells
        /// past the end of the data.
        /// </summary>
        public event OnCellNotify OnSetCellText;
        /// <summary>
        /// Receives the address of the first visible cell, always a multiple of ColumnCount, each
        /// time the scroll bar value changes.
        /// </summary>
        public event onBinAsciiGridScrollMove OnScrollMove;

        #endregion


        #region GridAttributes
        /// <summary>
        /// These cell-group delegates are not stored here: each get and set goes straight to the
        /// matching property on BinGrid, so a handler assigned on this control is the one BinGrid
        /// holds.
        /// </summary>
        public GroupCellsChange OnRemoveCells
        {
            get
            {
                return this.BinGrid.OnRemoveCells;
            }
            set
            {
                this.BinGrid.OnRemoveCells = value;
            }
        }
        public GroupCellsChange OnInsertCells
        {
            get
            {
                return this.BinGrid.OnInsertCells;
            }
            set
            {
                this.BinGrid.OnInsertCells = value;
            }
        }
        public GroupCellsChange OnOwerriteCells
        {
            get
            {
                return BinGrid.OnOwerriteCells;
            }
            set
            {
                BinGrid.OnOwerriteCells = value;
            }
        }

        public GroupCellsChange OnCopyCells
        {
            get
            {
                return this.BinGrid.OnCopyCells;
            }
            set
            {
                this.BinGrid.OnCopyCells = value;
            }
        }

        
        /// <summary>
        /// Setup visibility of bin table vertical scroll bar
        /// </summary>
        public bool VisibleVScrollBar
        {
            get
            {
                return bVScrollVisible;
            }
            set
            {
                // The old visibility is read first so the rescan below runs only when the bar goes
                // from shown to hidden; if AdjustScrollbars sets this to false again, the values
                // then match and it does not recurse.
                bool b = vScrollBar.Visible;
                bVScrollVisible = value;
                this.vScrollBar.Visible = value;
                if (!this.vScrollBar.Visible && b != value)
                {
                    AdjustScrollbars();
                }
            }
        }

        /// <summary>
        /// Setup drawing and redrawing of bin table
        /// </summary>
        public bool LockUpdates
        {
            get
            {
                return lockUpdates;
            }
            set
            {
                // The flag gates OnPaint here, and each grid receives the same value so all three
                // stop or resume drawing together.
                this.lockUpdates = value;
                ASCIIGrid.LockUpdates = value;
                BinGrid.LockUpdates = value;
                addressGrid.LockUpdates = value;

            }
        }


        /// <summary>
        /// Setup column count for all grids composered bin table
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return mColumnCount;
            }
            set
            {
                LockUpdates = true;
               
                // Only the count is stored; existing rows keep their cells until SetGridCount
                // rebuilds them, as OnResize and the CellSize setter do.
                mColumnCount = value;

                ASCIIGrid.ColumnCount = value;
                BinGrid.ColumnCount = value;
                // The address column keeps one cell per row whatever the byte column count.
                addressGrid.ColumnCount = 1;

                LockUpdates = false;
            }
        }
        /// <summary>
        /// Get size of all grids
        /// </summary>
        public Size GridSize()
        {
            // Size addition adds widths and heights separately, so both dimensions are totals over
            // the three grids.
            Size ret = BinGrid.GridSize() + ASCIIGrid.GridSize() + addressGrid.GridSize();
            return ret;
        }
        public Size GRID_SIZE
        {
            get
            {
                return this.BinGrid.GRID_SIZE + this.ASCIIGrid.GRID_SIZE + this.addressGrid.GRID_SIZE;
            }
        }

        /// <summary>
        /// Setup size for single cell in all grids
        /// </summary>
        public Size CellSize
        {
            get
            {
                return this.BinGrid.CellSize;
            }
            set
            {
                // With a height of 24 and a 408-pixel control, the rebuild below gets (17 + 2) *
                // 16 = 304 cells; the height must be nonzero for that division.
                LockUpdates = true;
                this.BinGrid.CellSize = value;
                // Only the height follows the new value; character cells stay 8 pixels wide and
                // address cells 50.
                this.ASCIIGrid.CellSize = new Size(8, value.Height);
                this.addressGrid.CellSize = new Size(50, value.Height);
                // Rows are rebuilt for the new height, as a resize does.
                SetGridCount(((Size.Height / value.Height) + 2) * ColumnCount, ColumnCount);
                AdjustScrollbars();
                LockUpdates = false;
            }
        }

        /// <summary>
        /// Get count of cells
        /// </summary>
        public int Count
        {
            get
            {
                // Counts bytes held in mBytes, not grid cells, which only cover the visible
                // window.
                return mBytes.Count;
            }
        }

        /// <summary>
        /// Whatever BinGrid reports as selected, possibly null, which vScrollBar_ValueChanged tests
        /// for.
        /// </summary>
        public byte[] SELECTED
        {
            get
            {
                return this.BinGrid.SELECTED;
            }
        }
        #endregion

        /// <summary>
        /// Clear grid
        /// </summary>
        public void ClearAll()
        {
            // reset selection
            this.BinGrid.ClearSelected();

            // init hidden memory
            mBytes = new ArrayList();

            // reset view
            vScrollBar.Value = 0;
            // mBytes is replaced before the scroll value is reset, so a refill raised by that
            // reset already sees empty data; FillRows(0) then blanks every visible cell and marks
            // it with address -1.
            mFirstAddress2Show = 0;
            FillRows(0);

            // update state
            this.AdjustScrollbars();

            // update state
            this.Refresh();

        }

        #region defaults
        /// <summary>
        /// Background for every byte cell, returned by GetBackColorFromAddress whatever the
        /// address.
        /// </summary>
        Color DEFAULT_COLOR = Color.White;
        private Color ASCIIColor = Color.FloralWhite;
        private Color ADDRESS_COLOR = Color.Silver;
        #endregion

        #region private state variables

        private int LastAddCellAddr = 0;
        /// <summary>
        /// Row building in SetGridCount and UpdateGridCount stops once a row's start address
        /// exceeds this, so with 16 columns at most 626 rows (addresses 0 to 10000) are made.
        /// </summary>
        private int LazyLoadCount = 10000;
        int LastAddr = 0;

        /// <summary>
        /// Pixel maximum for the scroll bar, set by AdjustScrollbars to the data height plus one
        /// cell.
        /// </summary>
        private int VScrollMax = 0;

        /// <summary>
        /// Whole byte buffer, kept as boxed bytes and read back with a (byte) cast.
        /// </summary>
        private ArrayList mBytes = new ArrayList();

        #endregion

        public BinASCIIGrid()
            : base()
        {
            InitializeComponent();
                
            // Double buffering and painting only in WM_PAINT reduce flicker while the child grids
            // refresh.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            
            UpdateStyles();


            // subscribe to events
            this.BinGrid.OnChangeColumnCount += new OnChangeGridState(ChangeCellCount);
            // Right clicks and finished edits in BinGrid are routed back through this control.
            this.BinGrid.OnCellRightClick += new OnCellNotify(this.CellRightClick);
            this.BinGrid.OnSetCellText += new OnCellNotify(this.ChangeBinCellText);

            // Byte cells accept at most two characters from the hex digit set given below.
            this.BinGrid.MaxCellTextLength = 2;
            this.BinGrid.VisibleVScrollBar = false;
            this.BinGrid.IsEditable = true;
            this.BinGrid.IsSelectable = true;
            this.BinGrid.AllowedSigns = "ABCDEFabcdef0123456789".ToCharArray();

            this.ASCIIGrid.VisibleVScrollBar = false;
            this.ASCIIGrid.ShowGrid = false;
            this.ASCIIGrid.IsEditable = false;
            this.ASCIIGrid.IsSelectable = false;

            this.addressGrid.IsEditable = false;
            this.addressGrid.IsSelectable = false;

            // Goes through the ColumnCount setter, which also sets the address grid to one column.
            this.ColumnCount = DEFAULT_COLUMN_COUNT;

            // From here on, each change of the scroll bar value refills the grids from the new
            // first address.
            this.vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);

            VisibleVScrollBar = true;

            // 400 cells at 16 per row gives 25 rows. With no bytes loaded, the AdjustScrollbars
            // call inside hides the scroll bar again, so the width below leaves it out.
            SetGridCount(DEFAULT_COLUMN_COUNT * 25, DEFAULT_COLUMN_COUNT);

            // The width is both grid widths, the two 3-pixel gaps between panels and the address
            // column; ChangeCellCount uses the same formula.
            this.Size = new Size(this.BinGrid.GRID_SIZE.Width + ASCIIGrid.Size.Width + 6 + this.addressGrid.GRID_SIZE.Width +
                (VisibleVScrollBar ? vScrollBar.Width : 0), this.Size.Height);

            this.mFirstAddress2Show = 0;
        }

        /// <summary>
        /// Designer layout with fixed pixel positions; ChangeCellCount later repositions the
        /// panels, and the constructor replaces the address grid's 16 columns with one.
        /// </summary>
        private void InitializeComponent()
        {
            this.addressGrid = new BinEditor.Grid();
            this.ASCIIGrid = new BinEditor.Grid();
            this.vScrollBar = new BinEditor.VScrollBarEx();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.BinGrid = new BinEditor.Grid();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // addressGrid
            // 
            this.addressGrid.AllowedSigns = new char[0];
            this.addressGrid.BackColor = System.Drawing.SystemColors.Control;
            this.addressGrid.CellSize = new System.Drawing.Size(50, 20);
            this.addressGrid.ColumnCount = DEFAULT_COLUMN_COUNT;
            this.addressGrid.FontName = "Arial";
            this.addressGrid.FontStyle = System.Drawing.FontStyle.Regular;
            this.addressGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this.addressGrid.GridOpacity = 100;
            this.addressGrid.IsEditable = false;
            this.addressGrid.IsEdited = false;
            this.addressGrid.IsSelectable = false;
            this.addressGrid.Location = new System.Drawing.Point(0, 0);
            this.addressGrid.LockUpdates = false;
            this.addressGrid.MaxCellTextLength = 0;
            this.addressGrid.Name = "addressGrid";
            this.addressGrid.ROW_OFFSET = 0;
            this.addressGrid.ShowGrid = true;
            this.addressGrid.Size = new System.Drawing.Size(48, 408);
            this.addressGrid.TabIndex = 0;
            this.addressGrid.VisibleVScrollBar = false;
            // 
            // ASCIIGrid
            // 
            this.ASCIIGrid.AllowedSigns = new char[0];
            this.ASCIIGrid.BackColor = System.Drawing.SystemColors.Control;
            this.ASCIIGrid.CellSize = new System.Drawing.Size(8, 20);
            this.ASCIIGrid.ColumnCount = DEFAULT_COLUMN_COUNT;
            this.ASCIIGrid.FontName = "Microsoft Sans Serif";
            this.ASCIIGrid.FontStyle = System.Drawing.FontStyle.Regular;
            this.ASCIIGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this.ASCIIGrid.GridOpacity = 100;
            this.ASCIIGrid.IsEditable = false;
            this.ASCIIGrid.IsEdited = false;
            this.ASCIIGrid.IsSelectable = false;
            this.ASCIIGrid.Location = new System.Drawing.Point(0, 0);
            this.ASCIIGrid.LockUpdates = false;
            this.ASCIIGrid.MaxCellTextLength = 0;
            this.ASCIIGrid.Name = "ASCIIGrid";
            this.ASCIIGrid.ROW_OFFSET = 0;
            this.ASCIIGrid.ShowGrid = true;
            this.ASCIIGrid.Size = new System.Drawing.Size(288, 408);
            this.ASCIIGrid.TabIndex = 0;
            this.ASCIIGrid.VisibleVScrollBar = false;
            // 
            // vScrollBar
            // 
            this.vScrollBar.Location = new System.Drawing.Point(624, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(16, 408);
            this.vScrollBar.TabIndex = 2;
            this.vScrollBar.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.BinGrid);
            this.panel1.Location = new System.Drawing.Point(56, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(280, 408);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.ASCIIGrid);
            this.panel2.Location = new System.Drawing.Point(336, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(288, 408);
            this.panel2.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Silver;
            this.panel3.Controls.Add(this.addressGrid);
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(48, 408);
            this.panel3.TabIndex = 1;
            // 
            // BinGrid
            // 
            this.BinGrid.AllowedSigns = new char[0];
            this.BinGrid.BackColor = System.Drawing.SystemColors.Control;
            this.BinGrid.CellSize = new System.Drawing.Size(16, 20);
            this.BinGrid.ColumnCount = DEFAULT_COLUMN_COUNT;
            this.BinGrid.FontName = "Microsoft Sans Serif";
            this.BinGrid.FontStyle = System.Drawing.FontStyle.Regular;
            this.BinGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this.BinGrid.GridOpacity = 100;
            this.BinGrid.IsEditable = false;
            this.BinGrid.IsEdited = false;
            this.BinGrid.IsSelectable = false;
            this.BinGrid.Location = new System.Drawing.Point(0, 0);
            this.BinGrid.LockUpdates = false;
            this.BinGrid.MaxCellTextLength = 0;
            this.BinGrid.Name = "BinGrid";
            this.BinGrid.ROW_OFFSET = 0;
            this.BinGrid.ShowGrid = true;
            this.BinGrid.Size = new System.Drawing.Size(280, 408);
            this.BinGrid.TabIndex = 0;
            this.BinGrid.VisibleVScrollBar = false;
            // 
            // BinASCIIGrid
            // 
            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.Name = "BinASCIIGrid";
            this.Size = new System.Drawing.Size(640, 408);
            this.Resize += new System.EventHandler(this.OnResize);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Redrawning asci table
        /// </summary>
        public void RedrawBinAscciiGrid()
        {
            // reset size
            ChangeCellCount(BinGrid);
        }

        /// <summary>
        /// Change view of grid depens on cells size
        /// </summary>
        /// <param name="ga"></param>
        private void ChangeCellCount(IGridEvents ga)
        {
                // Fits each panel to its grid's GRID_SIZE width and resizes the whole control to
                // match, with updates locked until the end.
                this.SuspendLayout();
                this.LockUpdates = true;
                // update size


                if (panel1.Size.Width > BinGrid.GRID_SIZE.Width)
                {
                    // Shrinking: panels are narrowed before the control's own Size changes, so if
                    // that raises Resize, OnResize rebuilds rows using the widths already set.
                    panel1.Size = new Size(BinGrid.GRID_SIZE.Width, panel1.Size.Height);
                    BinGrid.Size = panel1.Size;

                    panel2.Size = (this.ASCIIGrid.Size = new Size(this.ASCIIGrid.GRID_SIZE.Width, panel2.Size.Height));

                    this.Size = new Size(BinGrid.GRID_SIZE.Width + ASCIIGrid.Size.Width + 6 + this.addressGrid.GRID_SIZE.Width +
                        (VisibleVScrollBar ? vScrollBar.Width : 0), this.Size.Height);
                        

                }
                else
                {
                    // Growing: the control's Size is set first, using the character grid's current
                    // width, and the panels are widened after.
                    this.Size = new Size(BinGrid.GRID_SIZE.Width + ASCIIGrid.Size.Width + (VisibleVScrollBar ? vScrollBar.Width : 0) + 6 + this.addressGrid.GRID_SIZE.Width, this.Size.Height);

                    panel1.Size = new Size(BinGrid.GRID_SIZE.Width, panel1.Size.Height);
                    BinGrid.Size = panel1.Size;

                    panel2.Size = (this.ASCIIGrid.Size = new Size(this.ASCIIGrid.GRID_SIZE.Width, panel2.Size.Height));

                }


            panel3.Left = 0;
                                 
            // Panels sit left to right with 3-pixel gaps, which make up the 6 extra pixels in the
            // width formulas.
            panel1.Left = panel3.Right + 3;

            panel2.Left = panel1.Right + 3;

            // 6 - width of vertical lines

            vScrollBar.Left = panel2.Right;


             // Listeners hear of the change only after layout is complete.
             if (this.OnChangeColumnCount != null)
                OnChangeColumnCount(this);

            this.ResumeLayout();
            this.LockUpdates = false;
            
        }

        /// <summary>
        /// Notify about right click on cell
        /// </summary>
        private void CellRightClick(Cell c)
        {
            if (OnCellRightClick != null)
                OnCellRightClick(c);
        }

        /// <summary>
        /// Get first address in grid memory
        /// </summary>
        private int GetFirstAddress(Cell[] ct)
        {
            // Returns the first Tag that is set and not -1, read as a boxed int; if no cell has
            // such a tag the result is 0.
            foreach (Cell c in ct)
            {
                if (c.Tag != null && (int)c.Tag != -1)
                    return (int)c.Tag;
            }
            return 0;
        }
        /// <summary>
        /// Change bin cell
        /// </summary>
        private void ChangeBinCellText(Cell c)
        {
            // A cell past the end of the data (ADDRESS -1) stores nothing, raises nothing and is
            // blanked again.
            if (((BinTag)c.Tag).ADDRESS == -1)
            {
                c.Text = "";
                return;
            }

            if (OnSetCellText != null)
                OnSetCellText(c);

            // When the edited address is at or past the end of mBytes, BinGrid's selection is
            // cleared before the byte is stored.
            if (((BinTag)c.Tag).ADDRESS >= mBytes.Count)
                this.BinGrid.ClearSelected();

            // Empty text leaves the stored byte as it was. Otherwise the first byte from
            // Utility.Text2Binary goes as text to the linked character cell (the BinTag CELL) and
            // into mBytes, where SetCellValue pads any gap with 0xFF.
            if (c.Text != null && c.Text != "")
            {
                ((BinTag)c.Tag).CELL.Text = Utility.HexText2Show(Utility.Text2Binary(c.Text)[0]);
                SetCellValue(((BinTag)c.Tag).ADDRESS, Utility.Text2Binary(c.Text)[0]);
            }



        }
        /// <summary>
        /// Holds the requested scroll bar visibility; the VisibleVScrollBar getter returns this
        /// rather than the bar's own Visible.
        /// </summary>
        protected bool bVScrollVisible = false;

        #region public override

        /// <summary>
        /// When true, OnPaint skips refreshing the grids; set through the LockUpdates property.
        /// </summary>
        bool lockUpdates = false;

        /// <summary>
        /// Drawing bin table
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {

            if (!lockUpdates)
            {
                this.SuspendLayout();

                Rectangle r = this.ClientRectangle;
                if (VisibleVScrollBar)
                    r.Width -= vScrollBar.Width;

                // Every grid is drawn from its first row, since scrolling works by refilling rows
                // rather than by offsets.
                addressGrid.ROW_OFFSET = ASCIIGrid.ROW_OFFSET = BinGrid.ROW_OFFSET = 0;
                pe.Graphics.SetClip(r);

                addressGrid.Refresh();
                BinGrid.Refresh();
                ASCIIGrid.Refresh();

                this.ResumeLayout();
            }
            // The base painting runs even while updates are locked.
            base.OnPaint(pe);
        }
        #endregion


        /// <summary>
        /// Appends rows for count more cells after the existing rows without clearing them; unlike
        /// SetGridCount its cells get no BinTag and its address cells start blank.
        /// </summary>
        public void UpdateGridCount(int count)
        {
            // This local hides the ColumnCount property and reads BinGrid's own count.
            int ColumnCount = BinGrid.ColumnCount;
            LastAddr += count;

            for (int g = 0; g < count; g += ColumnCount)
            {
                // g counts from 0 here, not from the existing rows, so the LazyLoadCount limit
                // applies to this batch alone.
                if (g > LazyLoadCount)
                    break;

                LastAddCellAddr = g;

                int i;


                Row BinGridRow = BinGrid.AddRow();
                Row ASCIIGridRow = ASCIIGrid.AddRow();
                Row AddressColumnLine = addressGrid.AddRow();

                Cell addressCell = new Cell(AddressColumnLine);
                addressCell.Text = "";
                addressCell.BackColor = ADDRESS_COLOR;

                AddressColumnLine.AddCell(addressCell);

                for (i = 0; i < ColumnCount; i++)
                {
                    Cell BinGridCell = new Cell(BinGridRow);
                    Cell ASCIIGridCell = new Cell(ASCIIGridRow);

                    BinGridCell.Text = "";
                    ASCIIGridCell.Text = "";

                    BinGridCell.BackColor = GetBackColorFromAddress(g + i);
                    ASCIIGridCell.BackColor = ASCIIColor;

                    BinGridRow.AddCell(BinGridCell);
                    ASCIIGridRow.AddCell(ASCIIGridCell);
                }
            }

            // The scroll range still follows mBytes rather than the rows added, and the view is
            // refilled from address 0.
            this.AdjustScrollbars();
            FillRows(0);

        }
        /// <summary>
        /// Appends one row whose address is the current row count times the column count, so after
        /// 25 rows of 16 the label reads 0x190; its cells get no BinTag.
        /// </summary>
        private void AddRow()
        {
            int j;
            int ColumnCount = BinGrid.ColumnCount;


            int addr = (BinGrid.rowList.Count * ColumnCount);

            LastAddCellAddr += ColumnCount;

            Row BinGridRow = BinGrid.AddRow();
            Row ASCIIGridRow = ASCIIGrid.AddRow();
            Row AddressColumnLine = addressGrid.AddRow();

            Cell addressCell = new Cell(AddressColumnLine);
            addressCell.Text = "0x" + addr.ToString("X");
            addressCell.BackColor = ADDRESS_COLOR;

            AddressColumnLine.AddCell(addressCell);

            for (j = 0; j < ColumnCount; j++)
            {
                Cell BinGridCell = new Cell(BinGridRow);
                Cell ASCIIGridCell = new Cell(ASCIIGridRow);

                BinGridCell.Text = "";
                ASCIIGridCell.Text = "";

                BinGridCell.BackColor = GetBackColorFromAddress(addr + j);
                ASCIIGridCell.BackColor = ASCIIColor;

                BinGridRow.AddCell(BinGridCell);
                ASCIIGridRow.AddCell(ASCIIGridCell);
            }
        }

        /// <summary>
        /// Rebuilds all three grids with rows for cellCount cells, columnCount per row and capped
        /// by LazyLoadCount, then refills from address 0; 352 cells in 16 columns make 22 rows.
        /// columnCount must be positive for the loop to advance.
        /// </summary>
        public void SetGridCount(int cellCount, int columnCount)
        {
            LockUpdates = true;

            this.LastAddCellAddr = 0;
            this.LastAddr = cellCount;

            BinGrid.ClearRows();
            ASCIIGrid.ClearRows();
            addressGrid.ClearRows();



            for (int g = 0; g < cellCount; g += columnCount)
            {
                if (g > LazyLoadCount)
                    break;

                LastAddCellAddr = g;

                int i;


                Row BinGridRow = BinGrid.AddRow();
                Row ASCIIGridRow = ASCIIGrid.AddRow();
                Row AddressColumnLine = addressGrid.AddRow();
                Cell addressCell = new Cell(AddressColumnLine);
                addressCell.Text = "0x" + g.ToString("X");
                addressCell.BackColor = ADDRESS_COLOR;

                AddressColumnLine.AddCell(addressCell);
                for (i = 0; i < columnCount; i++)
                {
                    Cell BinGridCell = new Cell(BinGridRow);
                    Cell ASCIIGridCell = new Cell(ASCIIGridRow);

                    BinGridCell.Text = "";
                    ASCIIGridCell.Text = "";

                    BinGridCell.BackColor = GetBackColorFromAddress(g + i);
                    ASCIIGridCell.BackColor = ASCIIColor;

                    // Each byte cell's BinTag keeps its character cell and starting address;
                    // FillRows later overwrites the address with the byte shown or -1.
                    BinGridCell.Tag = new BinTag(ASCIIGridCell, g + i, 0);

                    BinGridRow.AddCell(BinGridCell);
                    ASCIIGridRow.AddCell(ASCIIGridCell);
                }
            }
            AdjustScrollbars();
            FillRows(0);
            this.LockUpdates = false;
        }

        private Color GetBackColorFromAddress(int addr)
        {
            return DEFAULT_COLOR;
        }

        public void SetCellValue(int addr, char val)
        {
           // The cast keeps the char's low 8 bits, so a char of 0x141 is stored as 0x41.
           SetCellValue(addr, (byte)val);
        }
        private void SetCellValue(int addr, byte val)
        {



            // Writing past the end first appends 0xFF bytes so index addr exists: with 4 bytes and
            // addr 6, three bytes (indices 4 to 6) are added, then index 6 is overwritten.
            if (this.mBytes.Count <= addr)
            {
                byte[] bt = new byte[addr - mBytes.Count + 1];
                for (int i = 0; i <= addr - mBytes.Count; i++)
                    bt[i] = 0xFF;
                this.mBytes.AddRange(bt);
                AdjustScrollbars();
            }
            mBytes[addr] = val;


            // Row and column here count from address 0; the FillRows call below then rewrites the
            // visible window from mFirstAddress2Show.
            int column = addr % BinGrid.ColumnCount;
            int row = addr / BinGrid.ColumnCount;

            if (BinGrid.rowList.Count > row)
            {
                this.BinGrid.rowList[row].cellList[column].Text = Utility.Binary2Text(val);
                this.ASCIIGrid.rowList[row].cellList[column].Text = Utility.HexText2Show(val);
            }
            this.FillRows(this.mFirstAddress2Show);
            this.Invalidate();


        }
        public byte GetCellValueB(int addr)
        {
            // Addresses past the end read as 0xFF, the same value SetCellValue pads with.
            if (mBytes.Count <= addr)
                return 0xFF;

            return (byte)mBytes[addr];
        }
      
        public char GetCellValue(int addr)
        {
          // The byte maps to the char with the same code, 0 to 255.
          return  (char)this.GetCellValueB(addr);
        }
        /// <summary>
        /// count must be no larger than b.Length, since the loop reads the first count chars.
        /// </summary>
        public void AddBytes(char[] b, int count)
        {
            byte[] bytes = new byte[ count];

            int i = 0;

            // The first count chars are taken; each is cast to a byte, so only its low 8 bits are
            // kept.
            for (; i < count; i++)


                bytes[i] = (byte)b[i];
            AddBytes(bytes, count);
        }
        private void AddBytes(byte[] b, int count)
        {
            // The bytes go after the existing data, and the view is refilled from the current
            // first visible address.
            mBytes.AddRange(b);
            AdjustScrollbars();
            FillRows(mFirstAddress2Show);
            this.Invalidate();
        }

        private void OnResize(object sender, EventArgs e)
        {
            LockUpdates = true;

            this.SuspendLayout();

            // Each panel keeps its grid's width and takes the control's full height.
            Size sz = new Size(BinGrid.Size.Width, this.Size.Height);
            
            panel1.Size = BinGrid.Size = sz;
                        
            sz = new Size(ASCIIGrid.Size.Width, this.Size.Height);

            panel2.Size = ASCIIGrid.Size = sz;

            sz = new Size(addressGrid.Size.Width, this.Size.Height);

            panel3.Size = addressGrid.Size = sz;


            vScrollBar.Height = sz.Height;

            // Resizing rebuilds the grid rows with the current column count: the rows that
            // fit plus two spare. For example, 408 px / 20 px gives (20 + 2) * 16 = 352 cells.
            SetGridCount(((Size.Height / CellSize.Height) + 2) * ColumnCount, ColumnCount);

            AdjustScrollbars();

            this.ResumeLayout();

            LockUpdates = false;
        }
        #region IGridEvents Members
        /// <summary>
        /// IGridEvents member; row navigation is answered by BinGrid alone.
        /// </summary>
        public Row GetNextRow(Row r)
        {
            return BinGrid.GetNextRow(r);
        }
        #endregion

        public void AdjustScrollbars()
        {
            // Display size is the whole client area; virtual size is the pixel height of all data
            // rows.
            Size dsize = GetDisplaySize();
            Size vsize = GetVirtualSize();

            // check virtual size
            if (vsize.Height > dsize.Height)
            {
                // update scroll bar from new size
                this.vScrollBar.Left = panel2.Right;
                this.vScrollBar.Height = this.ClientRectangle.Height - 1;
                dsize.Width -= vScrollBar.Width;
                // With 1000 bytes in 16 columns there are 63 rows, 62 full plus one partial; at 20
                // pixels that is 1260, so the maximum becomes 1280, one extra row of room.
                VScrollMax = vsize.Height + CellSize.Height;
                if (!this.VisibleVScrollBar)
                    {
                        this.VisibleVScrollBar = true;
                    }


            }
            else
            {
                this.VisibleVScrollBar = false;
            }

            vScrollBar.Minimum = 0;
            vScrollBar.Maximum = this.VScrollMax;
            // Arrow and page steps both equal the client height in pixels, or 0 when VScrollMax is
            // 0.
            vScrollBar.SmallChange = vScrollBar.LargeChange = this.VScrollMax > 0 ? (dsize.Height) : 0;
        }
        public Size GetDisplaySize()
        {
            Size dsize = this.ClientRectangle.Size;

            return dsize;
        }
        public Size GetVirtualSize()
        {
            Size vsize = new Size();

            // Rows are rounded up: 17 bytes in 16 columns need 2 rows; ColumnCount must be
            // nonzero.
            vsize.Height += BinGrid.CellSize.Height * (mBytes.Count / ColumnCount + (mBytes.Count % ColumnCount > 0 ? 1 : 0));
            vsize.Width += CellSize.Width * BinGrid.ColumnCount;
            return vsize;
        }
        int mColumnCount = 0;

        void vScrollBar_ValueChanged(object sender, EventArgs e)
        {



            // Pixels to row: a value of 130 with 20-pixel cells gives row 6, so with 16 columns
            // the view starts at address 96.
            int firstRow = vScrollBar.Value / CellSize.Height;
            mFirstAddress2Show = firstRow * ColumnCount;
            if (OnScrollMove != null)
                OnScrollMove(firstRow * ColumnCount);


            FillRows(firstRow * ColumnCount);


            if (this.BinGrid.SELECTED != null)
            {
                int firstSelectedAddress = this.BinGrid.GetFirstSelectedAddress();

                // The selection is kept if its first address lies within the visible rows, upper
                // bound included, and moved to its place relative to the new first row with the
                // same length; otherwise it is hidden.
                if (firstSelectedAddress >= mFirstAddress2Show && firstSelectedAddress <= mFirstAddress2Show + (BinGrid.Size.Height / CellSize.Height) * ColumnCount)
                {
                    int cnt = BinGrid.SELECTED.Length;
                    BinGrid.SetSelected(firstSelectedAddress - firstRow * ColumnCount, cnt);
                }
                else
                    BinGrid.HideSelected();
            }

            this.Invalidate();
        }
        private int mFirstAddress2Show;

        /// <summary>
        /// Rewrites the visible cells from mBytes starting at start_addr: cells with data get text,
        /// their address and the byte in VALUE; cells past the end are blanked with address -1,
        /// which ChangeBinCellText refuses to edit.
        /// </summary>
        private void FillRows(int start_addr)
        {

            int i;
            int cnt = 0;
            int endAddress;

            // One row more than fits: 408 / 20 = 20, so 21 rows of 16 give 336 cells, one row
            // fewer than OnResize builds.
            int cellCount = ((BinGrid.Size.Height / CellSize.Height) + 1) * ColumnCount;

            for (i = start_addr, endAddress = start_addr + cellCount; i < endAddress; i++)
            {
                // The row index is counted from the first visible cell rather than from address
                // zero.
                int column = cnt % BinGrid.ColumnCount;
                int row = cnt / BinGrid.ColumnCount;
                cnt++;

                if (i >= mBytes.Count)
                {
                    this.BinGrid.rowList[row].cellList[column].Text = "";
                    ((BinTag)this.BinGrid.rowList[row].cellList[column].Tag).ADDRESS = -1;
                    this.ASCIIGrid.rowList[row].cellList[column].Text = "";

                }
                else
                {
                    this.BinGrid.rowList[row].cellList[column].Text = Utility.Binary2Text((byte)mBytes[i]);

                    ((BinTag)this.BinGrid.rowList[row].cellList[column].Tag).ADDRESS = i;
                    ((BinTag)this.BinGrid.rowList[row].cellList[column].Tag).VALUE = (byte)mBytes[i];


                    this.ASCIIGrid.rowList[row].cellList[column].Text = Utility.HexText2Show((byte)mBytes[i]);
                }
                // Address labels are written only at multiples of ColumnCount, so start_addr needs
                // to be row-aligned for each label to land at its row's start.
                if (i % ColumnCount == 0)
                {
                    addressGrid.rowList[row].cellList[0].Text = "0x" + i.ToString("X");

                }

            }
        }

    }
}
