/*
 * Cells for a byte editor grid. Each Cell holds text, colours and a selection flag, and every
 * setter asks its Row's grid to repaint it through Invalidate. Draw paints one cell at the grid's
 * cell size, switching to highlight colours when selected and sizing the font from the grid's text
 * height. CellSelecter follows a mouse drag: BeginDrag records the anchor cell, then
 * ContinueSelected and EndDrag rebuild the run of cells from the anchor to the current cell, along
 * with their address and byte values. Those values come from a BinTag, which each Cell.Tag must
 * hold for selection to work.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BinEditor
{
	// Fix flaw with scroll bars
	public class HScrollBarEx:HScrollBar
	{
		/// <summary>
		/// The empty body skips the base selection behaviour entirely.
		/// </summary>
		protected override void Select(bool directed, bool forward)
		{
		}

	}
	public class VScrollBarEx : System.Windows.Forms.VScrollBar
	{
		protected override void Select(bool directed, bool forward)
		{
		}
	}


	// Modification propagatee to grid via rows
	public class Cell
	{
		object mTag;
		public object Tag
		{
			get
			{
				return mTag;
			}
			set
			{
				mTag = value;
			}
		}

		bool bSelected = false;
		public bool Selected
		{
			get
			{
				return bSelected;
			}
			set
			{
				bSelected = value;
				// Selection changes pass true to force an update, unlike the text and colour
				// setters.
				Invalidate(true);
			}
		}

		Color backColor = SystemColors.Window;
		string text = "";   // Payload

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				Invalidate(false);
			}
		}

		public Row row = null;  // Linked row

		Color textColor = SystemColors.WindowText;
		public Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				textColor = value;
				Invalidate(false);
			}
		}

		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
				Invalidate(false);
			}
		}

		public Cell(Row row)
		{
			this.row = row;
		}

			public void SetRow(Row  row)
		{
			this.row = row;
		}
		protected Size GetSize()
		{
			return new Size(row.grid.CellSize.Width, row.grid.CellSize.Height);
		}

		public virtual void Draw(int x, int y, System.Drawing.Graphics g)
		{
			Rectangle rc = new Rectangle(x, y, GetSize().Width, GetSize().Height);

			Color tClr=textColor;
			// Preforme real work
			Color lightBckClr=bSelected?Color.FromArgb(255,SystemColors.Highlight ):backColor;
			if(bSelected)tClr=SystemColors.HighlightText;

			using(SolidBrush b=new SolidBrush(lightBckClr)) g.FillRectangle(b, rc);
			if (row.grid.ShowGrid)
			{
				using(Pen p=new Pen(row.grid.GridLineColor, 1)) g.DrawRectangle(p, rc);
			}

			int fontHeight=row.grid.textHeight;
			// A text height of -1 means fit the font to the cell: a 20-pixel-high cell gives an
			// 18-pixel font.
			if(fontHeight==-1)fontHeight=rc.Height-2;

			StringFormat sf=new StringFormat();
			sf.Alignment=StringAlignment.Center;
			sf.LineAlignment=StringAlignment.Center;
			sf.FormatFlags=StringFormatFlags.NoWrap;
			sf.Trimming=StringTrimming.None;
			Font fnt=new Font(row.grid.FontName,fontHeight,row.grid.FontStyle,GraphicsUnit.Pixel);
			SolidBrush sb=new SolidBrush(tClr);
			g.DrawString(text, fnt, sb, rc, sf);
			sb.Dispose();
			fnt.Dispose();
			sf.Dispose();
		}

		protected void Invalidate(bool forceUpdate)
		{
			// A cell without a row is simply not repainted, though Draw and GetSize still need row
			// to be set.
			if (row != null)
			{
				row.grid.InvalidateCell(this, forceUpdate);
			}
		}
	}
	public class CellSelecter
	{
		bool IsDrag;
		public bool IS_DRAG
		{
			get
			{
				return IsDrag;
			}
		}

		int mFirstAddress;
		public int selectAddress
		{
			get
			{
				return mFirstAddress;
			}
		}
		byte[] selectedBytes;
		public byte[] SELECTED_BYTES
		{
			get
			{
				return selectedBytes;
			}
		}
		Cell[] selectedCells;
		public Cell[] SELECTED
		{
			get
			{
				return selectedCells;
			}
		}
		Grid mGrid;

		Cell beginCell;
		Cell prevCell;

		public CellSelecter(Grid g)
		{
			mGrid = g;
			IsDrag = false;
		}
		public void BeginDrag(Cell c)
		{
			prevCell = beginCell = c;
			// The previous selection is unhighlighted before the new anchor is used.
			SetSelectState(selectedCells, false);
			selectedCells = null;
			IsDrag = true;
		}
		public static void SetSelectState(Cell[] tab, bool state)
		{
			if (tab == null){return;}
			foreach (Cell c in tab)
			{
				if (c == null){continue;}
				c.Selected = state;
			}
		}
		public void EndDrag(Cell c)
		{
			SetSelectState(selectedCells, false);
			AreaToDraw(c);
			IsDrag = false;
		}
		public void ContinueSelected(Cell c)
		{
			// Moves outside a drag are ignored.
			if (!IsDrag){return;}
			// rejet multiple
			if (prevCell == c){return;}

			prevCell = c;
			// The old range is cleared first so cells that left the range lose their highlight
			// before the new range is marked.
			SetSelectState(selectedCells, false);
			AreaToDraw(c);
		}


		private void AreaToDraw(Cell c)
		{
			if (c == beginCell)
			{
				selectedCells = new Cell[1];
				selectedCells[0] = c;
				// Tag must be a BinTag here, otherwise the cast throws.
				mFirstAddress = ((BinTag)c.Tag).ADDRESS;
				selectedBytes = new byte[1];
				selectedBytes[0] = ((BinTag)c.Tag).VALUE;
			}
			else
			{
				System.Collections.ArrayList cells = new System.Collections.ArrayList();
				System.Collections.ArrayList bytes = new System.Collections.ArrayList();
				// The start is whichever of the anchor and the current cell GetFirstOfCell
				// returns, and the other becomes the end. The walk then always runs forward
				// through GetNextCell, even when the drag goes backwards.
				Cell firstCell = mGrid.GetFirstOfCell(beginCell, c);
				Cell lastCell;
				if (firstCell == beginCell)
				{
					lastCell = c;
				}
				else
				{
					lastCell = beginCell;
				}
				cells.Add(firstCell);
				mFirstAddress = ((BinTag)firstCell.Tag).ADDRESS;
				bytes.Add(((BinTag)firstCell.Tag).VALUE);
				Cell ptrC = firstCell;
				// The loop stops only on reaching lastCell, so lastCell must be reachable from
				// firstCell by GetNextCell.
				while (ptrC != lastCell)
				{
					ptrC = mGrid.GetNextCell(ptrC);
					cells.Add(ptrC);
					bytes.Add(((BinTag)ptrC.Tag).VALUE);
				}

				// Affetc
				selectedCells = new Cell[cells.Count];
				selectedBytes = new byte[bytes.Count];

				bytes.CopyTo(selectedBytes);
				cells.CopyTo(selectedCells);
			}
			SetSelectState(selectedCells, true);
		}
		public void ClearSeleced()
		{
			SetSelectState(selectedCells, false);
			selectedCells = null;
			IsDrag = false;
			prevCell = beginCell = null;
			selectedBytes = null;
			// -1 marks that no selection exists.
			mFirstAddress = -1;
		}
		public void HideSelected()
		{
			// Only the highlight is removed; the selected cells, bytes and address are kept.
			SetSelectState(selectedCells, false);
		}
	}

	public class BinTag
	{
		Cell mCell;
		public Cell CELL
		{
			get
			{
				return mCell;
			}
			set
			{
				mCell=value;
			}
		}

		int mAddress;
		public int ADDRESS
		{
			get
			{
				return mAddress;
			}
			set
			{
				mAddress=value;
			}
		}
		byte mValue;
		public byte VALUE
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue=value;
			}
		}
		public BinTag(Cell c, int address, byte val)
		{
			mCell=c;
			mAddress = address;
			mValue = val;
		}
		/// <summary>
		/// Casting a BinTag to int yields its address.
		/// </summary>
		public static explicit  operator int (BinTag b)
		{
			return b.mAddress;
		}

	}
}
