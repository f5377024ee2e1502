/*
 * Builds the request DataSet named after an operation code. It adds one table per matching
 * InDataSet style row, with columns from that row's comma list. Blank entries are skipped, and
 * with no matching rows the set has no tables.
 */
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 创建发往服务器的数据集：数据集名为操作代码，含样式文件 InDataSet 所列的输入表。
	/// </summary>
	public class AccessDataSet
	{
		public DataSet CreatInDataSet(string Code)
		{
			DataSet InDataSet = new DataSet(Code);
			foreach (DataRow dr in Styles.Rows("InDataSet", "Code", Code))
			{
				DataTable Table = InDataSet.Tables.Add(Styles.Value(dr, "Table"));
				foreach (string Column in Styles.Value(dr, "Columns").Split(','))
					if (Column.Trim() != "") Table.Columns.Add(Column.Trim());
			}
			return InDataSet;
		}
	}
}
