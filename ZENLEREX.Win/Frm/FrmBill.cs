/*
 * Base form for single bills. Each bill form sets the server operation codes as plain properties.
 * The current bill is identified by QueryCondition, a Name/Value table holding one key. QueryData
 * is the result set that the paging methods step through by distinct values of the
 * QueryConditionObjectCode column. Saving, deleting and paging replace QueryCondition, and the
 * derived form then queries with it. OperationState switches between new, edit and browse,
 * updating read-only flags, default values and the caption suffix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据窗体基类：单据的查询、保存、删除、审核及翻页。OperationState 0 新增，1 修改，2 浏览。
	/// </summary>
	public class FrmBill : FrmBase
	{
		protected ToolBarButton PrintButton = new ToolBarButton("打印");
		protected ToolBarButton PrintViewButton = new ToolBarButton("预览");
		private string _BillCodeObjectCode = "", _BillIdNumberCode = "", _BillIDObjectCode = "", _CheckObjectCode = "";
		private string _GetKyYearPeriodDateObjectCode = "", _QueryConditionObjectCode = "";
		private string _ServerInsertOperationObjectCode = "", _ServerUpdateOperationObjectCode = "", _ServerDelOperationObjectCode = "";
		private string _ServerQueryOperationObjectCode = "", _ServerCheckOperationObjectCode = "", _ServerAbandonCheckOperationObjectCode = "";
		private DataTable _QueryCondition;
		private DataTable _QueryData;
		private int _OperationState = 0;
		/// <summary>
		/// When true, BillBrowseData resets the keys and read-only fields, so the loaded bill
		/// becomes a new copy.
		/// </summary>
		private bool _Copy = false;

		public event GridInput.RowChangeEventHandler InputGridCellEditChange;
		public event GridInput.RowEventHandler InputGridBeforeInsertRow;
		public event GridInput.RowEventHandler InputGridBeforeDeleteRow;
		public event EventHandler OperationStateChange;

		public FrmBill()
		{
			Panel BillPanel = new Panel();
			BillPanel.Dock = DockStyle.Fill;
			BillPanel.AutoScroll = true;
			Controls.Add(BillPanel);
			// A Fill-docked control must be laid out after the top toolbar, so the panel is
			// brought to the front. Otherwise it would take the whole client area underneath the
			// toolbar.
			BillPanel.BringToFront();
			InputArea = BillPanel;
			toolBarBase.Buttons.AddRange(new ToolBarButton[] { PrintButton, PrintViewButton });
		}

		public string BillCodeObjectCode { get { return _BillCodeObjectCode; } set { _BillCodeObjectCode = value; } }
		public string BillIdNumberCode { get { return _BillIdNumberCode; } set { _BillIdNumberCode = value; } }
		public string BillIDObjectCode { get { return _BillIDObjectCode; } set { _BillIDObjectCode = value; } }
		public string CheckObjectCode { get { return _CheckObjectCode; } set { _CheckObjectCode = value; } }
		public string GetKyYearPeriodDateObjectCode { get { return _GetKyYearPeriodDateObjectCode; } set { _GetKyYearPeriodDateObjectCode = value; } }
		public string QueryConditionObjectCode { get { return _QueryConditionObjectCode; } set { _QueryConditionObjectCode = value; } }
		public string ServerInsertOperationObjectCode { get { return _ServerInsertOperationObjectCode; } set { _ServerInsertOperationObjectCode = value; } }
		public string ServerUpdateOperationObjectCode { get { return _ServerUpdateOperationObjectCode; } set { _ServerUpdateOperationObjectCode = value; } }
		public string ServerDelOperationObjectCode { get { return _ServerDelOperationObjectCode; } set { _ServerDelOperationObjectCode = value; } }
		public string ServerQueryOperationObjectCode { get { return _ServerQueryOperationObjectCode; } set { _ServerQueryOperationObjectCode = value; } }
		public string ServerCheckOperationObjectCode { get { return _ServerCheckOperationObjectCode; } set { _ServerCheckOperationObjectCode = value; } }
		public string ServerAbandonCheckOperationObjectCode { get { return _ServerAbandonCheckOperationObjectCode; } set { _ServerAbandonCheckOperationObjectCode = value; } }

		//样式中表格的名称
		public string GridInputName
		{
			get { return StyleGrid == null ? "" : StyleGrid.Name; }
		}

		//当前单据的查询条件(Name,Value)
		public DataTable QueryCondition
		{
			get { return _QueryCondition; }
			set { _QueryCondition = value; }
		}

		//翻页数据：按 QueryConditionObjectCode 列的不同值依次翻页
		public DataTable QueryData
		{
			get { return _QueryData; }
			set { _QueryData = value; }
		}

		public bool Copy
		{
			get { return _Copy; }
			set { _Copy = value; }
		}

		public int OperationState
		{
			get { return _OperationState; }
			set
			{
				_OperationState = value;
				// State 2 is browse; state 0 also resets the inputs to their defaults.
				SetReadOnly(value == 2);
				if (value == 0) InputControlsResume();
				// Only a caption containing --- has its suffix replaced. Example: 凭证---修改 becomes
				// 凭证---新增 when the state goes to 0.
				if (Text.IndexOf("---") >= 0) Text = Text.Substring(0, Text.IndexOf("---") + 3) + (value == 0 ? "新增" : value == 1 ? "修改" : "浏览");
				// Raised after every assignment, even when the state is unchanged.
				if (OperationStateChange != null) OperationStateChange(this, EventArgs.Empty);
			}
		}

		internal override void BuildStyleControls()
		{
			base.BuildStyleControls();
			GridInput Grid = StyleGrid;
			if (Grid == null) return;
			// Grid events are relayed through the form's own events, so handlers attach to the
			// form rather than to the generated grid.
			Grid.CellChange += delegate(object s, GridInput.RowChangeEventArgs e) { if (InputGridCellEditChange != null) InputGridCellEditChange(s, e); };
			Grid.BeforeInsertRow += delegate(object s, GridInput.RowChangeEventArgs e) { if (InputGridBeforeInsertRow != null) InputGridBeforeInsertRow(s, e); };
			Grid.BeforeDeleteRow += delegate(object s, GridInput.RowChangeEventArgs e) { if (InputGridBeforeDeleteRow != null) InputGridBeforeDeleteRow(s, e); };
		}

		//窗体大小适合工具栏及全部输入控件
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			int Right = 0, Bottom = 0;
			foreach (Control c in StyleControls)
				if (c.Parent == InputArea)
				{
					Right = Math.Max(Right, c.Right + 8);
					Bottom = Math.Max(Bottom, c.Bottom + 8);
				}
			// The width only grows to fit the controls; the height is set to fit the controls plus
			// the visible toolbar.
			ClientSize = new Size(Math.Max(ClientSize.Width, Right), Bottom + (toolBarBase.Visible ? toolBarBase.Height : 0));
		}

		//以条件表执行服务器操作
		public bool PublicServerOperation(string Code, DataTable Condition, out DataSet OutputDataSet)
		{
			return CommonFunction.Execute(Code, Condition, out OutputDataSet);
		}

		//以当前查询条件执行；没有条件时返回 false 且不返回数据集
		public bool QueryOperation(string Code, out DataSet OutputDataSet)
		{
			OutputDataSet = null;
			// An empty condition table counts as no bill. OutputDataSet stays null then, so
			// callers must check the result before reading it.
			if (_QueryCondition == null || _QueryCondition.Rows.Count == 0) return false;
			return PublicServerOperation(Code, _QueryCondition, out OutputDataSet);
		}

		public bool CheckOperation(string Code, DataTable Condition, out DataSet OutputDataSet)
		{
			return PublicServerOperation(Code, Condition, out OutputDataSet);
		}

		//删除当前单据，成功后定位到相邻单据(没有时查询条件为空)
		public bool DeleteOperation(string Code, out DataSet OutputDataSet)
		{
			// Runs the delete with the current condition. Example: with keys A, B, C and B
			// current, the condition moves to C and B's rows are removed from QueryData. Deleting
			// C moves to B, and deleting a lone key leaves the condition null.
			if (!QueryOperation(Code, out OutputDataSet)) return false;
			List<string> Keys = PageKeys();
			int Index = PageIndex(Keys);
			_QueryCondition = null;
			if (Index < 0) return true;
			if (Keys.Count > 1) SetPage(Keys[Index + 1 < Keys.Count ? Index + 1 : Index - 1]);
			for (int i = _QueryData.Rows.Count - 1; i >= 0; i--)
				if (_QueryData.Rows[i][_QueryConditionObjectCode].ToString().Trim() == Keys[Index]) _QueryData.Rows.RemoveAt(i);
			return true;
		}

		//保存单据：成功后将返回的主键、单据号写入界面，新增时并作为查询条件
		public bool SaveOperation(string Code, DataSet InputDataSet, out DataSet OutputDataSet)
		{
			InputDataSet.DataSetName = Code;
			// The request is named after the operation code, as CreatInDataSet names request sets.
			if (!StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet)) return false;
			DataRow dr = OutputDataSet.Tables["BillIdCode"].Rows[0];
			if (StyleInput(_BillIDObjectCode) != null) StyleInput(_BillIDObjectCode).Text = dr["MainId"].ToString();
			if (StyleInput(_BillCodeObjectCode) != null) StyleInput(_BillCodeObjectCode).Text = dr["BillCode"].ToString();
			// After a new bill is saved, its key becomes the only condition, so the next query
			// loads it. The operation state is not changed here.
			if (_OperationState == 0) SetPage(dr["MainId"].ToString());
			return true;
		}

		//取下一个单据主键及单据号(只查看，不预留：号码在保存时确定)
		public bool GetBillIdCode(string CompanyID, string BillIdNumberCode, string BillDate, string ClassCode, bool Increase, out string MainID, out string BillCode)
		{
			MainID = BillCode = "";
			DataTable Condition = new CreatorQueryConditionTable().Creator();
			CreatorQueryConditionTable.Add(Condition, "CompanyID", CompanyID);
			CreatorQueryConditionTable.Add(Condition, "BillIdNumberCode", BillIdNumberCode);
			CreatorQueryConditionTable.Add(Condition, "BillDate", BillDate);
			CreatorQueryConditionTable.Add(Condition, "ClassCode", ClassCode);
			DataSet OutputDataSet;
			if (!PublicServerOperation("Sys_GetBillIdCode", Condition, out OutputDataSet))
			{
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			MainID = OutputDataSet.Tables["BillIdCode"].Rows[0]["MainId"].ToString();
			BillCode = OutputDataSet.Tables["BillIdCode"].Rows[0]["BillCode"].ToString();
			return true;
		}

		//显示单据数据：表头取 BillMainDataTable 第一行，分录取 BillSubDataTable(Append 为 false 时替换)
		//复制时主键、单据号及只读项目(审核、出纳、修改人、标错等)取默认值；保留的输入所关联的名称照旧
		public void BillBrowseData(DataSet BillData, bool Append)
		{
			DataTable Main = BillData.Tables["BillMainDataTable"];
			if (Main != null && Main.Rows.Count > 0)
				foreach (DataColumn dc in Main.Columns)
				{
					Control c = null;
					foreach (Control s in StyleControls)
						if (s.Name == dc.ColumnName && !(s is GridInput)) c = s;
					if (c == null) continue;
					DataRow Style = (DataRow)c.Tag;
					// In copy mode these are reset to the style default, with an empty default
					// stored as DBNull: the key, the number, the year-period-date field, labels,
					// and read-only fields that no control names in its Relation. Read-only fields
					// that some control relates to keep their loaded values.
					if (_Copy && (c.Name == _BillIDObjectCode || c.Name == _BillCodeObjectCode || c.Name == _GetKyYearPeriodDateObjectCode
						|| c is Label || Styles.Value(Style, "ReadOnly") == "1" && !StyleControls.Exists(o => Styles.Value((DataRow)o.Tag, "Relation") == c.Name)))
						Main.Rows[0][dc] = DefaultValue(Style) == "" ? (object)DBNull.Value : DefaultValue(Style);
					SetValue(c, Main.Rows[0][dc]);
				}
			DataTable Sub = BillData.Tables["BillSubDataTable"];
			if (Sub == null || StyleGrid == null) return;
			// Without Append, the given table becomes the grid source. With Append, its rows are
			// copied into the current grid table by matching column names, and other columns are
			// left empty.
			if (!Append)
			{
				StyleGrid.GridDataSource = Sub;
				return;
			}
			DataTable Lines = StyleGrid.GridDataSource;
			foreach (DataRow dr in Sub.Rows)
			{
				DataRow Line = Lines.Rows.Add();
				foreach (DataColumn dc in Lines.Columns)
					if (Sub.Columns.Contains(dc.ColumnName)) Line[dc] = dr[dc.ColumnName];
			}
			StyleGrid.GridDataSource = Lines;
		}

		public void BillInputControlResume()
		{
			InputControlsResume();
		}

		//校验表头及分录
		public bool BillDataValidity()
		{
			// Short-circuits: the grid rows are validated only when the header passes.
			return InputDataValidity() && (StyleGrid == null || StyleGrid.DataValidity());
		}

		//单据数据：BillMainDataTable(一行)及 BillSubDataTable(有效分录)
		public DataSet GetBillData
		{
			get
			{
				DataSet BillData = new DataSet();
				BillData.Tables.Add(InputDataTable("BillMainDataTable"));
				if (StyleGrid != null) BillData.Tables.Add(StyleGrid.GridDataSource);
				return BillData;
			}
		}

		#region 翻页
		private List<string> PageKeys()
		{
			List<string> Keys = new List<string>();
			// Keys are trimmed, distinct and in first-seen order. A missing QueryData or key
			// column gives no pages.
			if (_QueryData != null && _QueryData.Columns.Contains(_QueryConditionObjectCode))
				foreach (DataRow dr in _QueryData.Rows)
					if (!Keys.Contains(dr[_QueryConditionObjectCode].ToString().Trim())) Keys.Add(dr[_QueryConditionObjectCode].ToString().Trim());
			return Keys;
		}

		private int PageIndex(List<string> Keys)
		{
			if (_QueryCondition != null)
				foreach (DataRow dr in _QueryCondition.Rows)
					if (dr["Name"].ToString() == _QueryConditionObjectCode) return Keys.IndexOf(dr["Value"].ToString().Trim());
			return -1;
		}

		private void SetPage(string Key)
		{
			_QueryCondition = new CreatorQueryConditionTable().Creator();
			CreatorQueryConditionTable.Add(_QueryCondition, _QueryConditionObjectCode, Key);
		}

		//移到第 Index 张，无法移动时返回 false
		private bool MovePage(int Index, bool Relative)
		{
			List<string> Keys = PageKeys();
			int Current = PageIndex(Keys);
			if (Relative)
			{
				// Relative moves need the current bill to be present in QueryData.
				if (Current < 0) return false;
				Index += Current;
			}
			// Fails outside the range or when already there. Example: with 3 keys and the second
			// current, DownPage targets index 2; another DownPage would target 3 and fail.
			if (Index < 0 || Index >= Keys.Count || Index == Current) return false;
			SetPage(Keys[Index]);
			return true;
		}

		public bool HeadPage()
		{
			return MovePage(0, false);
		}

		public bool TopPage()
		{
			return MovePage(-1, true);
		}

		public bool DownPage()
		{
			return MovePage(1, true);
		}

		public bool EndPage()
		{
			// With no keys this targets -1 and fails.
			return MovePage(PageKeys().Count - 1, false);
		}
		#endregion
	}
}
