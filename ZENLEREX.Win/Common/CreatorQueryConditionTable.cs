/*
 * Builds the two-column Name/Value table named QueryCondition that server calls take as their
 * condition. Add appends one pair; a repeated name becomes a separate row rather than replacing
 * the earlier one.
 */
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 创建查询条件表(Name,Value)。
	/// </summary>
	public class CreatorQueryConditionTable
	{
		public DataTable Creator()
		{
			DataTable QueryCondition = new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");
			return QueryCondition;
		}

		internal static void Add(DataTable QueryCondition, string Name, object Value)
		{
			DataRow dr = QueryCondition.NewRow();
			dr["Name"] = Name;
			dr["Value"] = Value;
			QueryCondition.Rows.Add(dr);
		}
	}
}
