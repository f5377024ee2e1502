/*
 * Holds what query forms share: the server operation code to run, the result table name to pick
 * (default "ReturnTable"), and the last table picked, which subclasses set after a successful
 * query.
 */
using System.Data;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 查询窗体基类：服务器查询操作及其返回表。
	/// </summary>
	public class FrmQuery : FrmBase
	{
		private string _ServerQueryOperationObjectCode = "";
		private string _QueryReturnTableName = "ReturnTable";
		private DataTable _QueryReturnTable;

		public string ServerQueryOperationObjectCode
		{
			get { return _ServerQueryOperationObjectCode; }
			set { _ServerQueryOperationObjectCode = value; }
		}

		public string QueryReturnTableName
		{
			get { return _QueryReturnTableName; }
			set { _QueryReturnTableName = value; }
		}

		public DataTable QueryReturnTable
		{
			get { return _QueryReturnTable; }
			set { _QueryReturnTable = value; }
		}
	}
}
