/*
 * Static helpers shared by the forms. Right checks and reference lookups go through Execute, which
 * puts a copy of a condition table into the request DataSet for an operation code. The rounding
 * helpers read decimal places from account-set options and fall back to fixed defaults. When a
 * server call fails, Security and Reference both show the Message of the first Exception row.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公用函数：权限、控件查找、金额/单价/数量小数位。
	/// </summary>
	public class CommonFunction
	{
		//判断当前操作员有无权限，无权限时提示
		public static bool Security(string RightCode)
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			CreatorQueryConditionTable.Add(QueryCondition, "UserCode", StaticVariable.OperationUserCode);
			CreatorQueryConditionTable.Add(QueryCondition, "RightCode", RightCode);
			DataSet OutputDataSet;
			if (Execute("Sys_Security", QueryCondition, out OutputDataSet)) return true;
			MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}

		public static Control FindControl(Control Parent, string Name)
		{
			Control[] Found = Parent.Controls.Find(Name, true);
			return Found.Length > 0 ? Found[0] : null;
		}

		public static decimal MoneyDeci(decimal Value)
		{
			return Round(Value, "Sys_MoneyDeci", 2);
		}

		public static decimal UnitPriceDeci(decimal Value)
		{
			return Round(Value, "Sys_PriceDeci", 4);
		}

		public static decimal NumberDeci(decimal Value)
		{
			return Round(Value, "Sys_NumberDeci", 2);
		}

		private static decimal Round(decimal Value, string Option, int Default)
		{
			int Deci;
			// An option that is unset (read as an empty string) or not numeric falls back to
			// Default.
			if (!int.TryParse(StaticVariable.GetAccInformation(Option), out Deci)) Deci = Default;
			// Rounds half away from zero and then reparses the fixed-point text, so the result
			// carries exactly Deci digits of scale. Example: 2.345 with 2 places becomes 2.35.
			return decimal.Parse(Math.Round(Value, Deci, MidpointRounding.AwayFromZero).ToString("F" + Deci));
		}

		//以条件表执行服务器操作
		internal static bool Execute(string Code, DataTable QueryCondition, out DataSet OutputDataSet)
		{
			DataSet InputDataSet = new AccessDataSet().CreatInDataSet(Code);
			// A copy is added because a DataTable can belong to only one DataSet; this keeps the
			// caller's table reusable.
			InputDataSet.Tables.Add(QueryCondition.Copy());
			return StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet);
		}

		//参照查询：无编码时返回整个列表
		internal static DataTable Reference(string Reference, string Code)
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			CreatorQueryConditionTable.Add(QueryCondition, "Reference", Reference);
			// A null Code omits the Code condition, so the whole list for the company comes back.
			// An empty string is still sent as a condition.
			if (Code != null) CreatorQueryConditionTable.Add(QueryCondition, "Code", Code);
			CreatorQueryConditionTable.Add(QueryCondition, "CompanyID", StaticVariable.OperationCompanyID);
			DataSet OutputDataSet;
			if (Execute("Sys_Reference", QueryCondition, out OutputDataSet)) return OutputDataSet.Tables["ReturnTable"];
			MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return null;
		}
	}
}
