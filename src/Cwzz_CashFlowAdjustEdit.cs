/*
 * An edit form that loads the entries of one voucher that need a cash-flow item into the Grid
 * control, and sends the chosen item codes back. QueryConditionCode (the voucher key) and
 * QueryConditionCompanyID must be set before the form loads, because Load builds its query from
 * them. Both calls go through the shared web service and show the server's Exception message on
 * failure.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// 凭证现金流量分配：列出凭证中需分配现金流量的分录，逐行选择现金流量项目后保存。
	/// </summary>
	public class Cwzz_CashFlowAdjustEdit : FrmCommonlyInput
	{
		private string _QueryConditionCode = "";
		private string _QueryConditionCompanyID = "";

		public Cwzz_CashFlowAdjustEdit()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.CancelOperationButton.Location = new System.Drawing.Point(512, 14);
			this.CancelOperationButton.Click += new System.EventHandler(this.CancelOperationButton_Click);
			this.SaveButton.Location = new System.Drawing.Point(430, 14);
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.ClientSize = new System.Drawing.Size(600, 300);
			this.InputControlsStylesCode = "Cwzz_CashFlowAdjustEdit";
			this.Name = "Cwzz_CashFlowAdjustEdit";
			this.Text = "凭证--现金流量分配";
			this.Load += new System.EventHandler(this.Cwzz_CashFlowAdjustEdit_Load);
		}

		//凭证主键
		public string QueryConditionCode
		{
			get { return _QueryConditionCode; }
			set { _QueryConditionCode = value; }
		}

		public string QueryConditionCompanyID
		{
			get { return _QueryConditionCompanyID; }
			set { _QueryConditionCompanyID = value; }
		}

		private void Cwzz_CashFlowAdjustEdit_Load(object sender, System.EventArgs e)
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			// The query table takes name/value rows, so the voucher key and the company go in as
			// two separate conditions.
			QueryCondition.Rows.Add("VoucherMainID", _QueryConditionCode);
			QueryCondition.Rows.Add("CompanyID", _QueryConditionCompanyID);
			DataSet InputDataSet = new AccessDataSet().CreatInDataSet("Cwzz_Voucher_Cash");
			InputDataSet.Tables.Add(QueryCondition);
			DataSet OutputDataSet;
			if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
				((GridInput)FindControl("Grid")).GridDataSource = OutputDataSet.Tables["ReturnTableOne"];
			else
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			DataTable CashFlow = new DataTable("CashFlow");
			CashFlow.Columns.Add("VoucherSubID");
			CashFlow.Columns.Add("CashItemCode");
			// Grid rows without a VoucherSubID are skipped, so only real entry lines are sent.
			// Each one carries its current CashItemCode, which may be empty.
			foreach (DataRow dr in ((GridInput)FindControl("Grid")).GridDataSource.Rows)
				if (dr["VoucherSubID"] != DBNull.Value)
					CashFlow.Rows.Add(dr["VoucherSubID"], dr["CashItemCode"]);
			DataSet InputDataSet = new AccessDataSet().CreatInDataSet("Cwzz_Voucher_CashSave");
			InputDataSet.Tables.Add(CashFlow);
			DataSet OutputDataSet;
			if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
			{
				MessageWindow.Show("保存完毕！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// The form closes only after a successful save; on failure it stays open with the
				// entered items kept.
				this.Close();
			}
			else
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void CancelOperationButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
