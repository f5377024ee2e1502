/*
 * A fixed-size condition dialog. CreateQueryConditionString validates the inputs and turns each
 * non-blank style input into a condition row, skipping grids and unticked check boxes. It also
 * builds a readable summary of the conditions. The results are left in the public QueryCondition
 * DataSet and TitleCondition string for the caller to read.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 查询条件对话框：确定时生成查询条件及其说明文字。
	/// </summary>
	public class FrmQueryConditionInput : FrmBase
	{
		protected Button OkButton = new Button();
		protected Button DefaultButton = new Button();
		private Label ExplainLabel = new Label();
		public DataSet QueryCondition;
		public string TitleCondition = "";

		public FrmQueryConditionInput()
		{
			toolBarBase.Visible = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size(346, 229);
			OkButton.Name = "OkButton";
			OkButton.Text = "确定(&O)";
			OkButton.SetBounds(176, 194, 75, 25);
			DefaultButton.Name = "DefaultButton";
			DefaultButton.Text = "默认(&D)";
			DefaultButton.SetBounds(258, 194, 75, 25);
			ExplainLabel.Text = "条件为空表示不限制";
			ExplainLabel.SetBounds(8, 199, 160, 20);
			foreach (Control c in new Control[] { OkButton, DefaultButton, ExplainLabel })
			{
				c.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				Controls.Add(c);
			}
			// The loop anchors all three controls bottom-right; the label is then switched to
			// bottom-left so it stays near the left edge.
			ExplainLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		}

		//是否显示说明
		public bool StateExplain
		{
			get { return ExplainLabel.Visible; }
			set { ExplainLabel.Visible = value; }
		}

		public void InputControlResume()
		{
			InputControlsResume();
		}

		//校验后以非空输入生成查询条件及说明
		public bool CreateQueryConditionString()
		{
			// When validation fails, this returns false and keeps the previous QueryCondition and
			// TitleCondition.
			if (!InputDataValidity()) return false;
			DataTable Condition = new CreatorQueryConditionTable().Creator();
			string Title = "";
			foreach (Control c in StyleControls)
			{
				if (StyleInput(c.Name) != c || c is GridInput) continue;
				string Value = GetValue(c).Trim();
				// A check box value of "0" means unticked and gives no condition.
				if (Value == "" || (c is InputCheckBox && Value == "0")) continue;
				CreatorQueryConditionTable.Add(Condition, c.Name, Value);
				// For example, a text input labelled "Code" holding "A01" and a ticked check box
				// "Closed" give "Code：A01  Closed". A check box adds only its caption.
				string Caption = c is MyInputText ? ((MyInputText)c).LabelText : c is InputComboBox ? ((InputComboBox)c).LabelText : c.Text;
				Title += (Title == "" ? "" : "  ") + Caption + (c is InputCheckBox ? "" : "：" + c.Text.Trim());
			}
			// Each success replaces the earlier DataSet rather than adding to it.
			QueryCondition = new DataSet();
			QueryCondition.Tables.Add(Condition);
			TitleCondition = Title;
			return true;
		}
	}
}
