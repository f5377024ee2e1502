/*
 * Shows a label on the left and a drop-down list filling the rest of the control. The list holds
 * Value/Text pairs, loaded from a server reference table, from a fixed "value:text;value:text"
 * string, or from both. SelectedValue reads and sets the selection by value, not by the text
 * shown.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 带标签的下拉框：列表来自服务器参照或样式中的固定项目。
	/// </summary>
	public class InputComboBox : System.Windows.Forms.UserControl
	{
		private class Item
		{
			public string Value, Text;
			public override string ToString() { return Text; }
		}

		private Label label1 = new Label();
		private ComboBox comboBox1 = new ComboBox();

		public InputComboBox()
		{
			label1.AutoSize = true;
			label1.Location = new Point(0, 4);
			comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			Controls.Add(comboBox1);
			Controls.Add(label1);
		}

		public string LabelText
		{
			get { return label1.Text; }
			set { label1.Text = value; PerformLayout(); }
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// With an empty label the combo box starts at 0 and takes the full width. Otherwise it
			// starts 2 pixels past the label's preferred width, so a 60-pixel label puts it at 62,
			// and its width is never below 20.
			int Left = label1.Text == "" ? 0 : label1.PreferredWidth + 2;
			comboBox1.SetBounds(Left, 0, System.Math.Max(20, Width - Left), Height);
		}

		//列表："值:文字;值:文字"，或参照名
		internal void LoadItems(string Reference, string Items)
		{
			comboBox1.Items.Clear();
			if (Reference != "")
			{
				DataTable List = CommonFunction.Reference(Reference, null);
				if (List != null)
					foreach (DataRow dr in List.Rows)
						comboBox1.Items.Add(new Item { Value = dr["Code"].ToString(), Text = dr["Name"].ToString() });
			}
			foreach (string s in Items.Split(';'))
				if (s != "")
				{
					// A piece with no colon, such as "A", gives both Value and Text "A". "A:B:C"
					// gives Value "A" and Text "C".
					string[] Part = s.Split(':');
					comboBox1.Items.Add(new Item { Value = Part[0], Text = Part[Part.Length - 1] });
				}
		}

		public object SelectedValue
		{
			get { return comboBox1.SelectedItem == null ? null : ((Item)comboBox1.SelectedItem).Value; }
			set
			{
				// Clearing first means a null or unmatched value leaves nothing selected. Values
				// are compared after trimming, so " 01 " selects item "01", and when values repeat
				// the last match wins.
				comboBox1.SelectedIndex = -1;
				foreach (Item i in comboBox1.Items)
					if (value != null && i.Value == value.ToString().Trim()) comboBox1.SelectedItem = i;
			}
		}

		public string Value
		{
			get { return SelectedValue == null ? "" : SelectedValue.ToString(); }
		}

		public override string Text
		{
			get { return comboBox1.Text; }
			set { }
		}
	}
}
