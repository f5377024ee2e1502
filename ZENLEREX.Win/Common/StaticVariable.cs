/*
 * Process-wide state that Program fills at start-up and every form reads: the service object,
 * operator and company, business date, and the cached account-set options. RefreshAccInformation
 * needs sZENLEREXWebService and OperationCompanyID set first.
 */
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 全局变量：服务器连接、当前操作员、公司、业务日期及账套选项。
	/// </summary>
	public static class StaticVariable
	{
		public static ZENLEREXWebService sZENLEREXWebService;
		public static string MessageBoxTitle = "财务总帐";
		public static string OperationUserCode = "";
		public static string OperationUserName = "";
		public static string OperationCompanyID = "";
		public static string OperationCompanyName = "";
		//本位币
		public static string ForeignCurrCode = "";
		//业务日期(yyyy-MM-dd)
		public static string NewDateTime = DateTime.Today.ToString("yyyy-MM-dd");
		private static DataTable AccInformation;

		//取账套选项，未设置时返回空串
		public static string GetAccInformation(string Code)
		{
			// Before a successful refresh every option reads as empty, so callers fall back to
			// their own defaults.
			if (AccInformation == null) return "";
			foreach (DataRow dr in AccInformation.Rows)
				if (dr["Name"].ToString() == Code) return dr["Value"].ToString();
			return "";
		}

		//从服务器重新读取账套选项
		public static void RefreshAccInformation()
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			CreatorQueryConditionTable.Add(QueryCondition, "CompanyID", OperationCompanyID);
			DataSet InputDataSet = new AccessDataSet().CreatInDataSet("Sys_AccInformation");
			InputDataSet.Tables.Add(QueryCondition);
			DataSet OutputDataSet;
			// On a failed call the previously loaded options stay in place.
			if (sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
				AccInformation = OutputDataSet.Tables["ReturnTable"];
		}
	}
}
