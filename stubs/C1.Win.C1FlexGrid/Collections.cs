// Stand-in for the commercial C1.Win.C1FlexGrid control, written from its callers (own code).
// Columns, rows, their collections and the small types the callers use.
using System;
using System.Collections.Generic;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// TreeStyleFlags here has only None, and nothing reads GridTree.Style. In C1FlexGrid the enum
	/// also has flags for outline lines and symbols, and setting Style changes how the outline tree
	/// is drawn.
	/// </summary>
	public enum TreeStyleFlags { None = 0 }

	public class GridTree
	{
		public TreeStyleFlags Style { get; set; }
	}

	public class RowColEventArgs : EventArgs
	{
		public RowColEventArgs(int row, int col) { Row = row; Col = col; }
		public int Row { get; }
		public int Col { get; }
		public bool Cancel { get; set; }
	}

	public delegate void RowColEventHandler(object sender, RowColEventArgs e);

	public class Column
	{
		readonly C1FlexGrid g;
		string name, caption;
		bool visible = true;
		int width = 80;
		internal Column(C1FlexGrid grid) { g = grid; }

		public string Name { get { return name; } set { name = value; g.Changed(); } }
		public string Caption { get { return caption; } set { caption = value; g.Changed(); } }
		public bool Visible { get { return visible; } set { visible = value; g.Changed(); } }
		public int Width { get { return width; } set { width = Math.Max(0, value); g.Changed(); } }
		public bool AllowEditing { get; set; } = true;
		public Type DataType { get; set; }
		public int Index { get { return g.Cols.list.IndexOf(this); } }
	}

	public class ColumnCollection
	{
		readonly C1FlexGrid g;
		internal readonly List<Column> list = new List<Column>();
		internal ColumnCollection(C1FlexGrid grid) { g = grid; }

		public int Count
		{
			get { return list.Count; }
			set
			{
				g.FinishEditing(false);
				while (list.Count < value) list.Add(new Column(g));
				if (list.Count > value)
				{
					list.RemoveRange(Math.Max(0, value), list.Count - Math.Max(0, value));
					foreach (Row r in g.Rows.list) r.Trim(list.Count);
				}
				g.Changed();
			}
		}

		public Column this[int index] { get { return list[index]; } }

		public Column this[string name] { get { int i = Find(name); return i < 0 ? null : list[i]; } }

		internal int Find(string name)
		{
			for (int i = 0; i < list.Count; i++)
				if (string.Equals(list[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
			return -1;
		}

		internal int IndexOf(string name)
		{
			int i = Find(name);
			if (i < 0) throw new ArgumentException("Column '" + name + "' not found.");
			return i;
		}
	}

	public class Row
	{
		readonly C1FlexGrid g;
		readonly List<object> values = new List<object>();
		internal Row(C1FlexGrid grid) { g = grid; }

		public object this[int col]
		{
			get
			{
				if (col < 0 || col >= g.Cols.Count) throw new ArgumentOutOfRangeException("col");
				return col < values.Count ? values[col] : null;
			}
			set
			{
				if (col < 0 || col >= g.Cols.Count) throw new ArgumentOutOfRangeException("col");
				while (values.Count <= col) values.Add(null);
				values[col] = value;
				g.Invalidate();
			}
		}

		public object this[string col]
		{
			get { return this[g.Cols.IndexOf(col)]; }
			set { this[g.Cols.IndexOf(col)] = value; }
		}

		internal void Trim(int count)
		{
			if (values.Count > count) values.RemoveRange(count, values.Count - count);
		}
	}

	public class RowCollection
	{
		readonly C1FlexGrid g;
		internal readonly List<Row> list = new List<Row>();
		int fix = 1, size = 18;
		internal RowCollection(C1FlexGrid grid) { g = grid; }

		public int Count
		{
			get { return list.Count; }
			set
			{
				g.FinishEditing(false);
				while (list.Count < value) list.Add(new Row(g));
				if (list.Count > value) list.RemoveRange(Math.Max(0, value), list.Count - Math.Max(0, value));
				g.Changed();
			}
		}

		public int Fixed { get { return fix; } set { fix = Math.Max(0, value); g.Changed(); } }
		public int DefaultSize { get { return size; } set { size = Math.Max(1, value); g.Changed(); } }

		public Row this[int index] { get { return list[index]; } }

		public void Insert(int index)
		{
			g.FinishEditing(false);
			list.Insert(index, new Row(g));
			g.Changed();
		}

		public void Remove(int index)
		{
			g.FinishEditing(false);
			list.RemoveAt(index);
			g.Changed();
		}
	}
}
