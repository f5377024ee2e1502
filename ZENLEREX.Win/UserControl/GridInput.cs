/*
 * An entry grid for bill detail lines, built on C1FlexGrid. SetColumns builds the columns from
 * style rows. Data rows follow the fixed rows, then come blank rows kept for typing, and finally a
 * total row when any column has Sum "1". GridDataSource converts between this layout and a
 * DataTable. Edits pass through OnAfterEdit, which checks types and references, raises CellChange
 * and recomputes totals, while keys insert or delete rows. SilentMove and LastRow stop RowChange
 * from firing during loads and code-driven moves, and blank strings and DBNull read as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据分录表格：列来自样式；数据行从第1行开始，其后留空行供录入，末行为合计行。
	/// </summary>
	public class GridInput : C1FlexGrid
	{
		/// <summary>
		/// Carries the event's row and column. Handlers of BeforeInsertRow and BeforeDeleteRow set
		/// Cancel to stop the key action; the other events ignore Cancel.
		/// </summary>
		public class RowChangeEventArgs : EventArgs
		{
			public int Row;
			public string ColumnName;
			public bool Cancel;

			public RowChangeEventArgs(int Row, string ColumnName)
			{
				this.Row = Row;
				this.ColumnName = ColumnName;
			}
		}
		public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);
		public delegate void RowEventHandler(object sender, RowChangeEventArgs e);

		public event RowChangeEventHandler RowChange;
		internal event RowChangeEventHandler CellChange;
		internal event RowEventHandler BeforeInsertRow;
		internal event RowEventHandler BeforeDeleteRow;

		/// <summary>
		/// Style rows found by column name for the Sum, Reference and NotNull settings.
		/// </summary>
		private DataRow[] ColumnStyles = new DataRow[0];
		/// <summary>
		/// True when a styled column has Sum "1". While it is true, the last row is the total row.
		/// </summary>
		private bool HasSum = false;
		private bool _ShowSelectColumn = false;
		private string _SelectColumnName = "SelectFlag";
		/// <summary>
		/// The row last considered for RowChange. Setting it to -1 forces the next notification.
		/// </summary>
		private int LastRow = -1;
		/// <summary>
		/// Restored into the cell when an edit fails its format or reference check.
		/// </summary>
		private object ValueBeforeEdit;
		/// <summary>
		/// While true, row moves do not raise RowChange.
		/// </summary>
		private bool SilentMove = false;

		//按样式建立列
		internal void SetColumns(DataRow[] Columns)
		{
			ColumnStyles = Columns;
			// Setting the count drops every earlier column, including an added selection column.
			Cols.Count = Columns.Length;
			for (int i = 0; i < Columns.Length; i++)
			{
				Column c = Cols[i];
				c.Name = Styles.Value(Columns[i], "Name");
				c.Caption = Styles.Value(Columns[i], "Caption");
				c.Width = Styles.Number(Columns[i], "Width") > 0 ? Styles.Number(Columns[i], "Width") : 80;
				c.Visible = Styles.Value(Columns[i], "Visible") != "0";
				c.AllowEditing = Styles.Value(Columns[i], "ReadOnly") != "1";
				string Type = Styles.Value(Columns[i], "DataType");
				// Other types leave DataType null, which means untyped.
				c.DataType = Type == "decimal" ? typeof(decimal) : Type == "int" ? typeof(int) : Type == "bool" ? typeof(bool) : null;
				if (Styles.Value(Columns[i], "Sum") == "1") HasSum = true;
			}
			// Rebuilds the rows as empty data, blank rows and the total row.
			GridDataSource = null;
		}

		private DataRow ColumnStyle(string Name)
		{
			foreach (DataRow dr in ColumnStyles)
				if (Styles.Value(dr, "Name") == Name) return dr;
			return null;
		}

		//空单元格(空串、DBNull)一律为 null
		public new object this[int row, string col]
		{
			// For example, a cell holding "  " reads as null, and writing "" stores null.
			get { return Empty(base[row, col]) ? null : base[row, col]; }
			set { base[row, col] = Empty(value) ? null : value; }
		}

		private static bool Empty(object Value)
		{
			return Value == null || Value == DBNull.Value || Value.ToString().Trim() == "";
		}

		//数据区结束行(不含合计行)
		private int DataEnd
		{
			get { return HasSum ? Rows.Count - 1 : Rows.Count; }
		}

		//有效数据行数：到最后一个非空行为止
		public int AvailabilityDataRows
		{
			get
			{
				// The scan goes backward from the last row before the total row. For example, with
				// Fixed = 1 and filled rows 1 to 3, this returns 3. Blank gaps inside the filled
				// rows are counted. The selection column is ignored, so a ticked but empty row
				// does not count.
				for (int r = DataEnd - 1; r >= Rows.Fixed; r--)
					for (int c = 0; c < Cols.Count; c++)
						if (Cols[c].Name != _SelectColumnName && !Empty(base[r, c])) return r - Rows.Fixed + 1;
				return 0;
			}
		}

		public bool ShowSelectColumn
		{
			get { return _ShowSelectColumn; }
			set
			{
				_ShowSelectColumn = value;
				if (value && Cols[_SelectColumnName] == null)
				{
					Cols.Count++;
					// The loop copies from right to left so no column is overwritten before it has
					// been copied. Column 0 is then reused for the selection column. Styles are
					// looked up by name, so the shift does not affect them.
					for (int c = Cols.Count - 1; c > 0; c--) CopyColumn(Cols[c - 1], Cols[c]);
					Cols[0].Name = _SelectColumnName;
					Cols[0].Caption = "选择";
					Cols[0].Width = 40;
					Cols[0].Visible = true;
					Cols[0].AllowEditing = true;
					Cols[0].DataType = typeof(bool);
				}
			}
		}

		private void CopyColumn(Column From, Column To)
		{
			To.Name = From.Name; To.Caption = From.Caption; To.Width = From.Width;
			To.Visible = From.Visible; To.AllowEditing = From.AllowEditing; To.DataType = From.DataType;
			for (int r = 0; r < Rows.Count; r++) base[r, To.Index] = base[r, From.Index];
		}

		public string SelectColumnName
		{
			get { return _SelectColumnName; }
			set
			{
				// The existing column is renamed so that lookups by the new name keep finding it.
				if (Cols[_SelectColumnName] != null) Cols[_SelectColumnName].Name = value;
				_SelectColumnName = value;
			}
		}

		//表格数据：取有效数据行；赋值时重建数据行、空行及合计行
		public DataTable GridDataSource
		{
			get
			{
				DataTable Table = new DataTable("BillSubDataTable");
				// Every column, including hidden columns and the selection column, is typed
				// object.
				for (int c = 0; c < Cols.Count; c++) Table.Columns.Add(Cols[c].Name, typeof(object));
				for (int r = Rows.Fixed; r < Rows.Fixed + AvailabilityDataRows; r++)
				{
					DataRow dr = Table.NewRow();
					for (int c = 0; c < Cols.Count; c++)
						dr[c] = Empty(base[r, c]) ? DBNull.Value : base[r, c];
					Table.Rows.Add(dr);
				}
				return Table;
			}
			set
			{
				// Prevents RowChange from firing while the rows are rebuilt.
				SilentMove = true;
				Rows.Count = Rows.Fixed;
				if (value != null)
					foreach (DataRow dr in value.Rows)
					{
						Rows.Count++;
						for (int c = 0; c < Cols.Count; c++)
						{
							if (value.Columns.Contains(Cols[c].Name))
								base[Rows.Count - 1, c] = Empty(dr[Cols[c].Name]) ? null : dr[Cols[c].Name];
							else if (Cols[c].Name == _SelectColumnName)
								base[Rows.Count - 1, c] = false;
						}
					}
				// The total row is appended after the data rows. AddBlankRows then inserts blank
				// rows before it.
				if (HasSum) Rows.Count++;
				AddBlankRows();
				SumOperation();
				//单据提供大写金额(ChangeMoneyToChinese)时，合计行的科目名称显示借方合计的大写
				Form Bill = FindForm();
				// GetMethod with a type list finds only a public method taking one decimal. If the
				// grid has no AccName column, the result is ignored.
				System.Reflection.MethodInfo Words = Bill == null ? null : Bill.GetType().GetMethod("ChangeMoneyToChinese", new Type[] { typeof(decimal) });
				if (Words != null && GetSumColmnValue("MoneyDR") != null) SetSumColmnValue("AccName", Words.Invoke(Bill, new object[] { GetSumColmnValue("MoneyDR") }));
				//数据就绪后再通知当前行
				SilentMove = false;
				// With LastRow at -1, the current row counts as new, so RowChange fires even when
				// the index is unchanged.
				LastRow = -1;
				OnRowColChange(EventArgs.Empty);
			}
		}

		//可录入的表格保留空行(至少一行，合计行前共不少于8行)
		private void AddBlankRows()
		{
			bool Editable = false;
			for (int c = 0; c < Cols.Count; c++)
				if (Cols[c].AllowEditing && Cols[c].Name != _SelectColumnName) Editable = true;
			// A grid whose only editable column is the selection column gets no blank rows.
			if (!Editable) return;
			// For example, 3 data rows need 5 blanks, making 8 rows before the total row, while 10
			// data rows need 1. Rows are inserted at DataEnd, just before the total row.
			int Need = Math.Max(1, 8 - AvailabilityDataRows);
			while (DataEnd - Rows.Fixed - AvailabilityDataRows < Need)
				Rows.Insert(DataEnd);
		}

		private int SumColumn(string Name)
		{
			Column c = Cols[Name];
			return c == null ? -1 : c.Index;
		}

		public object GetSumColmnValue(string Name)
		{
			int c = SumColumn(Name);
			if (!HasSum || c < 0) return null;
			// Returns null when there is no total row, no such column, or the cell is blank.
			return Empty(base[Rows.Count - 1, c]) ? null : base[Rows.Count - 1, c];
		}

		//表格没有该列时忽略
		public void SetSumColmnValue(string Name, object Value)
		{
			int c = SumColumn(Name);
			if (HasSum && c >= 0) base[Rows.Count - 1, c] = Value;
		}

		//重新计算合计行
		public void SumOperation()
		{
			if (!HasSum) return;
			for (int c = 0; c < Cols.Count; c++)
			{
				DataRow Style = ColumnStyle(Cols[c].Name);
				if (Styles.Value(Style, "Sum") != "1") continue;
				decimal Sum = 0, d;
				// Every row between the fixed rows and the total row is summed, and non-numeric
				// text is skipped. Parsing uses the invariant culture, so "1,234.50" gives
				// 1234.50.
				for (int r = Rows.Fixed; r < DataEnd; r++)
					if (!Empty(base[r, c]) && decimal.TryParse(base[r, c].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out d)) Sum += d;
				// A zero total is stored as null so the cell shows blank.
				base[Rows.Count - 1, c] = Sum == 0 ? null : (object)Sum;
			}
			// The first visible column gets the "合计" label only when its total cell is empty.
			for (int c = 0; c < Cols.Count; c++)
				if (Cols[c].Visible)
				{
					if (Empty(base[Rows.Count - 1, c])) base[Rows.Count - 1, c] = "合计";
					break;
				}
		}

		//非空及类型校验，失败时提示并定位
		internal bool DataValidity()
		{
			// Only rows up to the last non-empty row are checked. The first empty NotNull cell
			// shows a message and moves to that cell.
			for (int r = Rows.Fixed; r < Rows.Fixed + AvailabilityDataRows; r++)
				foreach (DataRow Style in ColumnStyles)
				{
					string Name = Styles.Value(Style, "Name");
					if (Styles.Value(Style, "NotNull") == "1" && this[r, Name] == null)
					{
						MessageWindow.Show("第" + r + "行" + Styles.Value(Style, "Caption") + "不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Uses the silent Row setter, so moving here does not raise RowChange.
						Row = r;
						Col = Cols[Name].Index;
						Focus();
						return false;
					}
				}
			return true;
		}

		protected override void OnBeforeEdit(RowColEventArgs e)
		{
			// Cancelling keeps the total row from being edited. The old value is still captured.
			if (HasSum && e.Row == Rows.Count - 1) e.Cancel = true;
			ValueBeforeEdit = base[e.Row, e.Col];
			base.OnBeforeEdit(e);
		}

		//编辑后：类型校验，参照填充，保留空行，通知单据，合计
		protected override void OnAfterEdit(RowColEventArgs e)
		{
			base.OnAfterEdit(e);
			string Name = Cols[e.Col].Name;
			DataRow Style = ColumnStyle(Name);
			object Value = this[e.Row, Name];
			decimal d;
			if (Value != null && (Cols[e.Col].DataType == typeof(decimal) || Cols[e.Col].DataType == typeof(int))
				&& !decimal.TryParse(Value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
			{
				MessageWindow.Show(Cols[e.Col].Caption + "[" + Value + "]格式不正确！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// A bad value is rolled back, and the reference lookup, CellChange and totals are
				// skipped.
				base[e.Row, e.Col] = ValueBeforeEdit;
				return;
			}
			if (Value != null && Styles.Value(Style, "Reference") != "")
			{
				DataTable Found = CommonFunction.Reference(Styles.Value(Style, "Reference"), Value.ToString().Trim());
				if (Found == null || Found.Rows.Count == 0)
				{
					MessageWindow.Show(Cols[e.Col].Caption + "[" + Value + "]不存在！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					base[e.Row, e.Col] = ValueBeforeEdit;
					return;
				}
				// Other columns from the first matching row fill cells whose column names match.
				// Code and Name are skipped.
				foreach (DataColumn dc in Found.Columns)
					if (dc.ColumnName != "Code" && dc.ColumnName != "Name" && Cols[dc.ColumnName] != null)
						this[e.Row, dc.ColumnName] = Found.Rows[0][dc];
			}
			// Typing into the last blank row creates a new blank row.
			AddBlankRows();
			if (CellChange != null) CellChange(this, new RowChangeEventArgs(e.Row, Name));
			//单据的处理(如清除另一方金额)之后再合计
			SumOperation();
		}

		//代码设置当前行时不引发 RowChange(如校验失败后定位到该行)
		public new int Row
		{
			get { return base.Row; }
			set
			{
				SilentMove = true;
				base.Row = value;
				SilentMove = false;
			}
		}

		protected override void OnRowColChange(EventArgs e)
		{
			base.OnRowColChange(e);
			if (base.Row == LastRow) return;
			LastRow = base.Row;
			if (RowChange != null && !SilentMove && base.Row >= 0 && Col >= 0) RowChange(this, new RowChangeEventArgs(base.Row, Cols[Col].Name));
		}

		//Insert 插入行，Ctrl+Delete 删除行
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			bool Insert = e.KeyCode == Keys.Insert;
			bool Delete = e.KeyCode == Keys.Delete && e.Control;
			// Acts only on an editable grid whose current row is in the data area, not a header or
			// the total row.
			if ((!Insert && !Delete) || !AllowEditing || Row < Rows.Fixed || Row >= DataEnd) return;
			RowChangeEventArgs Args = new RowChangeEventArgs(Row, Cols[Col].Name);
			RowEventHandler Handler = Insert ? BeforeInsertRow : BeforeDeleteRow;
			if (Handler != null) Handler(this, Args);
			if (Args.Cancel) return;
			// Insert adds an empty row above the current row. Ctrl+Delete removes the current row.
			// Blank rows and totals are then brought up to date.
			if (Insert) Rows.Insert(Row);
			else Rows.Remove(Row);
			AddBlankRows();
			SumOperation();
			e.Handled = true;
		}
	}
}
