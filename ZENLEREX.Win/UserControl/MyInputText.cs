/*
 * A labelled text box that checks its entry against a style row. DataType and NotNull drive
 * DataValidity, while Reference and Relation drive a code lookup when focus leaves the box. The
 * text at Enter is kept, so Leave acts only on real changes, can roll back an unknown code, and
 * raises TextChangedLeave after an accepted change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 文本输入框的编辑部分。
	/// </summary>
	public class MyTextBox : Panel
	{
		public TextBox baseTextBox1 = new TextBox();

		public MyTextBox()
		{
			// The inner TextBox fills the panel and is public, so callers reach it directly
			// through baseTextBox1.
			baseTextBox1.Dock = DockStyle.Fill;
			Controls.Add(baseTextBox1);
		}
	}

	/// <summary>
	/// 带标签的文本输入框：按样式校验类型、非空，参照编码离开时查询名称。
	/// </summary>
	public class MyInputText : System.Windows.Forms.UserControl
	{
		private Label label1 = new Label();
		public MyTextBox myTextBox1 = new MyTextBox();
		private bool _ShowValidityMessage = true;
		/// <summary>
		/// This holds the box text at the moment of Enter. Leave compares against it to detect a
		/// change and restores it when a reference code is rejected.
		/// </summary>
		private string EnterText = "";
		internal DataRow Style;
		internal event EventHandler TextChangedLeave;

		public MyInputText()
		{
			label1.AutoSize = true;
			label1.Location = new Point(0, 4);
			myTextBox1.baseTextBox1.Enter += delegate { EnterText = TextBoxText; };
			myTextBox1.baseTextBox1.Leave += new EventHandler(baseTextBox1_Leave);
			Controls.Add(myTextBox1);
			Controls.Add(label1);
		}

		public string LabelText
		{
			get { return label1.Text; }
			set { label1.Text = value; PerformLayout(); }
		}

		public string TextBoxText
		{
			get { return myTextBox1.baseTextBox1.Text; }
			set { myTextBox1.baseTextBox1.Text = value == null ? "" : value; }
		}

		public override string Text
		{
			get { return TextBoxText; }
			set { TextBoxText = DataType == "date" ? DateText(value) : value; }
		}

		public bool ReadOnly
		{
			get { return myTextBox1.baseTextBox1.ReadOnly; }
			set { myTextBox1.baseTextBox1.ReadOnly = value; }
		}

		public bool ShowValidityMessage
		{
			get { return _ShowValidityMessage; }
			set { _ShowValidityMessage = value; }
		}

		private string DataType
		{
			get { return Styles.Value(Style, "DataType"); }
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int Left = label1.Text == "" ? 0 : label1.PreferredWidth + 2;
			myTextBox1.SetBounds(Left, 0, Math.Max(20, Width - Left), Height);
		}

		//日期统一为 yyyy-MM-dd
		private static string DateText(string Value)
		{
			DateTime Date;
			// Parsing uses the invariant culture, and a parsed date in any layout is rewritten as
			// yyyy-MM-dd. Text that does not parse is returned unchanged, so DataValidity can
			// still reject it.
			if (Value != null && DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
				return Date.ToString("yyyy-MM-dd");
			return Value;
		}

		//校验：非空及数据类型，失败时提示并定位
		internal bool DataValidity()
		{
			// A box that is hidden, read-only or has messages switched off always passes, with no
			// prompt.
			if (!ShowValidityMessage || !Visible || ReadOnly) return true;
			string Value = TextBoxText.Trim();
			string Message = "";
			decimal d;
			int i;
			DateTime t;
			// Empty text fails only when NotNull is "1". Non-empty text is checked against the
			// style's DataType, and any type other than decimal, int or date always passes.
			if (Value == "")
			{
				if (Styles.Value(Style, "NotNull") == "1") Message = LabelText + "不能为空！";
			}
			else if ((DataType == "decimal" && !decimal.TryParse(Value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
				|| (DataType == "int" && !int.TryParse(Value, out i))
				|| (DataType == "date" && !DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)))
				Message = LabelText + "[" + Value + "]格式不正确！";
			if (Message == "") return true;
			MessageWindow.Show(Message, StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			myTextBox1.baseTextBox1.Focus();
			return false;
		}

		//离开时：日期规整，参照编码查询名称(未知编码拒绝)，并通知窗体
		private void baseTextBox1_Leave(object sender, EventArgs e)
		{
			if (DataType == "date") TextBoxText = DateText(TextBoxText);
			// Date text is normalized before the compare, so retyping the same date in another
			// layout counts as no change and skips the lookup.
			if (TextBoxText == EnterText || ReadOnly) return;
			string Reference = Styles.Value(Style, "Reference");
			// Relation names another control on the form, and that control receives the Name
			// column of the matched reference row.
			Control Relation = Styles.Value(Style, "Relation") == "" || FindForm() == null ? null : CommonFunction.FindControl(FindForm(), Styles.Value(Style, "Relation"));
			if (Reference != "" && TextBoxText.Trim() != "")
			{
				DataTable Found = CommonFunction.Reference(Reference, TextBoxText.Trim());
				if (Found == null || Found.Rows.Count == 0)
				{
					MessageWindow.Show(LabelText + "[" + TextBoxText.Trim() + "]不存在！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					// An unknown code is rolled back to the text at Enter, and TextChangedLeave is
					// not raised.
					TextBoxText = EnterText;
					return;
				}
				if (Relation != null) Relation.Text = Found.Rows[0]["Name"].ToString();
			}
			else if (Reference != "" && Relation != null)
				Relation.Text = "";
			EnterText = TextBoxText;
			if (TextChangedLeave != null) TextChangedLeave(this, EventArgs.Empty);
		}
	}
}
