/*
 * Shared form services: writing text into a title-bar label, collecting a form's input and grid
 * data into a DataSet, and printing. ShowPrint looks up a named PrintFormat style and takes its
 * data from PrintDataSource or from the form. It lays the data out in PrintPages and then drives a
 * PrintDocument into one of four places: the preview dialog, a bitmap preview, the printer, or PNG
 * files when no printer is installed. PrintPages builds the full page list up front, so the
 * PrintPage handler only draws by index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公用处理：标题栏条件显示、窗体数据、打印。
	/// </summary>
	public class CommonProcess
	{
		private bool _Print = true;
		/// <summary>
		/// When null, ShowPrint collects the form's own data on every call. Once set, it is used
		/// for every later ShowPrint on this instance.
		/// </summary>
		private DataSet _PrintDataSource;

		//在标题栏的标签上显示文字
		public void BrowseData(Control TitleBar, string LabelName, string Text)
		{
			Control Label = CommonFunction.FindControl(TitleBar, LabelName);
			if (Label != null) Label.Text = Text;
		}

		//窗体数据：TableName 表为输入控件一行；单据加 BillSubDataTable，列表加 BaseSetDataTable
		public DataSet GetData(Form Form, string TableName)
		{
			DataSet FormData = new DataSet();
			FrmBase Base = (FrmBase)Form;
			// The caller names the input row table. ShowPrint passes PageHeaderDataSource, so head
			// fields resolve by control name.
			FormData.Tables.Add(Base.InputDataTable(TableName));
			if (Form is FrmBill)
				FormData.Tables.Add(((FrmBill)Form).GetBillData.Tables["BillSubDataTable"].Copy());
			C1FlexGrid Grid = Base.FindControl("gridQuery1") as C1FlexGrid;
			if (Form is FrmList && Grid != null)
			{
				DataTable Table = FormData.Tables.Add("BaseSetDataTable");
				// Columns take the grid column names with type object, so cell values keep their
				// types. Rows below Rows.Fixed are data rows, and null cells stay DBNull.
				for (int c = 0; c < Grid.Cols.Count; c++) Table.Columns.Add(Grid.Cols[c].Name, typeof(object));
				for (int r = Grid.Rows.Fixed; r < Grid.Rows.Count; r++)
				{
					DataRow dr = Table.Rows.Add();
					for (int c = 0; c < Grid.Cols.Count; c++)
						if (Grid[r, c] != null) dr[c] = Grid[r, c];
				}
			}
			return FormData;
		}

		//真打印前是否先弹出打印对话框选择打印机(只在装有打印机时)；连续打印设为 false，免得每张都问
		public bool Print
		{
			get { return _Print; }
			set { _Print = value; }
		}

		//打印数据：PageHeaderDataSource(表头一行) + BillSubDataTable(分录)；不设时取窗体数据
		public DataSet PrintDataSource
		{
			get { return _PrintDataSource; }
			set { _PrintDataSource = value; }
		}

		//按打印格式排版并预览或打印；IsBill：true 表头取表头表(单据)，false 表头取每组第一行分录(列表)
		public void ShowPrint(string FormatName, Form Form, Control Grid, bool Preview, bool IsBill)
		{
			DataRow[] Format = Styles.Rows("PrintFormat", "Name", FormatName);
			if (Format.Length == 0)
			{
				MessageWindow.Show("打印格式[" + FormatName + "]不存在！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// PrintDataSource takes priority over form data. For the lines, BillSubDataTable is
			// preferred to BaseSetDataTable, and a missing or empty head table gives a null head
			// row.
			DataSet Data = _PrintDataSource ?? GetData(Form, "PageHeaderDataSource");
			DataTable HeadTable = Data.Tables["PageHeaderDataSource"];
			DataRow Head = HeadTable != null && HeadTable.Rows.Count > 0 ? HeadTable.Rows[0] : null;
			PrintPages Pages = new PrintPages(Format[0], Head, Data.Tables["BillSubDataTable"] ?? Data.Tables["BaseSetDataTable"], IsBill, Grid as C1FlexGrid, Form.Font.FontFamily);
			PrintDocument Document = new PrintDocument();
			Document.DocumentName = Pages.Title;
			int Index = 0;
			// Index restarts at each BeginPrint because the same document can be run more than
			// once, by preview and then by printing. Without the reset, a second run would start
			// past the last page.
			Document.BeginPrint += delegate { Index = 0; };
			Document.PrintPage += delegate(object s, PrintPageEventArgs e)
			{
				Pages.Draw(e.Graphics, e.MarginBounds, Index++);
				// Example: with 3 pages, HasMorePages is true after pages 0 and 1 and false after
				// page 2.
				e.HasMorePages = Index < Pages.Count;
			};
			bool Printer;
			// Any exception while enumerating printers counts as no printer.
			try { Printer = PrinterSettings.InstalledPrinters.Count > 0; }
			catch { Printer = false; }
			try
			{
				// Preview with a printer uses PrintPreviewDialog, preview without one uses the
				// bitmap viewer, and printing goes to Output.
				if (Preview && Printer)
				{
					PrintPreviewDialog View = new PrintPreviewDialog();
					View.Document = Document;
					View.WindowState = FormWindowState.Maximized;
					View.ShowDialog(Form);
				}
				else if (Preview) ShowPages(Document, Form);
				else Output(Document, Printer, Form);
			}
			catch (Exception ex)
			{
				MessageWindow.Show(ex.Message, StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		//没有打印机时由打印机替身把每页存成 PNG(启动目录下 print 文件夹)
		private void Output(PrintDocument Document, bool Printer, Form Owner)
		{
			if (!Printer)
				new PngPrintController(Path.Combine(Application.StartupPath, "print")).Print(Document);
			else if (!_Print || new PrintDialog { Document = Document }.ShowDialog(Owner) == DialogResult.OK)
				Document.Print();
		}

		//没有打印机时的预览：页面由打印机替身画成位图，逐页显示
		private void ShowPages(PrintDocument Document, Form Owner)
		{
			// Passed null here; the rendered bitmaps are read back from Pages and shown at their
			// size divided by Zoom.
			PngPrintController Pages = new PngPrintController(null);
			Pages.Print(Document);
			Form View = new Form { Text = "打印预览--" + Document.DocumentName, Bounds = Screen.PrimaryScreen.WorkingArea };
			Panel Area = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
			int y = 10;
			foreach (Bitmap Page in Pages.Pages)
			{
				Area.Controls.Add(new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Image = Page, Bounds = new Rectangle(10, y, Page.Width / Pages.Zoom, Page.Height / Pages.Zoom) });
				// Pages stack vertically with a 10-pixel gap.
				y += Page.Height / Pages.Zoom + 10;
			}
			ToolBar Bar = new ToolBar { Appearance = ToolBarAppearance.Flat };
			Bar.Buttons.Add("打印");
			Bar.Buttons.Add("关闭");
			Bar.ButtonClick += delegate(object s, ToolBarButtonClickEventArgs e)
			{
				// Printing from this viewer always calls Output with Printer false, so it writes
				// PNG files rather than opening a dialog.
				if (e.Button.Text == "打印") Output(Document, false, View);
				else View.Close();
			};
			View.Controls.Add(Area);
			View.Controls.Add(Bar);
			View.ShowDialog(Owner);
			// The form and the page bitmaps are disposed only after the modal viewer closes,
			// because the picture boxes display them until then.
			View.Dispose();
			foreach (Bitmap Page in Pages.Pages) Page.Dispose();
		}

		//按打印格式分页排版：标题、表头项、分录表格(每页至多 Rows 行，GroupBy 每组另起一页，组末合计)、表尾项、页码
		private class PrintPages
		{
			/// <summary>
			/// One printed field: column name, caption, width in layout units, whether it is
			/// totalled, and whether it is right-aligned.
			/// </summary>
			private class Field { public string Name, Caption; public float Width; public bool Sum, Right; }
			/// <summary>
			/// One printed page. First and Second are the rows searched for head and footer values.
			/// Group is the whole group, used for totals, and Lines is the slice drawn on this
			/// page. No and Count number the pages within the group.
			/// </summary>
			private class Page { public DataRow First, Second; public List<DataRow> Group, Lines; public int No, Count; }
			public readonly string Title;
			/// <summary>
			/// Lines per page; the table is padded with empty rows up to this count.
			/// </summary>
			private int Rows;
			private List<Field> Header = new List<Field>(), Table = new List<Field>(), Footer = new List<Field>();
			private List<Page> Pages = new List<Page>();
			private Font Font, TitleFont;

			public PrintPages(DataRow Format, DataRow Head, DataTable Lines, bool IsBill, C1FlexGrid Grid, FontFamily Family)
			{
				string Name = Styles.Value(Format, "Name"), GroupBy = Styles.Value(Format, "GroupBy");
				// A LabTitle value in the head row overrides the format's Title.
				Title = Text(Head, "LabTitle") != "" ? Text(Head, "LabTitle") : Styles.Value(Format, "Title");
				// Rows falls back to 8, and field widths to 100, when the style value is missing,
				// zero or negative.
				Rows = Styles.Number(Format, "Rows") > 0 ? Styles.Number(Format, "Rows") : 8;
				Font = new Font(Family, 10);
				TitleFont = new Font(Family, 18, FontStyle.Bold);
				foreach (DataRow r in Styles.Rows("PrintField", "Format", Name))
				{
					Field f = new Field { Name = Styles.Value(r, "Name"), Caption = Styles.Value(r, "Caption"), Width = Styles.Number(r, "Width") > 0 ? Styles.Number(r, "Width") : 100, Sum = Styles.Value(r, "Sum") == "1" };
					// Without a caption in the style, the grid column's caption is used, or else
					// the field name.
					if (f.Caption == "") f.Caption = Grid != null && Grid.Cols[f.Name] != null ? Grid.Cols[f.Name].Caption : f.Name;
					//金额(合计列)及样式中的数值列靠右
					f.Right = f.Sum || Array.Exists(Styles.Rows("GridColumn", "Style", Styles.Value(Format, "Style"), "Name", f.Name), c => Styles.Value(c, "DataType") == "decimal");
					string Section = Styles.Value(r, "Section");
					(Section == "Header" ? Header : Section == "Footer" ? Footer : Table).Add(f);
				}
				//分组：每个不同的 GroupBy 值一组(按出现顺序)，跳过全空的行
				List<List<DataRow>> Groups = new List<List<DataRow>>();
				Dictionary<string, List<DataRow>> Keys = new Dictionary<string, List<DataRow>>();
				if (Lines != null)
					foreach (DataRow dr in Lines.Rows)
					{
						// A row where every table column is empty is skipped, so blank grid rows
						// print nothing.
						if (Table.TrueForAll(f => Text(dr, f.Name) == "")) continue;
						string Key = Text(dr, GroupBy);
						// Rows that share a GroupBy value join one group, in first-seen order.
						// Without a GroupBy column every row gets the empty key, so all lines form
						// one group.
						if (!Keys.ContainsKey(Key)) Groups.Add(Keys[Key] = new List<DataRow>());
						Keys[Key].Add(dr);
					}
				// An empty line set still yields one group, so at least one page prints with its
				// head, an empty table and its footer.
				if (Groups.Count == 0) Groups.Add(new List<DataRow>());
				foreach (List<DataRow> Group in Groups)
				{
					// Ceiling division: 17 lines with Rows 8 give 3 pages holding 8, 8 and 1
					// lines. An empty group gives 1 page with no lines.
					int Count = Math.Max(1, (Group.Count + Rows - 1) / Rows);
					DataRow Line = Group.Count > 0 ? Group[0] : null;
					for (int i = 0; i < Count; i++)
						Pages.Add(new Page { First = IsBill ? Head : Line, Second = IsBill ? Line : Head, Group = Group, No = i + 1, Count = Count,
							Lines = Group.GetRange(i * Rows, Math.Min(Rows, Group.Count - i * Rows)) });
				}
			}

			public int Count { get { return Pages.Count; } }

			private static string Text(DataRow dr, string Column)
			{
				// A missing row, a missing column and DBNull all read as empty. Dates print as
				// year-month-day; other values are trimmed.
				if (dr == null || !dr.Table.Columns.Contains(Column) || dr.IsNull(Column)) return "";
				return dr[Column] is DateTime ? ((DateTime)dr[Column]).ToString("yyyy-MM-dd") : dr[Column].ToString().Trim();
			}

			private static decimal Number(string s)
			{
				decimal v;
				// Accepts any number style in the invariant culture, so separators and signs
				// parse. Unparsable text counts as 0.
				return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0;
			}

			//合计列：两位小数，零不显示
			private static string Cell(DataRow dr, Field f)
			{
				string s = Text(dr, f.Name);
				// Example: 1234.5 in a Sum column prints as 1,234.50, and 0 prints blank. Non-sum
				// columns print their text unchanged.
				return !f.Sum || s == "" ? s : Number(s) == 0 ? "" : Number(s).ToString("N2", CultureInfo.InvariantCulture);
			}

			public void Draw(Graphics g, Rectangle m, int Index)
			{
				Page p = Pages[Index];
				StringFormat Center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
				// h is the base row height. y starts below the title band, whose height is the
				// title font height plus 16.
				float h = Font.GetHeight(g) + 8, y = m.Top + TitleFont.GetHeight(g) + 16;
				g.DrawString(Title, TitleFont, Brushes.Black, new RectangleF(m.Left, m.Top, m.Width, y - m.Top - 10), Center);
				//列宽按 Width，超出页宽时等比缩小；表格居中
				float Width = 0;
				Table.ForEach(f => Width += f.Width);
				// Example: columns totalling 1000 on a 700-wide margin scale by 0.7 and start at
				// the left margin. Narrower tables keep Scale 1 and are centred.
				float Scale = Math.Min(1, m.Width / Width), x = m.Left + (m.Width - Width * Scale) / 2;
				float[] W = Table.ConvertAll(f => f.Width * Scale).ToArray();
				Width *= Scale;
				y = Fields(g, x, Width, y, p, Header);
				y = Row(g, x, y, W, Table.ConvertAll(f => f.Caption).ToArray(), true, h);
				foreach (DataRow dr in p.Lines)
					y = Row(g, x, y, W, Table.ConvertAll(f => Cell(dr, f)).ToArray(), false, h);
				// Blank rows fill the page to Rows lines, so every page has the same table height
				// unless tall cells grow a row.
				for (int i = p.Lines.Count; i < Rows; i++)
					y = Row(g, x, y, W, new string[W.Length], false, h);
				// The total row prints only on the last page of a group, and it sums the whole
				// group, not just this page.
				if (p.No == p.Count && Table.Exists(f => f.Sum))
				{
					string[] Total = Table.ConvertAll(f =>
					{
						decimal s = 0;
						p.Group.ForEach(dr => s += Number(Text(dr, f.Name)));
						return f.Sum ? s.ToString("N2", CultureInfo.InvariantCulture) : null;
					}).ToArray();
					// The 合计 label goes in the first column only when that column is not itself
					// totalled.
					if (Total[0] == null) Total[0] = "合计";
					y = Row(g, x, y, W, Total, false, h);
				}
				// Footer fields start 6 below the table. The returned position is not needed,
				// because the page number sits at the bottom margin.
				Fields(g, x, Width, y + 6, p, Footer);
				g.DrawString("第" + p.No + "页/共" + p.Count + "页", Font, Brushes.Black, new RectangleF(m.Left, m.Bottom - h, m.Width, h), Center);
			}

			//"标题：值" 依次排开，每项约 170 宽，排不下换行；值先取主行，主行没有此列再取次行
			private float Fields(Graphics g, float x, float Width, float y, Page p, List<Field> List)
			{
				// Fields per line is the table width divided by 170, at least 1 and at most the
				// field count. Example: width 700 with 5 fields gives 4 per line, so the fifth
				// wraps.
				int n = Math.Max(1, Math.Min(List.Count, (int)Width / 170));
				float w = Width / n, h = Font.GetHeight(g) + 6;
				for (int i = 0; i < List.Count; i++)
				{
					// If First has the column, its value is used even when empty. Second is
					// consulted only when First is null or lacks the column.
					string Value = p.First != null && p.First.Table.Columns.Contains(List[i].Name) ? Text(p.First, List[i].Name) : Text(p.Second, List[i].Name);
					g.DrawString(List[i].Caption + "：" + Value, Font, Brushes.Black, new RectangleF(x + i % n * w, y + i / n * h, w, h));
				}
				// Returns the position below the last line plus 4. Example: 5 fields at 4 per line
				// take 2 lines.
				return y + (List.Count + n - 1) / n * h + 4;
			}

			//画一行带框的表格行，行高随多行内容增高；列标题居中
			private float Row(Graphics g, float x, float y, float[] W, string[] Cells, bool Caption, float h)
			{
				for (int i = 0; i < W.Length; i++)
					if (!string.IsNullOrEmpty(Cells[i])) h = Math.Max(h, g.MeasureString(Cells[i], Font, (int)W[i] - 6).Height + 8);
				for (int i = 0; i < W.Length; i++)
				{
					StringFormat Format = new StringFormat { LineAlignment = StringAlignment.Center };
					// Table[i] relies on Cells following the order of the Table field list, which
					// every caller builds from Table. Captions and the 合计 label are centred; other
					// cells follow the field's Right flag.
					Format.Alignment = Caption || Cells[i] == "合计" ? StringAlignment.Center : Table[i].Right ? StringAlignment.Far : StringAlignment.Near;
					g.DrawRectangle(Pens.Black, x, y, W[i], h);
					// A null cell draws only its border; the blank filler rows rely on this.
					if (Cells[i] != null) g.DrawString(Cells[i], Font, Brushes.Black, new RectangleF(x + 3, y + 4, W[i] - 6, h - 8), Format);
					x += W[i];
				}
				return y + h;
			}
		}
	}
}
