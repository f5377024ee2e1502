/*
 * A read-only list view: a title bar whose label can show the condition text, above a grid that
 * fills the rest of the form. QueryOperation sends the QueryCondition table, or an empty condition
 * table, to the server query and stores the result in QueryReturnTable. FillGrid then puts the
 * styled columns first, appends hidden columns for the other returned fields, and copies the rows.
 * UpdateBrowseRowQueryCondition builds a one-entry condition from the current row's value in the
 * BrowseQueryConditionColmnsCode column.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 列表窗体：标题栏(显示查询条件)、只读查询表格。
	/// </summary>
	public class FrmList : FrmQuery
	{
		//查询条件：含 QueryCondition 表的数据集
		public DataSet QueryCondition;
		protected Panel TitleBar;
		protected C1FlexGrid gridQuery1;
		private DataTable _BrowseRowQueryCondition = new CreatorQueryConditionTable().Creator();
		private string _BrowseQueryConditionColmnsCode = "";

		public FrmList()
		{
			TitleBar = new Panel();
			TitleBar.Name = "TitleBar";
			TitleBar.Dock = DockStyle.Top;
			TitleBar.Height = 48;
			Label Condition = new Label();
			Condition.Name = "QueryCondition";
			Condition.AutoSize = true;
			Condition.Location = new Point(8, 28);
			TitleBar.Controls.Add(Condition);
			gridQuery1 = new C1FlexGrid();
			gridQuery1.Name = "gridQuery1";
			gridQuery1.Dock = DockStyle.Fill;
			gridQuery1.AllowEditing = false;
			Controls.Add(TitleBar);
			Controls.Add(gridQuery1);
			// WinForms docks controls from the back of the z-order forward. Bringing the fill grid
			// to the front makes it take the space left after the toolbar and title bar. Sending
			// the toolbar to the back puts it at the very top, above the title bar.
			gridQuery1.BringToFront();
			toolBarBase.SendToBack();
		}

		public DataTable BrowseRowQueryCondition
		{
			get { return _BrowseRowQueryCondition; }
			set { _BrowseRowQueryCondition = value; }
		}

		public string BrowseQueryConditionColmnsCode
		{
			get { return _BrowseQueryConditionColmnsCode; }
			set { _BrowseQueryConditionColmnsCode = value; }
		}

		internal override void BuildStyleControls()
		{
			base.BuildStyleControls();
			// At build time the grid gets only its styled columns and no data rows.
			FillGrid(null);
		}

		//当前行的浏览条件
		public void UpdateBrowseRowQueryCondition()
		{
			// The condition is rebuilt on each call, so it stays empty when there is no current
			// data row or the column is missing.
			_BrowseRowQueryCondition = new CreatorQueryConditionTable().Creator();
			// Rows.Fixed excludes the header rows and the no-selection index from the current-row
			// test.
			if (gridQuery1.Row >= gridQuery1.Rows.Fixed && gridQuery1.Cols[_BrowseQueryConditionColmnsCode] != null)
				CreatorQueryConditionTable.Add(_BrowseRowQueryCondition, _BrowseQueryConditionColmnsCode, gridQuery1[gridQuery1.Row, _BrowseQueryConditionColmnsCode]);
		}

		//按查询条件查询并显示
		public void QueryOperation()
		{
			// An empty condition is used when there is no QueryCondition set or it has no
			// "QueryCondition" table.
			DataTable Condition = QueryCondition != null && QueryCondition.Tables.Contains("QueryCondition") ? QueryCondition.Tables["QueryCondition"] : new CreatorQueryConditionTable().Creator();
			DataSet OutputDataSet;
			if (!CommonFunction.Execute(ServerQueryOperationObjectCode, Condition, out OutputDataSet))
			{
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			QueryReturnTable = OutputDataSet.Tables[QueryReturnTableName];
			FillGrid(QueryReturnTable);
		}

		//列：样式中的列在前(标题、宽度、显示)，返回表的其余列隐藏
		private void FillGrid(DataTable Table)
		{
			DataRow[] Columns = Styles.Rows("GridColumn", "Style", InputControlsStylesCode, "Grid", gridQuery1.Name);
			// All data rows are cleared and only the fixed header rows are kept.
			gridQuery1.Rows.Count = gridQuery1.Rows.Fixed;
			// Resetting the count to the style count drops the hidden columns that earlier fills
			// appended.
			gridQuery1.Cols.Count = Columns.Length;
			for (int i = 0; i < Columns.Length; i++)
			{
				gridQuery1.Cols[i].Name = Styles.Value(Columns[i], "Name");
				gridQuery1.Cols[i].Caption = Styles.Value(Columns[i], "Caption");
				gridQuery1.Cols[i].Visible = Styles.Value(Columns[i], "Visible") != "0";
				// A width is applied only when it is positive; otherwise the grid's default width
				// stays.
				if (Styles.Number(Columns[i], "Width") > 0) gridQuery1.Cols[i].Width = Styles.Number(Columns[i], "Width");
				if (Styles.Value(Columns[i], "DataType") == "decimal") gridQuery1.Cols[i].DataType = typeof(decimal);
			}
			if (Table == null) return;
			foreach (DataColumn dc in Table.Columns)
				if (gridQuery1.Cols[dc.ColumnName] == null)
				{
					// Extra result columns are kept hidden so their values can still be read by
					// name, for example by UpdateBrowseRowQueryCondition.
					gridQuery1.Cols.Count++;
					gridQuery1.Cols[gridQuery1.Cols.Count - 1].Name = dc.ColumnName;
					gridQuery1.Cols[gridQuery1.Cols.Count - 1].Visible = false;
				}
			foreach (DataRow dr in Table.Rows)
			{
				gridQuery1.Rows.Count++;
				// Styled columns missing from the table, and DBNull values, leave the new cell
				// blank.
				for (int c = 0; c < gridQuery1.Cols.Count; c++)
					if (Table.Columns.Contains(gridQuery1.Cols[c].Name) && !dr.IsNull(gridQuery1.Cols[c].Name))
						gridQuery1[gridQuery1.Rows.Count - 1, c] = dr[gridQuery1.Cols[c].Name];
			}
		}
	}
}
