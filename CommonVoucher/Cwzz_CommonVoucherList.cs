/*
 * Lists the common vouchers of the operator's company on load. When opened in selection state, a
 * double-click picks one: the row's CommonVoucherMainID is stored and the form closes, so the
 * caller reads the property after the form returns.
 */
using System.Data;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// 常用凭证列表：选择状态(QueryState=1)下双击选中一张并关闭，CommonVoucherMainID 返回其主键。
	/// </summary>
	public class Cwzz_CommonVoucherList : FrmList
	{
		private int _QueryState = 0;
		private int _CommonVoucherMainID = 0;

		public Cwzz_CommonVoucherList()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.gridQuery1.DoubleClick += new System.EventHandler(this.gridQuery1_DoubleClick);
			this.ClientSize = new System.Drawing.Size(520, 320);
			this.InputControlsStylesCode = "Cwzz_CommonVoucherList";
			this.Name = "Cwzz_CommonVoucherList";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Cwzz_CommonVoucher_Query";
			this.Text = "常用凭证";
			this.Load += new System.EventHandler(this.Cwzz_CommonVoucherList_Load);
		}

		//1：选择常用凭证
		public int QueryState
		{
			get { return _QueryState; }
			set { _QueryState = value; }
		}

		public int CommonVoucherMainID
		{
			get { return _CommonVoucherMainID; }
		}

		//列出操作员所在公司的常用凭证
		private void Cwzz_CommonVoucherList_Load(object sender, System.EventArgs e)
		{
			DataTable Condition = new CreatorQueryConditionTable().Creator();
			Condition.Rows.Add("CompanyID", StaticVariable.OperationCompanyID);
			QueryCondition = new DataSet();
			QueryCondition.Tables.Add(Condition);
			QueryOperation();
		}

		private void gridQuery1_DoubleClick(object sender, System.EventArgs e)
		{
			// Clicks on fixed header rows are ignored, and in any state other than 1 a
			// double-click does nothing. CommonVoucherMainID stays 0 when the form closes without
			// a choice.
			if (_QueryState != 1 || gridQuery1.Row < gridQuery1.Rows.Fixed) return;
			_CommonVoucherMainID = int.Parse(gridQuery1[gridQuery1.Row, "CommonVoucherMainID"].ToString());
			this.Close();
		}
	}
}
