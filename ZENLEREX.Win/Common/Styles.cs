/*
 * On first use, loads every *.Styles.xml file next to the assembly and merges them into one
 * DataSet. The lookup helpers then filter its tables by one or two column values, treating missing
 * tables, columns and nulls as empty.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 界面样式：启动目录下所有 *.Styles.xml 合并后的数据集。
	/// </summary>
	internal static class Styles
	{
		private static DataSet _Data;

		internal static DataSet Data
		{
			get
			{
				if (_Data == null)
				{
					_Data = new DataSet("Styles");
					foreach (string File in Directory.GetFiles(Path.GetDirectoryName(typeof(Styles).Assembly.Location), "*.Styles.xml"))
					{
						DataSet ds = new DataSet();
						ds.ReadXml(File);
						// MissingSchemaAction.Add lets each file bring its own tables and columns
						// into the merged set.
						_Data.Merge(ds, false, MissingSchemaAction.Add);
					}
				}
				return _Data;
			}
		}

		//取某表中指定列等于指定值的行(按文件顺序)
		internal static DataRow[] Rows(string Table, string Column, string Match, string Column2 = null, string Match2 = null)
		{
			List<DataRow> Result = new List<DataRow>();
			if (!Data.Tables.Contains(Table)) return Result.ToArray();
			foreach (DataRow dr in Data.Tables[Table].Rows)
				if (Value(dr, Column) == Match && (Column2 == null || Value(dr, Column2) == Match2))
					Result.Add(dr);
			return Result.ToArray();
		}

		internal static string Value(DataRow dr, string Column)
		{
			if (dr == null || !dr.Table.Columns.Contains(Column) || dr.IsNull(Column)) return "";
			return dr[Column].ToString();
		}

		internal static int Number(DataRow dr, string Column)
		{
			int i;
			// Missing or non-numeric values give 0, which callers use to trigger their own
			// defaults.
			return int.TryParse(Value(dr, Column), out i) ? i : 0;
		}

		internal static string FormValue(string Style, string Column)
		{
			DataRow[] dr = Rows("Form", "Style", Style);
			return dr.Length > 0 ? Value(dr[0], Column) : "";
		}
	}
}
