// Stands in for the TenTec iGrid control (TenTec.Windows.iGridLib): a WinForms control holding
// columns and rows of cells, with only the members AlraLix calls (plus Cols.Add and Rows.Add to fill it).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    public enum iGRowType { Normal, AutoGroupRow, ManualGroupRow }

    public enum iGCellType { Text, Check }

    public class iGrid : Control
    {
        public iGColCollection Cols { get; }
        public iGRowCollection Rows { get; }

        public iGrid()
        {
            Cols = new iGColCollection(this);
            Rows = new iGRowCollection(this);
        }
    }

    public class iGColCollection : ReadOnlyCollection<iGCol>
    {
        private readonly iGrid grid;

        internal iGColCollection(iGrid grid) : base(new List<iGCol>()) { this.grid = grid; }

        /// <summary>Adds a column at the end; every row gets an empty cell for it.</summary>
        public iGCol Add(string text)
        {
            var col = new iGCol { Index = Count, Text = text };
            Items.Add(col);
            foreach (iGRow row in grid.Rows)
                row.Cells.Add(col);
            return col;
        }
    }

    public class iGRowCollection : ReadOnlyCollection<iGRow>
    {
        private readonly iGrid grid;

        internal iGRowCollection(iGrid grid) : base(new List<iGRow>()) { this.grid = grid; }

        /// <summary>Adds a Normal row at the end, with one empty cell per column.</summary>
        public iGRow Add()
        {
            var row = new iGRow { Index = Count };
            foreach (iGCol col in grid.Cols)
                row.Cells.Add(col);
            Items.Add(row);
            return row;
        }
    }

    public class iGCol
    {
        public int Index { get; internal set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class iGRow
    {
        public int Index { get; internal set; }
        public iGRowType Type { get; set; } = iGRowType.Normal;
        public bool Visible { get; set; } = true;
        public iGCellCollection Cells { get; } = new iGCellCollection();
        /// <summary>The text of a group row.</summary>
        public iGCell RowTextCell { get; } = new iGCell(null);
    }

    public class iGCellCollection : ReadOnlyCollection<iGCell>
    {
        internal iGCellCollection() : base(new List<iGCell>()) { }

        internal void Add(iGCol col) => Items.Add(new iGCell(col));
    }

    public class iGCell
    {
        internal iGCell(iGCol col) { Col = col; }

        public iGCol Col { get; }
        public int ColIndex => Col == null ? -1 : Col.Index;
        public iGCellType Type { get; set; } = iGCellType.Text;
        public object Value { get; set; }
    }
}
