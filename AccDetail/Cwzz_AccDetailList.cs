/*
 * When opened for a linked query, reads the account code, fiscal year and period from the query
 * condition the caller set, shows them with the company in the title bar's QueryCondition label,
 * and then runs the list query. The server query code and return table name are fixed in
 * InitializeComponent.
 */
using System.Data;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// 明细账：凭证联查时(AssQueryFlag)按传入的查询条件列出科目本期明细及余额。
	/// </summary>
	public class Cwzz_AccDetailList : FrmList
	{
		/// <summary>
		/// Load reads QueryCondition and queries only when this is true; otherwise the form opens
		/// without running a query at load.
		/// </summary>
		private bool _AssQueryFlag = false;
		private string _CompanyID = "";

		public Cwzz_AccDetailList()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.ClientSize = new System.Drawing.Size(760, 420);
			this.InputControlsStylesCode = "Cwzz_AccDetailList";
			this.Name = "Cwzz_AccDetailList";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Cwzz_AccDetail_Query";
			this.Text = "明细账";
			this.Load += new System.EventHandler(this.Cwzz_AccDetailList_Load);
		}

		//联查标志
		public bool AssQueryFlag
		{
			get { return _AssQueryFlag; }
			set { _AssQueryFlag = value; }
		}

		//公司(显示在标题中)
		public string CompanyID
		{
			get { return _CompanyID; }
			set { _CompanyID = value; }
		}

		private void Cwzz_AccDetailList_Load(object sender, System.EventArgs e)
		{
			if (!_AssQueryFlag || QueryCondition == null) return;
			string AccCode = "", KjYear = "", Period = "";
			// Only the Begin rows are read. A missing name leaves its part of the title empty, and
			// a repeated name keeps the last value.
			foreach (DataRow dr in QueryCondition.Tables["QueryCondition"].Rows)
			{
				if (dr["Name"].ToString() == "AccCodeBegin") AccCode = dr["Value"].ToString();
				if (dr["Name"].ToString() == "KjYearBegin") KjYear = dr["Value"].ToString();
				if (dr["Name"].ToString() == "PeriodBegin") Period = dr["Value"].ToString();
			}
			new CommonProcess().BrowseData(TitleBar, "QueryCondition", "公司：" + _CompanyID + "    科目：" + AccCode + "    期间：" + KjYear + "." + Period);
			QueryOperation();
		}
	}
}
