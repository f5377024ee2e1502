/*
 * Starts the client. It builds the service object from the configured data file under the startup
 * directory and sets the operator and company from app settings. It stores them, with their
 * display names, in StaticVariable and loads the account-set options. It then runs either the
 * voucher list or, when given one argument, a VoucherBill. The service must be stored in
 * StaticVariable before ReferenceName and RefreshAccInformation run, because both execute through
 * it.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ZENLEREX.Client.Cwzz;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client
{
	/// <summary>
	/// 启动：连接服务器，设置操作员、公司、账套选项及业务日期，打开凭证列表；
	/// 带一个参数(自动转帐操作号)时打开该次自动转帐的临时凭证。
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			ZENLEREXWebService Service = new ZENLEREXWebService(Path.Combine(Application.StartupPath, ConfigurationManager.AppSettings["DataFile"]));
			Service.UserCode = ConfigurationManager.AppSettings["UserCode"];
			Service.CompanyID = ConfigurationManager.AppSettings["CompanyID"];
			StaticVariable.sZENLEREXWebService = Service;
			StaticVariable.OperationUserCode = Service.UserCode;
			StaticVariable.OperationUserName = ReferenceName("User", Service.UserCode);
			StaticVariable.OperationCompanyID = Service.CompanyID;
			StaticVariable.OperationCompanyName = ReferenceName("Company", StaticVariable.OperationCompanyID);
			StaticVariable.NewDateTime = DateTime.Today.ToString("yyyy-MM-dd");
			StaticVariable.RefreshAccInformation();
			StaticVariable.ForeignCurrCode = StaticVariable.GetAccInformation("Sys_ForeignCurrCode");
			// The single argument must parse as an integer; int.Parse throws before any window
			// opens otherwise.
			if (args.Length == 1)
				Application.Run(new VoucherBill(1, int.Parse(args[0])));
			else
				Application.Run(new Cwzz_VoucherList());
		}

		/// <summary>
		/// Looks up a display name through the Sys_Reference operation. When the call fails or
		/// returns no rows, the code itself is returned, so the name fields are never left empty.
		/// </summary>
		private static string ReferenceName(string Reference, string Code)
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			QueryCondition.Rows.Add("Reference", Reference);
			QueryCondition.Rows.Add("Code", Code);
			DataSet InputDataSet = new AccessDataSet().CreatInDataSet("Sys_Reference");
			InputDataSet.Tables.Add(QueryCondition);
			DataSet OutputDataSet;
			if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet) && OutputDataSet.Tables["ReturnTable"].Rows.Count > 0)
				return OutputDataSet.Tables["ReturnTable"].Rows[0]["Name"].ToString();
			return Code;
		}
	}
}
