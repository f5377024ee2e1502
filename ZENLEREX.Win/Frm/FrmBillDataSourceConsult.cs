/*
 * A lookup dialog that sends the non-blank inputs in the condition group box to a server query and
 * loads the returned table into a GridInput found by name. The user can tick or clear the
 * selection column on every data row, then close with OK or Cancel. The query button shows or
 * hides with the group box once the style controls are built. GridName must name a GridInput
 * control; otherwise Select All and loading results do nothing.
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
	/// 数据来源参照窗体：按条件组查询到表格，全选/全清选择列，确定、取消。
	/// </summary>
	public class FrmBillDataSourceConsult : FrmQuery
	{
		protected Button QueryButton = new Button();
		protected Button AllSelectButton = new Button();
		protected Button AllClearButton = new Button();
		protected Button OkButton = new Button();
		protected Button CancelOperationButton = new Button();
		private string _GridName = "";
		private string _SelectColumnName = "SelectFlag";

		public FrmBillDataSourceConsult()
		{
			toolBarBase.Visible = false;
			ClientSize = new Size(592, 325);
			string[] Names = { "QueryButton", "AllSelectButton", "AllClearButton", "OkButton", "CancelOperationButton" };
			string[] Texts = { "查询(&Q)", "全选(&A)", "全清(&L)", "确定(&O)", "取消(&C)" };
			Button[] Buttons = { QueryButton, AllSelectButton, AllClearButton, OkButton, CancelOperationButton };
			for (int i = 0; i < Buttons.Length; i++)
			{
				Buttons[i].Name = Names[i];
				Buttons[i].Text = Texts[i];
				// Buttons 0–2 line up from the left at 82-pixel steps (x = 8, 90, 172). Buttons
				// 3–4 sit at x = 400 and 482. All sit at y = 296, just above the bottom of the
				// 325-pixel client area.
				Buttons[i].SetBounds(i < 3 ? 8 + i * 82 : 400 + (i - 3) * 82, 296, 75, 25);
				// The first three buttons anchor to the bottom-left and OK/Cancel to the
				// bottom-right, so each group stays at its own edge when the form is resized.
				Buttons[i].Anchor = AnchorStyles.Bottom | (i < 3 ? AnchorStyles.Left : AnchorStyles.Right);
				Controls.Add(Buttons[i]);
			}
			QueryButton.Click += new EventHandler(QueryButton_Click);
			AllSelectButton.Click += delegate { SelectAll(true); };
			AllClearButton.Click += delegate { SelectAll(false); };
			// DialogResult is set before Close so the code that called ShowDialog can tell OK from
			// Cancel.
			OkButton.Click += delegate { DialogResult = DialogResult.OK; Close(); };
			CancelOperationButton.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
		}

		public string GridName
		{
			get { return _GridName; }
			set { _GridName = value; }
		}

		public string SelectColumnName
		{
			get { return _SelectColumnName; }
			set { _SelectColumnName = value; }
		}

		//查询按钮随条件组显示
		internal override void BuildStyleControls()
		{
			base.BuildStyleControls();
			Control Group = FindControl("QueryConditionGroupBox");
			// The group must exist after the base build for this hook to attach; without it the
			// query button keeps its default visibility.
			if (Group != null) Group.VisibleChanged += delegate { QueryButton.Visible = Group.Visible; };
		}

		private GridInput Grid
		{
			// The grid is looked up by name on every access, and this returns null when no such
			// control exists or it is not a GridInput.
			get { return FindControl(_GridName) as GridInput; }
		}

		private void SelectAll(bool Select)
		{
			// Nothing happens when there is no grid or the grid has no column with the selection
			// name.
			if (Grid == null || Grid.Cols[_SelectColumnName] == null) return;
			// Only rows up to the last non-empty row are set, so trailing blank rows and the total
			// row stay unticked. For example, with one fixed row and three filled rows, rows 1 to
			// 3 are set.
			for (int r = Grid.Rows.Fixed; r < Grid.Rows.Fixed + Grid.AvailabilityDataRows; r++)
				Grid[r, _SelectColumnName] = Select;
			Grid.Invalidate();
		}

		//以条件组中的非空输入查询
		private void QueryButton_Click(object sender, EventArgs e)
		{
			Control Group = FindControl("QueryConditionGroupBox");
			DataTable Condition = new CreatorQueryConditionTable().Creator();
			// A control adds a condition only if it sits directly in the group, is the style input
			// registered under its own name, and has a non-blank trimmed value.
			foreach (Control c in StyleControls)
				if (Group != null && c.Parent == Group && StyleInput(c.Name) == c && GetValue(c).Trim() != "")
					CreatorQueryConditionTable.Add(Condition, c.Name, GetValue(c).Trim());
			DataSet OutputDataSet;
			// On failure, the first Exception message is shown and the grid keeps its previous
			// contents.
			if (!CommonFunction.Execute(ServerQueryOperationObjectCode, Condition, out OutputDataSet))
			{
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The table is stored even when there is no grid, so callers can read QueryReturnTable
			// after OK.
			QueryReturnTable = OutputDataSet.Tables[QueryReturnTableName];
			if (Grid != null) Grid.GridDataSource = QueryReturnTable;
		}
	}
}
