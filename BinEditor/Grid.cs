/*
 * A WinForms control that shows rows of fixed-size cells, paints only the rows that fall in view,
 * and lets the user drag-select cells and type characters into them. Rows live in rowList, and
 * each row places its cells left to right at CellSize width. The vertical offset comes from the
 * scrollbar value in pixels when the bar is visible, and from ROW_OFFSET whole rows when it is
 * not. Mouse down starts a selection through cellSelecter, mouse move extends it, and mouse up or
 * leaving the control ends it. Typed characters then fill the first selected cell and advance to
 * the next cell once it is full. Cells whose BinTag ADDRESS is -1 can't be selected, and they
 * bound a drag selection.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace BinEditor
{
	/// <summary>
	/// Receives the grid whose column count or cell size has just changed.
	/// </summary>
	public delegate void OnChangeGridState(IGridEvents c);
	public interface IGridEvents
	{
		event OnChangeGridState OnChangeColumnCount;
		event OnChangeGridState OnChangeCellSize;
	}

	/// <summary>
	/// A parameterless callback that OnKeyDown fires for the Ctrl shortcuts; the owner does the
	/// actual work on the cells.
	/// </summary>
	public delegate void GroupCellsChange();
	public class Grid : System.Windows.Forms.UserControl, IGridEvents
	{
		private int COLUMN_COUNT;
		private int ROW_HEIGHT = 0;
		private int mrowOffset;
		/// <summary>
		/// Counts whole rows scrolled past; it is used only while the vertical scrollbar is hidden.
		/// </summary>
		public int ROW_OFFSET{get{return mrowOffset;} set{mrowOffset=value;}}

		public int ColumnCount
		{
			get{return COLUMN_COUNT;}
			// The event fires before the repaint is requested, so listeners already see the new
			// count.
			set
			{
				COLUMN_COUNT = value;
				if(OnChangeColumnCountEvent!=null) OnChangeColumnCountEvent(this);
				Invalidate();
			}
		}

		public event OnChangeGridState OnChangeColumnCount
		{
			add	{this.OnChangeColumnCountEvent+=value;} 
			remove	{this.OnChangeColumnCountEvent-=value;} 
		}

		public event OnChangeGridState OnChangeCellSize
		{
			add	{this.OnChangeGridCellSizeEvent+=value;} 
			remove	{this.OnChangeGridCellSizeEvent-=value;} 
		}

		private OnChangeGridState OnChangeColumnCountEvent;
		private OnChangeGridState OnChangeGridCellSizeEvent;

        public event OnCellNotify OnCellRightClick
        {
            add { this.OnCellRightClickEvent += value; }
            remove { this.OnCellRightClickEvent -= value; }
        }
        
		public event OnCellNotify OnSetCellText
		{
			add	{this.OnSetCellTextEvent+=value;} 
			remove	{this.OnSetCellTextEvent-=value;} 
		}
		
		/// <summary>
		/// These are public delegate fields rather than events, and OnKeyDown invokes each one only
		/// when it is non-null.
		/// </summary>
		public GroupCellsChange       OnRemoveCells;
		public GroupCellsChange       OnInsertCells;
		public GroupCellsChange       OnOwerriteCells;
		public GroupCellsChange       OnCopyCells;        

        private OnCellNotify OnCellRightClickEvent;
		private OnCellNotify OnSetCellTextEvent;

		private bool mShowGrid = false;
		public  bool ShowGrid{get{return mShowGrid;} set{mShowGrid=value;}}
		private System.Drawing.Size mCellSize;
		private CellSelecter cellSelecter;
		private Cell        editedCell;
        private bool        isEdited;
		private int         maxCellTextLength;
		/// <summary>
		/// Holds the characters typed so far for editedCell; FillEditedLast resets it to an empty
		/// string.
		/// </summary>
		private string      editedText;
		private ArrayList   allowedSigns;
		private bool        editable;
		private bool        selectable;

		public bool        IsEditable { set { editable = value; } get { return editable; } }
		public bool        IsSelectable { set { selectable = value; } get { return selectable; } }
		/// <summary>
		/// Setting false commits any pending text through FillEditedLast before the flag clears,
		/// even if the flag was already false; setting true does nothing more.
		/// </summary>
		public bool        IsEdited {  set { if (!value) FillEditedLast(); isEdited = value; } get { return isEdited; } }
		/// <summary>
		/// Characters are stored boxed in an ArrayList and the getter returns a copy. OnKeyDown
		/// matches (char)KeyValue against them, so they must be key values such as '0'..'9'
		/// (48..57) or upper-case 'A' (65).
		/// </summary>
		public char[]      AllowedSigns { set { allowedSigns.Clear(); allowedSigns.AddRange(value); } get { char[] lst = new char[allowedSigns.Count]; allowedSigns.CopyTo(lst); return lst; } }
		public int         MaxCellTextLength { set { maxCellTextLength = value; } get { return maxCellTextLength; } }
		
		/// <summary>
		/// Left-pads a non-empty entry with '0' up to maxCellTextLength, for example "A" becomes
		/// "0A" when the maximum is 2, then writes it to the edited cell. After that it reports the
		/// first selected cell and clears the edit state. An empty entry is written unpadded.
		/// </summary>
		private void FillEditedLast()
        {
            if (editedText.Length > 0 && editedText.Length < maxCellTextLength)
            {
                editedText = new string('0', maxCellTextLength-editedText.Length) + editedText;
            }
            if (editedCell != null)
            {
                editedCell.Text = editedText;
                if (cellSelecter.SELECTED != null)
                    if (cellSelecter.SELECTED.Length > 0) OnChangeCellText(cellSelecter.SELECTED[0]);
            }
            
            editedCell = null;
            editedText = "";
        }
        
		/// <summary>
		/// Assignments are ignored while the grid is not editable. Assigning null clears editedCell
		/// first, so the IsEdited=false commit that follows finds no cell to write to and only
		/// resets the text.
		/// </summary>
		private Cell EditedCell
		{ set
			{
				if (!editable) return;
				editedCell = value;
				if (editedCell == null)
				{
					IsEdited = false;
				}
				else
                {
                    IsEdited = true;
                }
			}
			get
			{
				return editedCell;
			}
		}

		
		private bool bVScrollVisible;
		public bool VisibleVScrollBar
		{
			get{return bVScrollVisible;} 
			// AdjustScrollbars runs only when the bar goes from hidden to visible. Its own
			// VisibleVScrollBar=true sees no change, so it does not call itself again.
			set
			{
				bool visible = vScrollBar.Visible;
				bVScrollVisible=value;
				vScrollBar.Visible=value;
				if(vScrollBar.Visible && visible != value)
					AdjustScrollbars();
			}
		}

		private string fontName;
		public string FontName {set{fontName = value; Invalidate();} get{return fontName;}}
		private System.Drawing.FontStyle fontStyle;
		public System.Drawing.FontStyle FontStyle{set{fontStyle = value; Invalidate();}get{return fontStyle;}}
		public System.Drawing.Size CellSize
		{
			get		{return mCellSize;} 
			set		
			{
				mCellSize = value;
				if(OnChangeGridCellSizeEvent!=null) OnChangeGridCellSizeEvent(this);
				Invalidate();
			}
		}
		/// <summary>
		/// Raw opacity on a 0..255 scale; GetGridOpacity returns it unchanged.
		/// </summary>
		protected int Opacity = 0;

		public int GetGridOpacity()
		{
			return Opacity;
		}

		/// <summary>
		/// Maps a 0..100 percentage to 0..255 with rounding, for example 50 gives 128 and reads
		/// back as (int)(128/2.55+0.5) = 50.
		/// </summary>
		public int GridOpacity
		{
			get
			{
				double op = Opacity/2.55 + 0.5;
				return (int)op;
			}
			set
			{
				Opacity = (int)(value*0.01*255 + 0.5);
				Invalidate();
			}
		}

		public System.Drawing.Size GRID_SIZE
		{
			get
			{
				return new System.Drawing.Size(mCellSize.Width * ColumnCount, mCellSize.Height * RowCount);
			}
		}

		/// <summary>
		/// GetBounds height is CellSize.Height times rowList.Count, so this yields the number of
		/// rows; a zero cell height throws DivideByZeroException.
		/// </summary>
		private int RowCount
		{
			get
			{
				return GetBounds().Height / mCellSize.Height;
			}
		}

		public byte[] SELECTED
		{
			get{return cellSelecter.SELECTED_BYTES;}
		}
		
		public int GetFirstSelectedAddress()
		{
			return cellSelecter.selectAddress;
		}

		/// <summary>
		/// Maps a linear offset to row pos/ColumnCount and column pos%ColumnCount. For example,
		/// with 16 columns, pos 20 and len 30 start at row 1, column 4 and end at offset 49, which
		/// is row 3, column 1. An end past the last row is clamped to the final cell.
		/// </summary>
		public void SetSelected(int pos, int len)
		{
			Cell c;
			Row r = rowList[pos / ColumnCount];
			cellSelecter.ClearSeleced();
            StartSelected(r.cellList[pos % ColumnCount]);
			if ((pos + len - 1) / ColumnCount >= rowList.Count)
			{
				r = rowList[rowList.Count-1];
				c = r.cellList[ColumnCount-1];
			}
			else
			{
				r = rowList[((pos+len-1) / ColumnCount)];
				c = r.cellList[(pos+len-1) % ColumnCount];
			}
			StopSelected(c);
		}
		
		public void HideSelected()
		{
			cellSelecter.HideSelected();
		}

		public void ClearSelected()
		{
			IsEdited = false;
			cellSelecter.ClearSeleced();
			
		}
		
		public void ClearRows()
		{
			// The count is read once and index 0 is removed that many times, so each removal goes
			// through DeleteRow and disposes the row.
			for(int i = 0, len = rowList.Count; i < len; i++)
				DeleteRow(0);
			
		}



		public void SetRowCount(int rows)
		{
			if(rows<0) return;
			int start=rowList.Count;
			if(rows==rowList.Count) return ;
			// Every AddRow and DeleteRow requests a repaint; while LockUpdates is set, OnPaint
			// skips drawing.
			LockUpdates=true;
			if(rows> start)
			{
				for(int i=0; i< rows-start; i++)
					AddRow();
			}
			else
			{
				for(int i=0; i< start-rows; i++)
					DeleteRow(rowList.Count-1);
			}

			LockUpdates=false;
		}

		private System.Drawing.Color gridLineColor;
		public System.Drawing.Color GridLineColor
		{
			get		{return gridLineColor;} 
			set		
			{
				gridLineColor = value;
				Invalidate();
			}
		}

		protected bool lockUpdates=false;
		public  bool  LockUpdates {get {return lockUpdates;} set {lockUpdates=value;}}

		public  int textHeight;
		public RowCollection rowList = new RowCollection();
		/// <summary>
		/// The new row has no cells; callers fill it through Row.AddCell.
		/// </summary>
		public virtual Row AddRow()
		{
			Row r = new Row(this);
			rowList.Add(r);
			Invalidate();
			return r;
		}

        public void DeleteRow(int row)
        {
            // Out-of-range indexes are ignored; removing through RowCollection calls Row.Dispose.
            if (row < 0 || row > rowList.Count - 1) return;
            rowList.RemoveAt(row);
            Invalidate();
        }

		public Grid()
		{
			// allowedSigns and editedText are set here because IsEdited and FillEditedLast read
			// them. The scrollbar starts hidden.
			allowedSigns = new ArrayList();
			cellSelecter = new CellSelecter(this);
			editedText = "";
			textHeight = -1;
			vScrollBar = new VScrollBarEx();
			vScrollBar.Visible = false;
			vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
			this.Controls.Add(vScrollBar);
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.Name =					"Grid";
			this.Size =					new System.Drawing.Size(292, 266);
			this.Resize +=				new System.EventHandler(this.OnResize);
			this.MouseUp +=				new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.KeyDown +=				new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.MouseMove +=			new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.MouseLeave +=			new System.EventHandler(this.OnMouseLeave);
			this.MouseDown +=			new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			
		}


		protected override void OnPaint(PaintEventArgs pe)
		{
			if(!lockUpdates)
			{
				int yOffset=0;
				Rectangle r=base.ClientRectangle;
				if(VisibleVScrollBar)
				{
					yOffset=vScrollBar.Value;
					// The clip excludes the scrollbar strip, so cells never paint under the bar.
					r.Width-=vScrollBar.Width;
				}
				else yOffset=ROW_OFFSET*CellSize.Height;
				int xOffset=0;
				pe.Graphics.SetClip(r);
				Draw(xOffset, yOffset, pe.Graphics);
			}
			base.OnPaint (pe);
		}

		/// <summary>
		/// Rows whose virtual top is still above yOffset are skipped, so a partial offset rounds up
		/// to a whole row. For example, with a height of 20 and yOffset 45, rows 0-2 are skipped
		/// and row 3 is drawn at y 0. Drawing stops after the first row whose top is past the
		/// bottom edge.
		/// </summary>
		private void Draw(int xOffset, int yOffset, Graphics g)
		{
			DrawBackground(g);
			int realPos=0;
			int pos=0;
			foreach(Row r in rowList)
			{
				if(pos<yOffset)
				{
					pos+=CellSize.Height;
					continue;
				}
				if(realPos>=ClientRectangle.Y && realPos<=ClientRectangle.Bottom)
				{
					r.Draw(xOffset, realPos, g); 
				}

				if(realPos>ClientRectangle.Bottom) break;
				realPos+=CellSize.Height;
			}
			int lineYPos=0;
			if (ShowGrid) return;
			Pen pen=new Pen(GridLineColor,1);
			realPos=0;
			pos =0;
			foreach(Row r in rowList)
			{
				if(pos<yOffset)
				{
					pos+=CellSize.Height;
					continue;
				}
				// Each line sits at the bottom edge of a visible row and spans ColumnCount cells.
				lineYPos+=CellSize.Height;
				
				g.DrawLine(
					pen,
					0,
					lineYPos,
					CellSize.Width*ColumnCount,
					lineYPos);
				
				if(realPos>ClientRectangle.Bottom) break;
				realPos+=CellSize.Height;
			}
			pen.Dispose();
		}

		public virtual void DrawBackground(Graphics g)
		{
			using(SolidBrush b=new SolidBrush(this.BackColor)) g.FillRectangle(b, 0, 0, ClientRectangle.Width, ClientRectangle.Height);
		}

		public void InvalidateCell(Cell cell, bool forceUpdate)
		{
			Invalidate(GetCellRect(cell));
		}

		/// <summary>
		/// Scans rows and then cells to find the cell; an empty Rectangle means it was not found.
		/// For example, with a height of 20 and a scroll of 45 the offset becomes 60, so row 3
		/// lands at y 0, just as in Draw.
		/// </summary>
		public Rectangle GetCellRect(Cell cell)
		{
			int yPos=0;
			int firstRowPosition = GetFirstVisibleRowPosition();
			

			foreach(Row r in rowList)
			{
				if(r==cell.row)
				{
					// Draw skips whole rows above the scroll position, so the offset is rounded up
					// to a row.
					Rectangle cRect=new Rectangle(0,yPos-(firstRowPosition+CellSize.Height-1)/CellSize.Height*CellSize.Height,0,CellSize.Height);
					cRect.Width=mCellSize.Width;
					foreach(Cell c in r.cellList)
					{
						if(c==cell)
							return cRect;
						cRect.Offset(CellSize.Width,0);
					}
				}
				yPos+=CellSize.Height;
			}
			return new Rectangle();
		}

		/// <summary>
		/// Returns a pixel offset, following the same rule as OnPaint.
		/// </summary>
		private int GetFirstVisibleRowPosition()
		{
			int retVal=ROW_OFFSET*CellSize.Height;
			if(!VisibleVScrollBar) return retVal;
			return vScrollBar.Value;
		}

		private void OnResize(object sender, EventArgs e)
		{
			AdjustScrollbars();
		}

		protected VScrollBarEx vScrollBar;
		private int VScrollMax=0;
		public void AdjustScrollbars()
		{
			// Once this hides the bar, later calls return here until VisibleVScrollBar is set true
			// again.
			if(!VisibleVScrollBar) return;
			Size dSize=GetDisplaySize();
			Size vSize=GetVirtualSize();
			if(vSize.Height>dSize.Height)
			{
				vScrollBar.Left=base.ClientRectangle.Width-vScrollBar.Width;
				vScrollBar.Height=base.ClientRectangle.Height-1;
				dSize.Width-=vScrollBar.Width;
				// Maximum spans the whole virtual height, and both step sizes equal one screen
				// height.
				VScrollMax=vSize.Height;
				VisibleVScrollBar = true;
			}
			else VisibleVScrollBar = false;
			vScrollBar.Minimum=0;
			vScrollBar.Maximum=VScrollMax;
			vScrollBar.SmallChange=vScrollBar.LargeChange= VScrollMax > 0 ? dSize.Height : 0;
		}

		public Size GetBounds()
		{
			Size boundsSize=GridSize();
			// The width is clamped to the client area minus the scrollbar; the height stays the
			// full virtual row height.
			if(boundsSize.Width >=ClientRectangle.Width- (VisibleVScrollBar ?vScrollBar.Width:0 )) boundsSize.Width = ClientRectangle.Width- (VisibleVScrollBar ?vScrollBar.Width:0);
			return boundsSize;
		}

		private void vScrollBar_ValueChanged(object sender, EventArgs e)
		{
			Invalidate();
		}
		/// <summary>
		/// Rows above the view use up rowPos. If the target is among them, the bar scrolls to that
		/// row's top. Otherwise screen sums the visible rows down to the target, and if its bottom
		/// reaches the client height the view scrolls one row down. For example, with 20-pixel
		/// rows, a 100-pixel client and scroll 0, row 4 ends at 100 and the value becomes 20.
		/// </summary>
		public void EnsureVisible(Row r)
		{
			int pos=0;
			int screen=0;
			int rowPos=GetFirstVisibleRowPosition();
			int desiredPosition=0;
			bool settled=false;
			foreach(Row row in rowList)
			{
				if(rowPos>0)
				{
					rowPos-=CellSize.Height;
					pos+=CellSize.Height;
					if(row==r)
					{
						vScrollBar.Value=pos-CellSize.Height;
						return;
					}
					continue;
				}
				else
				{
					if(!settled)
					{
						desiredPosition=pos;
						settled=true;
					}
				}

				screen+=CellSize.Height;
				if(r==row)
				{
					if(screen>=ClientRectangle.Height) vScrollBar.Value=desiredPosition+CellSize.Height;
					break;
				}
			}

		}

		public Rectangle GetVisualRect()
		{
			Rectangle r=ClientRectangle;
			if(VisibleVScrollBar) r.Width-=vScrollBar.Width;
			return r;
		}

		private Row GetVisibleRow()
		{
			int pos=0;
			Row retVal=null;
			foreach(Row r in rowList)
			{
				if(pos>=vScrollBar.Value) return r;
				pos+=CellSize.Height;
			}

			return retVal;
		}

		public Size GetDisplaySize()
		{
			Size dSize=ClientRectangle.Size;
			return dSize;
		}
		public Size GetVirtualSize()
		{
			Size vSize=new Size();
			vSize.Height += CellSize.Height * rowList.Count;
			vSize.Width += CellSize.Width * COLUMN_COUNT;
			return vSize;
		}

		public virtual Size GridSize()
		{
			Size s=new Size();
			s.Height+=CellSize.Height*rowList.Count;
			// Unlike GetVirtualSize, the width here is the control's own width rather than the
			// cells' total width.
			s.Width+=Size.Width;
			return s;
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The Ctrl shortcuts below act only when a selection exists.
			if (!editable || !selectable) return;

			if (e.KeyCode == Keys.K && e.Control && (cellSelecter.SELECTED != null))
			{
				if (OnRemoveCells != null)
					OnRemoveCells();
				return;
			}

			if (e.KeyCode == Keys.I && e.Control && (cellSelecter.SELECTED != null))
			{
				if (OnInsertCells != null)
					OnInsertCells();
				return;
			}

			if (e.KeyCode == Keys.V && e.Control && (cellSelecter.SELECTED != null))
			{
				if (OnOwerriteCells != null)
					OnOwerriteCells();
				return;
			}

			if (e.KeyCode == Keys.C && e.Control && (cellSelecter.SELECTED != null))
			{
				if (OnCopyCells != null)
					OnCopyCells();
				return;
			}
			
			if (IsEdited) {
				if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Escape))
				{
					IsEdited = false;
					return;
				}
			}

			// Typing needs IsEdited, which a left click on an addressable cell turns on. Each key
			// is upper-cased and appended, and the cell shows the partial text at once.
			if (IsEdited && allowedSigns.Contains((char)e.KeyValue))
			{
				EditedCell = cellSelecter.SELECTED[0];
				string s = new String((char)e.KeyValue, 1);
				s = s.ToUpper();
				editedText += s;
				EditedCell.Text = editedText;
				// For example, with a maximum of 2, typing a then f shows "A" and then "AF",
				// raises OnSetCellText and moves on.
				if (editedText.Length >= MaxCellTextLength)
				{
					OnChangeCellText(cellSelecter.SELECTED[0]);
					Cell nextCell=GetNextCell(cellSelecter.SELECTED[0]);
					// editedCell is cleared first, so the IsEdited=false inside ClearSelected
					// neither rewrites the cell nor reports it a second time.
					editedCell=null;
					if(nextCell != null && ((BinTag)nextCell.Tag).ADDRESS!=-1)
					{
						SetSelected(nextCell);
						// IsEdited stays true, so further typing fills the next cell.
						editedText="";
						return;
					}
					ClearSelected();
				}
			}
		}


		public void StartSelected(Cell c)
		{
			if (!selectable) return;
			cellSelecter.BeginDrag(c);
		}
		public void StopSelected(Cell c)
		{
			if (!selectable) return;
			cellSelecter.EndDrag(c);
		}

		/// <summary>
		/// Beginning and ending a drag on the same cell selects just that cell.
		/// </summary>
		public void SetSelected(Cell c)
		{
			if (!selectable) return;
			cellSelecter.BeginDrag(c);
			cellSelecter.EndDrag(c);
		}

		/// <summary>
		/// Wraps to the first cell of the next row; it returns null at the last cell or when c is
		/// not in its own row.
		/// </summary>
		internal Cell GetNextCell(Cell c)
		{
			for(int i=0; i< c.row.cellList.Count; i++)
			{
				if(c.row.cellList[i]==c)
				{
					if(i==c.row.cellList.Count-1)
					{
						Row r=GetNextRow(c.row);
						if(r==null) return null;
						return r.cellList[0];
					}
					return c.row.cellList[i+1];
				}
			}
			return null;
		}


		public Row GetNextRow(Row r)
		{
			for(int i=0; i<rowList.Count; i++)
			{
				if(rowList[i]==r)
				{
					if(i+1==rowList.Count) return null;
					return rowList[i+1];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Cells in the same row are compared by column order and cells in different rows by row
		/// order; it returns null if neither is found.
		/// </summary>
		public Cell GetFirstOfCell(Cell a, Cell b)
		{
			if(a.row==b.row)
			{
				foreach(Cell c in a.row.cellList)
				{
					if(c==a) return a;
					if(c==b) return b;
				}
			}
			else
			{
				foreach(Row r in rowList)
				{
					if(r==a.row) return a;
					if(r==b.row) return b;
				}
			}
			return null;
		}

		/// <summary>
		/// Rows are skipped with the same rule as Draw. Both edges count as inside, so a point on a
		/// shared border matches the upper or left cell first. A point past the last cell returns
		/// null.
		/// </summary>
		public Cell GetCellFromPoint(Point pt)
		{
			int realPos=0;
			int firstRowPosition = GetFirstVisibleRowPosition();
			int pos=0;
			foreach(Row r in rowList)
			{
				if(pos<firstRowPosition)
				{
					pos+=CellSize.Height;
					continue;
				}
				if(pt.Y>=realPos && pt.Y<=realPos+CellSize.Height)
				{
					int offset=0;
					int realXPos=0;
					Rectangle cRect=new Rectangle(0,realPos,0,CellSize.Height);
					foreach(Cell c in r.cellList)
					{
						if(realXPos<offset)
						{
							realXPos+=CellSize.Width;
							continue;
						}
						cRect.Width=mCellSize.Width;
						if(pt.X>=cRect.X && pt.X<=cRect.Right)
							return c;
						cRect.Offset(CellSize.Width,0);
					}
				}
				realPos+=CellSize.Height;
			}
			return null;
		}

		private bool is_Addressable(Cell c)
		{
			if (c == null) return false;
			if( ((BinTag)c.Tag).ADDRESS ==-1) return false;
			return true;
		}
	
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!editable || !selectable) return;
			
			if(e.Button == MouseButtons.Left )
			{
				Cell c = GetCellFromPoint(this.PointToClient(Cursor.Position));
				if (c == null || !is_Addressable(c)) return;
				if (IsEdited)
				{
					// Clicking another cell commits the pending text; clicking the cell being
					// edited keeps it.
					if (c != editedCell) FillEditedLast();
				}
				else IsEdited = true;
				StartSelected(c);
			}
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (!editable || !selectable) return;
            if (e.Button == MouseButtons.Left)
			{
				if (cellSelecter.IS_DRAG)
				{
					Cell c = PointToCell(this.PointToClient(Cursor.Position));
					// When the release point isn't addressable, the selection ends at the last
					// addressable cell.
					if (!is_Addressable(c)) c = GetLastAddressable();
					if (c == null) return;
					StopSelected(c);
				}
			}
			
			else if (e.Button == MouseButtons.Right)
				if (OnCellRightClickEvent != null)
			    {
				   // The handler may receive null when the click misses every cell.
				   Cell c = GetCellFromPoint(this.PointToClient(Cursor.Position));
                   OnCellRightClickEvent(c);    
                }
         
        }

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (!editable || !selectable) return;
		    if(!cellSelecter.IS_DRAG) return;
		       
            Point current=this.PointToClient(Cursor.Position);
		    
            Cell c=this.PointToCell(current);
            // The drag extends only over addressable cells, so moving onto ADDRESS -1 cells leaves
            // the selection unchanged.
            if(c!=null && is_Addressable(c))
                cellSelecter.ContinueSelected(c);
		}

		private void OnChangeCellText(Cell c)
		{
			if (OnSetCellTextEvent != null)
			{
				OnSetCellTextEvent(c);
			}
		}

		private void OnMouseLeave(object sender, System.EventArgs e)
		{
			if (!editable || !selectable) return;
			if (cellSelecter.IS_DRAG)
			{
				Point p = this.PointToClient(Cursor.Position);
				Cell c = PointToCell(p);
				if (!is_Addressable(c)) c = GetLastAddressable();
				StopSelected(c);
			}
		}

		/// <summary>
		/// Clamps points outside the control. A point above maps to the middle of the first visible
		/// row and one below to half a row above the bottom. A point to the left maps to the first
		/// column, and one to the right to the last column of the row at that height.
		/// </summary>
		private Cell PointToCell(Point p)
		{
			 Cell c;
			bool is_priorLine = false;
			bool is_priorCell = false;
			if(p.Y < 0 || p.Y > this.Size.Height)
			{
				is_priorLine = p.Y < 0;
				if (!is_priorLine)
				{
					p.Y = this.Size.Height-CellSize.Height/2;
				}
				else
				{
					p.Y = CellSize.Height/2;
				}
			}
			if(p.X < 0 || p.X > this.Size.Width)
			{
				is_priorCell = p.X < 0;
				p.X = CellSize.Width/2;
				if (!is_priorCell)
				{
					c = GetCellFromPoint(p);
					if (c != null) c = c.row.cellList[COLUMN_COUNT - 1];
					return c;
				}
			}
			c = GetCellFromPoint(p);
			return c;
		}
		
		/// <summary>
		/// Walks cells in order and returns the one just before the first ADDRESS -1 cell. It
		/// returns null when the very first cell is tagged -1 or there are no rows.
		/// </summary>
		private Cell GetLastAddressable()
		{
			Cell retVal = null;
			foreach(Row r in rowList)
			{
				foreach(Cell c in r.cellList)
				{
					if( ((BinTag)c.Tag).ADDRESS==-1) return retVal;
					retVal=c;
				}
			}
			return retVal;
		}
	}
}
