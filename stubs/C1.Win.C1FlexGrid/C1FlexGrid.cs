// Stand-in for the commercial C1.Win.C1FlexGrid control, written from its callers (own code).
// An owner-painted grid: fixed caption rows, cells, scroll bars, keyboard/mouse moves, in-place TextBox editor.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : Control, ISupportInitialize
	{
		readonly VScrollBar vsb = new VScrollBar();
		readonly HScrollBar hsb = new HScrollBar();
		readonly Editor editor;
		int row = -1, col = -1, erow, ecol;
		bool editing, allowEditing = true;

		public C1FlexGrid()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			Cols = new ColumnCollection(this);
			Rows = new RowCollection(this);
			Tree = new GridTree();
			editor = new Editor(this) { Visible = false, BorderStyle = BorderStyle.None };
			editor.Leave += (s, e) => Finish(false, false);
			vsb.Visible = hsb.Visible = false;
			vsb.ValueChanged += Scrolled;
			hsb.ValueChanged += Scrolled;
			Controls.AddRange(new Control[] { vsb, hsb, editor });
			// The grid starts with one fixed caption row and no columns. A new C1FlexGrid, by
			// contrast, starts with several rows and columns, including a fixed header column.
			Rows.Count = 1;
		}

		public RowCollection Rows { get; }
		public ColumnCollection Cols { get; }
		public GridTree Tree { get; }

		public object this[int row, int col] { get { return Rows[row][col]; } set { Rows[row][col] = value; } }
		public object this[int row, string colName] { get { return Rows[row][colName]; } set { Rows[row][colName] = value; } }

		public int Row { get { return row; } set { Select(value, col); } }
		public int Col { get { return col; } set { Select(row, value); } }
		/// <summary>
		/// RowSel always equals Row in this stub, since it keeps no range selection. In C1FlexGrid,
		/// RowSel is the far end of the selected range and can differ from Row.
		/// </summary>
		public int RowSel { get { return row; } }

		public bool AllowEditing
		{
			get { return allowEditing; }
			set { allowEditing = value; if (!value) FinishEditing(false); }
		}

		public event RowColEventHandler BeforeEdit;
		protected virtual void OnBeforeEdit(RowColEventArgs e) { BeforeEdit?.Invoke(this, e); }
		/// <summary>
		/// OnAfterEdit and OnRowColChange do nothing here. C1FlexGrid raises its AfterEdit and
		/// RowColChange events from them, and this stub has no such events for handlers to attach
		/// to.
		/// </summary>
		protected virtual void OnAfterEdit(RowColEventArgs e) { }
		protected virtual void OnRowColChange(EventArgs e) { }

		public void BeginInit() { }
		public void EndInit() { Changed(); }

		public void StartEditing(int row, int col)
		{
			FinishEditing(false);
			if (!CanEdit(col) || row < Rows.Fixed || row >= Rows.Count) return;
			Select(row, col);
			var e = new RowColEventArgs(row, col);
			OnBeforeEdit(e);
			if (e.Cancel) return;
			erow = row; ecol = col; editing = true;
			Rectangle rc = CellRect(row, col);
			rc.Inflate(-2, -2);
			editor.Bounds = rc;
			editor.Font = Font;
			editor.TextAlign = Numeric(Rows[row][col], Cols[col]) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			editor.Text = Convert.ToString(Rows[row][col]);
			editor.Visible = true;
			editor.Focus();
			editor.SelectAll();
			Invalidate();
		}

		public void FinishEditing(bool cancel) { Finish(cancel, editor.ContainsFocus); }

		void Finish(bool cancel, bool refocus)
		{
			if (!editing) return;
			editing = false;
			if (refocus) Focus();
			editor.Visible = false;
			Invalidate();
			if (cancel) return;
			string s = editor.Text;
			// Blank editor text is stored as null, and any other text as the raw string, with no
			// conversion to the column's DataType. C1FlexGrid converts edited values for typed
			// columns.
			Rows[erow][ecol] = s.Trim() == "" ? null : s;
			OnAfterEdit(new RowColEventArgs(erow, ecol));
		}

		// Called by the collections and columns after any change of shape: keeps Row/Col valid, scroll bars right.
		internal void Changed()
		{
			int r = row, c = Math.Min(col, Cols.Count - 1);
			if (Rows.Count <= Rows.Fixed) r = -1;
			else if (r < 0) { r = Rows.Fixed; c = -1; }
			else if (r >= Rows.Count) r = Rows.Count - 1;
			if (r >= 0 && (c < 0 || !Cols[c].Visible)) c = NextCol(-1, 1, false);
			DoLayout();
			Invalidate();
			if (r == row && c == col) return;
			row = r; col = c;
			OnRowColChange(EventArgs.Empty);
		}

		void Select(int r, int c)
		{
			r = Math.Max(-1, Math.Min(r, Rows.Count - 1));
			c = Math.Max(-1, Math.Min(c, Cols.Count - 1));
			if (r == row && c == col) return;
			FinishEditing(false);
			row = r; col = c;
			ShowCell(r, c);
			Invalidate();
			OnRowColChange(EventArgs.Empty);
		}

		bool CanEdit(int c)
		{
			return allowEditing && c >= 0 && c < Cols.Count && Cols[c].AllowEditing && Cols[c].Visible;
		}

		int NextCol(int from, int dir, bool editable)
		{
			for (int i = from + dir; i >= 0 && i < Cols.Count; i += dir)
				if (Cols[i].Visible && (!editable || CanEdit(i))) return i;
			return -1;
		}

		void Go(int r, int c)
		{
			if (row < 0) return;
			Select(Math.Max(Rows.Fixed, Math.Min(r, Rows.Count - 1)), c < 0 ? col : c);
		}

		// Tab (all visible cells) and Enter (editable cells; straight down on a grid without any) moves.
		void Step(int dir, bool editable)
		{
			if (row < 0) return;
			if (editable && NextCol(-1, 1, true) < 0) { Go(row + 1, col); return; }
			int c = NextCol(col, dir, editable);
			if (c >= 0) { Select(row, c); return; }
			if (row + dir >= Rows.Fixed && row + dir < Rows.Count)
				Select(row + dir, NextCol(dir > 0 ? -1 : Cols.Count, dir, editable));
		}

		bool Navigate(Keys k, bool shift)
		{
			int page = Math.Max(1, vsb.LargeChange);
			switch (k)
			{
				case Keys.Up: Go(row - 1, col); break;
				case Keys.Down: Go(row + 1, col); break;
				case Keys.PageUp: Go(row - page, col); break;
				case Keys.PageDown: Go(row + page, col); break;
				case Keys.Left: Go(row, NextCol(col, -1, false)); break;
				case Keys.Right: Go(row, NextCol(col, 1, false)); break;
				case Keys.Home: Go(row, NextCol(-1, 1, false)); break;
				case Keys.End: Go(row, NextCol(Cols.Count, -1, false)); break;
				case Keys.Tab: Step(shift ? -1 : 1, false); break;
				case Keys.Enter: Step(1, true); break;
				case Keys.F2: StartEditing(row, col); break;
				default: return false;
			}
			return true;
		}

		bool EditorKey(Keys k, bool shift)
		{
			switch (k)
			{
				case Keys.Escape: Finish(true, true); return true;
				case Keys.Enter: Finish(false, true); OnKeyDown(new KeyEventArgs(Keys.Enter)); return true;
				case Keys.Tab:
				case Keys.Up:
				case Keys.Down: Finish(false, true); Navigate(k, shift); return true;
			}
			return false;
		}

		protected override bool IsInputKey(Keys k)
		{
			if ((k & (Keys.Alt | Keys.Control)) != 0) return base.IsInputKey(k);
			switch (k & Keys.KeyCode)
			{
				case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.PageUp: case Keys.PageDown:
				case Keys.Home: case Keys.End: case Keys.Tab: case Keys.Enter: return true;
			}
			return base.IsInputKey(k);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && !e.Alt && !e.Control && Navigate(e.KeyCode, e.Shift)) e.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			char ch = e.KeyChar;
			if (e.Handled || editing || char.IsControl(ch) || ch == ' ' || ch == '=') return;
			StartEditing(row, col);
			if (!editing) return;
			editor.Text = ch.ToString();
			editor.SelectionStart = 1;
			e.Handled = true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			FinishEditing(false);
			Focus();
			int r, c;
			if (e.Button == MouseButtons.Left && Hit(e.Location, out r, out c) && r >= Rows.Fixed) Select(r, c);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			int r, c;
			if (Hit(PointToClient(MousePosition), out r, out c) && r == row && c == col) StartEditing(r, c);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (vsb.Visible) SetBar(vsb, vsb.Value - e.Delta / 40);
		}

		protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
		protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); DoLayout(); }

		void Scrolled(object sender, EventArgs e)
		{
			FinishEditing(false);
			Invalidate();
		}

		static void SetBar(ScrollBar s, int v)
		{
			s.Value = Math.Max(0, Math.Min(v, s.Maximum - s.LargeChange + 1));
		}

		int HeaderH { get { return Math.Min(Rows.Fixed, Rows.Count) * Rows.DefaultSize; } }

		int ColX(int c)
		{
			int x = -hsb.Value;
			for (int i = 0; i < c; i++) if (Cols[i].Visible) x += Cols[i].Width;
			return x;
		}

		int RowY(int r)
		{
			return r < Rows.Fixed ? r * Rows.DefaultSize : HeaderH + (r - Rows.Fixed - vsb.Value) * Rows.DefaultSize;
		}

		Rectangle CellRect(int r, int c) { return new Rectangle(ColX(c), RowY(r), Cols[c].Width, Rows.DefaultSize); }

		bool Hit(Point p, out int r, out int c)
		{
			r = p.Y < HeaderH ? p.Y / Rows.DefaultSize : Rows.Fixed + vsb.Value + (p.Y - HeaderH) / Rows.DefaultSize;
			c = -1;
			for (int i = 0, x = -hsb.Value; i < Cols.Count; i++)
			{
				if (!Cols[i].Visible) continue;
				if (p.X >= x && p.X < x + Cols[i].Width) c = i;
				x += Cols[i].Width;
			}
			return c >= 0 && p.Y >= 0 && r < Rows.Count;
		}

		void ShowCell(int r, int c)
		{
			int top = Rows.Fixed + vsb.Value, page = Math.Max(1, vsb.LargeChange);
			if (r >= Rows.Fixed && r < top) SetBar(vsb, r - Rows.Fixed);
			else if (r >= top + page) SetBar(vsb, r - Rows.Fixed - page + 1);
			if (c < 0 || !Cols[c].Visible) return;
			int x = ColX(c) + hsb.Value, w = ClientSize.Width - (vsb.Visible ? vsb.Width : 0);
			if (x < hsb.Value) SetBar(hsb, x);
			else if (x + Cols[c].Width > hsb.Value + w) SetBar(hsb, x + Cols[c].Width - w);
		}

		void DoLayout()
		{
			int rh = Rows.DefaultSize, n = Math.Max(0, Rows.Count - Rows.Fixed), tw = 0;
			foreach (Column c in Cols.list) if (c.Visible) tw += c.Width;
			int w = ClientSize.Width, h = ClientSize.Height;
			bool vv = false, hv = false;
			for (int i = 0; i < 2; i++)
			{
				vv = HeaderH + n * rh > h - (hv ? hsb.Height : 0);
				hv = tw > w - (vv ? vsb.Width : 0);
			}
			int vw = w - (vv ? vsb.Width : 0), vh = h - (hv ? hsb.Height : 0);
			int page = Math.Max(1, (vh - HeaderH) / rh);
			vsb.Value = vv ? Math.Min(vsb.Value, Math.Max(0, n - page)) : 0;
			vsb.Maximum = Math.Max(0, n - 1);
			vsb.LargeChange = page;
			hsb.Value = hv ? Math.Min(hsb.Value, Math.Max(0, tw - vw)) : 0;
			hsb.Maximum = Math.Max(0, tw - 1);
			hsb.LargeChange = Math.Max(1, vw);
			hsb.SmallChange = 20;
			vsb.SetBounds(vw, 0, vsb.Width, vh);
			hsb.SetBounds(0, vh, vw, hsb.Height);
			vsb.Visible = vv;
			hsb.Visible = hv;
		}

		static bool Numeric(object v, Column c)
		{
			Type t = c.DataType;
			return v is decimal || v is int || v is double || v is long || v is float
				|| t == typeof(decimal) || t == typeof(int) || t == typeof(double);
		}

		static string Display(object v, Column c)
		{
			if (v is bool) return (bool)v ? "√" : "";
			if (c.DataType == typeof(bool) && v is string) return string.Equals((string)v, "True", StringComparison.OrdinalIgnoreCase) ? "√" : "";
			return Convert.ToString(v);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			// rows stay above the horizontal bar and left of the vertical one
			g.SetClip(new Rectangle(0, 0, ClientSize.Width - (vsb.Visible ? vsb.Width : 0), ClientSize.Height - (hsb.Visible ? hsb.Height : 0)));
			int rh = Rows.DefaultSize;
			bool focus = ContainsFocus;
			using (var sf = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
			using (var grid = new Pen(Color.Silver))
			using (var dark = new Pen(SystemColors.ControlDark))
			{
				Action<int> paintRow = r =>
				{
					bool hdr = r < Rows.Fixed;
					for (int c = 0, x = -hsb.Value; c < Cols.Count; c++)
					{
						Column cl = Cols[c];
						if (!cl.Visible) continue;
						var rc = new Rectangle(x, RowY(r), cl.Width, rh);
						x += cl.Width;
						if (rc.Right < 0 || rc.Left > ClientSize.Width) continue;
						Color back = BackColor, fore = ForeColor;
						string text;
						if (hdr)
						{
							back = SystemColors.Control;
							text = cl.Caption ?? cl.Name;
							sf.Alignment = StringAlignment.Center;
						}
						else
						{
							object v = Rows[r][c];
							text = Display(v, cl);
							sf.Alignment = Numeric(v, cl) ? StringAlignment.Far : StringAlignment.Near;
							if (r == row && c == col) { back = focus ? SystemColors.Highlight : Color.LightSteelBlue; if (focus) fore = SystemColors.HighlightText; }
							else if (r == row) back = Color.FromArgb(232, 240, 255);
						}
						using (var b = new SolidBrush(back)) g.FillRectangle(b, rc);
						using (var b = new SolidBrush(fore)) g.DrawString(text, Font, b, new RectangleF(rc.X + 2, rc.Y, rc.Width - 4, rc.Height), sf);
						Pen p = hdr ? dark : grid;
						g.DrawLine(p, rc.Right - 1, rc.Top, rc.Right - 1, rc.Bottom - 1);
						g.DrawLine(p, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
					}
				};
				for (int r = Rows.Fixed + vsb.Value; r < Rows.Count && RowY(r) < ClientSize.Height; r++) paintRow(r);
				for (int r = 0; r < Math.Min(Rows.Fixed, Rows.Count); r++) paintRow(r);
			}
		}

		/// <summary>
		/// A plain TextBox edits every column here, bool columns included. C1FlexGrid edits bool
		/// columns with a check box.
		/// </summary>
		class Editor : TextBox
		{
			readonly C1FlexGrid g;
			public Editor(C1FlexGrid grid) { g = grid; AutoSize = false; }

			protected override bool IsInputKey(Keys k)
			{
				switch (k & ~Keys.Shift)
				{
					case Keys.Enter: case Keys.Tab: case Keys.Escape: case Keys.Up: case Keys.Down: return true;
				}
				return base.IsInputKey(k);
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown(e);
				if (!e.Handled && g.EditorKey(e.KeyCode, e.Shift)) e.Handled = e.SuppressKeyPress = true;
			}
		}
	}
}
