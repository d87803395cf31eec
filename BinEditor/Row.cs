/*
 * Row keeps its cells in order and draws them left to right, one CellSize width apart, at the
 * height it is given. RowCollection is a typed list of rows that calls Row.Dispose whenever a row
 * is removed from it.
 */
using System;
namespace BinEditor
{
	public class Row
	{
		public CellCollection cellList =new CellCollection();
        public Grid grid=null ;

		/// <summary>
		/// Returns null for an index past the end; a negative index throws from the list indexer.
		/// </summary>
		public Cell GetCell(int c)
		{
			if (c > cellList.Count - 1) return null;
			return cellList[c];
		}

		public Row(Grid grid)
		{
			this.grid=grid;
		}
		
        public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
        public virtual void Draw(int xOffset, int y, System.Drawing.Graphics g)
        {
			int xPos=0;
			foreach(Cell c in cellList)
			{
				c.Draw(xPos,y,g);
				xPos+=grid.CellSize.Width;
			}
        }

        public void AddCell(Cell c)
        {
            cellList.Add(c);
        }
		
        /// <summary>
        /// The new cell takes the old one's position and is pointed at this row. If replaceCell is
        /// absent, IndexOf gives -1 and RemoveAt throws.
        /// </summary>
        public void ReplaceCell(Cell replaceCell, Cell cell)
        {
            int replacePos = cellList.IndexOf(replaceCell);
						
            cellList.RemoveAt(replacePos);
            cell.SetRow(this);
            cellList.Insert(replacePos, cell);
        }
        
		
    }

	public class RowCollection : System.Collections.CollectionBase
	{
		public Row this[ int index ] {
			get { return( (Row) List[index] ); }
			set { List[index] = value; }
		}
		
		public int Add( Row value )
		{
			return( List.Add( value ) );
		}

		public int IndexOf( Row value )
		{
			return( List.IndexOf( value ) );
		}

		public void Insert( int index, Row value )
		{
			List.Insert( index, value );
		}

		public void Remove( Row value )
		{
			List.Remove( value );
		}

		public bool Contains( Row value )
		{
			return( List.Contains( value ) );
		}

		protected override void OnInsert( int index, Object value )
		{
		}

		/// <summary>
		/// CollectionBase calls this for Remove and RemoveAt, but not for Clear.
		/// </summary>
		protected override void OnRemove( int index, Object value )
		{
			((Row)value).Dispose();
		}

		protected override void OnSet( int index, Object oldValue, Object newValue )
		{
		}

		protected override void OnValidate( Object value )
		{
		}
        
        /// <summary>
        /// The last row returns itself. A row that isn't found gives IndexOf -1, so pos becomes 0
        /// and the first row is returned.
        /// </summary>
        public virtual Row GetNextObject(Row value)
        {
            Row retVal=null;
            int pos=this.IndexOf(value);
            pos++;
            if(pos==base.Count)
                retVal=this[base.Count-1];
            else
                retVal=this[pos];
            return retVal;
        }
        /// <summary>
        /// The first row returns itself, and a row that isn't found also yields the first row.
        /// </summary>
        public virtual Row GetPrevObject(Row value)
        {
            Row retVal=null;
            int pos=this.IndexOf(value);
            pos--;
            if(pos <0)
                retVal=this[0];
            else
                retVal=this[pos];
            return retVal;
        }
	}
}
