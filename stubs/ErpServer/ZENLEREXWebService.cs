// Stand-in for the application server, written from its callers (the voucher module and the framework):
// it does the work in process on a local DataSet store, read from an XML file and written back after each change.
// This file: the entry point, the store and output helpers, and the framework operations.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZENLEREX.Win.Common
{
	public partial class ZENLEREXWebService
	{
		class Refuse : Exception { public Refuse(string m) : base(m) { } }
		static readonly CultureInfo IC = CultureInfo.InvariantCulture;
		static readonly string[] Refs = { "Company", "User", "VouchClass", "Account", "Customer", "Supplier", "Dept", "Person", "Project", "SettleStyle", "ForeignCurr", "ItemClass", "Item", "CashFlowItem", "AllAccount" };
		// output name column <- "code column, reference table"
		static readonly Dictionary<string, string> Names = new Dictionary<string, string> {
			["AccName"] = "AccCode Account", ["ForeignCurrName"] = "ForeignCurrCode ForeignCurr", ["SSName"] = "SSCode SettleStyle",
			["HandlerName"] = "Handler Person", ["CusName"] = "CusCode Customer", ["SupplierName"] = "SupplierCode Supplier",
			["DeptName"] = "DeptCode Dept", ["PersonName"] = "PersonCode Person", ["ProjectName"] = "ProjectCode Project",
			["ItemClassName"] = "ItemClassCode ItemClass", ["MakerName"] = "Maker User", ["CheckerName"] = "Checker User",
			["CasherName"] = "Casher User", ["ModifierName"] = "Modifier User", ["VouchClassName"] = "VouchClassCode VouchClass",
			["CompanyName"] = "CompanyID Company", ["CashItemName"] = "CashItemCode CashFlowItem" };
		readonly string file;
		readonly DataSet db = new DataSet();
		DataSet inp, outp;

		public string UserCode { get; set; }
		string Me => UserCode ?? "";
		// the session's company, used where a request names none
		public string CompanyID { get; set; }

		public ZENLEREXWebService(string dataFile)
		{
			file = dataFile;
			if (!File.Exists(file))
				File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ZENLEREXWebService).Assembly.Location), "ErpData.xml"), file);
			db.ReadXml(file);
			db.AcceptChanges();
		}

		public bool Execute(DataSet input, out DataSet output)
		{
			inp = input;
			output = outp = new DataSet("Output");
			try
			{
				Run(input.DataSetName);
				if (db.HasChanges()) { db.AcceptChanges(); db.WriteXml(file); }
				return true;
			}
			catch (Exception e)
			{
				db.RejectChanges();
				output = new DataSet("Exception");
				var t = output.Tables.Add("Exception");
				t.Columns.Add("Message");
				t.Rows.Add(e is Refuse ? e.Message : "服务器处理出错：" + e.Message);
				return false;
			}
		}

		void Run(string op)
		{
			switch (op)
			{
				case "Sys_Reference": Reference(); break;
				case "Sys_Security": Security(); break;
				case "Sys_AccInformation":
					var ai = Out("ReturnTable", "Name,Value");
					foreach (var r in R("AccInformation")) PutV(ai, r);
					break;
				case "Sys_GetBillIdCode":
					var bn = C("BillIdNumberCode");
					Must(bn == "" || bn == "0101", "未知的单据类型：" + bn);
					var per = Per(C("BillDate"));
					Put(Out("BillIdCode", "MainId,BillCode"), (Max("VoucherMain", "VoucherMainID") + 1).ToString(),
						NextCode(C("CompanyID"), C("ClassCode"), per, "", "", Opt("Cwzz_AutoFillSeep") == "1"));
					break;
				case "Cwzz_AccDetail_Query": AccDetail(); break;
				case "Cwzz_VoucherQc_Query": Qc(); break;
				case "Cwzz_Voucher_QueryOne": QueryOne(false); break;
				case "Cwzz_Voucher_QueryOneTemp": QueryOne(true); break;
				case "Cwzz_Voucher_Insert": Save(true); break;
				case "Cwzz_Voucher_Update": Save(false); break;
				case "Cwzz_Voucher_Delete": Delete(); break;
				case "Cwzz_Voucher_Check": Check(); break;
				case "Cwzz_Voucher_AbandonCheck": AbandonCheck(); break;
				case "Cwzz_VoucherCheckAllorNot": CheckAll(); break;
				case "Cwzz_Voucher_Casher": Casher(); break;
				case "Cwzz_Voucher_ErrorFlag":
					var em = Voucher(C("VoucherMainID"));
					S(em, "ErrorFlag", G(em, "ErrorFlag") == "True" ? "False" : "True");
					break;
				case "Cwzz_Voucher_QueryCheckBreakVoucherCode":
					Put(Out("ReturnTable", "VoucherCode"), NextCode(C("CompanyID"), C("VouchClassCode"), Per(C("VoucherDate")), "", "", true));
					break;
				case "Cwzz_Voucher_HasCash": HasCash(); break;
				case "Cwzz_Voucher_Cash": Cash(); break;
				case "Cwzz_Voucher_CashSave": CashSave(); break;
				case "Cwzz_Voucher_GetAssist":
				case "Cwzz_Voucher_GetTransAssist": Assist(); break;
				case "Cwzz_Voucher_BalanceOperation": BalanceWarning(); break;
				case "Cwzz_Voucher_CheckAccCodeExists": Must(Acc(C("AccCode")) != null, "科目[" + C("AccCode") + "]不存在！"); break;
				case "Cwzz_Voucher_Balance": Balance(); break;
				case "Cwzz_Voucher_QueryMainSub": MainSub(); break;
				case "Cwzz_Voucher_TotalPrint": TotalPrint(); break;
				case "Cwzz_Voucher_QueryOperationBillCode":
					var rb = Out("ReturnTable", "OperationBillCode,BillMainID,BillCode,BillName,BillIDField,DLLFileName,ClassName,Method", "BillMainID");
					foreach (var b in R("RelatedBill").Where(x => G(x, "VoucherMainID") == C("VoucherMainID"))) PutV(rb, b);
					break;
				case "Cwzz_CommonVoucher_Query":
					var cq = Out("ReturnTable", "CommonVoucherMainID,CommonVoucherCode,CommonVoucherName,VoucherMainID,CompanyID");
					foreach (var cv in R("CommonVoucher").Where(x => C("CompanyID") == "" || G(x, "CompanyID") == C("CompanyID"))) PutV(cq, cv);
					break;
				case "Cwzz_Voucher_CommonVoucherInsert": CommonSave(true); break;
				case "Cwzz_Voucher_CommonVoucher_Update": CommonSave(false); break;
				case "Cwzz_Voucher_QueryCommonVoucherOperation": CommonUse(); break;
				case "Cwzz_Voucher_QueryTemp": Temps("VoucherMainID,TransID,VouchId", null); break;
				case "Cwzz_Voucher_QueryExecuteResult": Temps("VoucherMainID,VouchId", "VouchId"); break;
				case "Cwzz_Voucher_UpdateTemp": UpdateTemp(); break;
				case "Cwzz_Voucher_RealVoucherMainID":
					var tv = Temp(G(In("dtMainID"), "MainID"));
					Must(I(G(tv, "VouchId")) > 0, "该临时凭证尚未生成凭证！");
					Put(Out("MainID", "RealVoucherMainID"), G(tv, "VouchId"));
					break;
				case "Cwzz_Voucher_GetItemCombID": ItemComb(); break;
				case "Cwzz_Voucher_GetItemInformation": ItemInfo(); break;
				default: throw new Refuse("未知的服务器操作：" + op);
			}
		}

		void Reference()
		{
			string n = C("Reference"), code = C("Code");
			Must(Refs.Contains(n), "未知的参照：" + n);
			var t = Out("ReturnTable", "Code,Name" + (n == "Account" ? ",AccName,BalanceOri,ForeignFlag,AccForeignCurrCode,UnitName"
				: n == "ForeignCurr" ? ",Rate" : n == "Item" ? ",ItemClassCode" : n == "CashFlowItem" ? ",CashItemName" : ""));
			// AllAccount: any account of the chart; Account: leaf accounts only
			foreach (var r in R(n == "AllAccount" ? "Account" : n).Where(x => (code == "" || G(x, "Code") == code) && (n != "Account" || Leaf(G(x, "Code")))))
				Put(t, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Select(c =>
					(object)(c == "AccName" || c == "CashItemName" ? G(r, "Name") : c == "ForeignFlag" ? Bool(G(r, c)) : G(r, c))).ToArray());
		}

		void Security()
		{
			string u = Or(C("UserCode"), Me), rc = C("RightCode");
			var user = Find("User", "Code", u);
			Must(user != null, "用户[" + u + "]不存在！");
			Must(G(user, "Rights").Split(',').Contains(rc), "用户[" + G(user, "Name") + "]没有[" + Or(Nm("Right", rc), rc) + "]权限！");
		}

		// ---- values ----
		static void Must(bool ok, string m) { if (!ok) throw new Refuse(m); }
		static string G(DataRow r, string c) =>
			r != null && r.RowState != DataRowState.Deleted && r.Table.Columns.Contains(c) && !r.IsNull(c) ? r[c].ToString().Trim() : "";
		static void S(DataRow r, string c, object v)
		{
			if (!r.Table.Columns.Contains(c)) r.Table.Columns.Add(c).ColumnMapping = MappingType.Attribute;
			var s = (v ?? "").ToString().Trim();
			r[c] = s == "" ? (object)DBNull.Value : s;
		}
		static int I(string s) => int.TryParse(s, out var n) ? n : 0;
		static decimal D(string s) => decimal.TryParse(s, NumberStyles.Any, IC, out var d) ? d : 0;
		static decimal Amt(DataRow l, string c) => Math.Round(D(G(l, c)), 2);
		static string M(decimal d) => d == 0 ? "" : N(d);
		static string N(decimal d) => (d == 0 ? 0m : d).ToString("0.00", IC);
		static string Or(string a, string b) => a != "" ? a : b;
		static string Bool(string s) => s == "True" ? "True" : "False";
		static string Dt(string s) => DateTime.TryParse(s, IC, DateTimeStyles.None, out var d) ? d.ToString("yyyy-MM-dd", IC) : "";
		static string Today => DateTime.Today.ToString("yyyy-MM-dd", IC);
		static string Code4(string s) => int.TryParse(s, out var n) ? n.ToString("0000") : s;
		static bool Between(string v, string lo, string hi) =>
			(lo == "" || string.CompareOrdinal(v, lo) >= 0) && (hi == "" || string.CompareOrdinal(v, hi) <= 0);
		static bool Starts(DataRow r, string acc) => G(r, "AccCode").StartsWith(acc, StringComparison.Ordinal);

		// ---- store ----
		DataTable T(string n) => db.Tables[n] ?? db.Tables.Add(n);
		IEnumerable<DataRow> R(string n) => T(n).Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);
		DataRow Find(string n, string c, string v) => v == "" ? null : R(n).FirstOrDefault(r => G(r, c) == v);
		string Nm(string n, string code) => G(Find(n, "Code", code), "Name");
		DataRow Add(string n) { var r = T(n).NewRow(); T(n).Rows.Add(r); return r; }
		int Max(string n, string c) => R(n).Select(r => I(G(r, c))).DefaultIfEmpty().Max();
		string Opt(string n) => G(Find("AccInformation", "Name", n), "Value");
		DataRow Acc(string code) => Find("Account", "Code", code);
		bool Leaf(string code) => Acc(code) != null && !R("Account").Any(a => G(a, "Code").Length > code.Length && G(a, "Code").StartsWith(code, StringComparison.Ordinal));
		string ItemName(string cls, string code) => G(R("Item").FirstOrDefault(x => G(x, "ItemClassCode") == cls && G(x, "Code") == code), "Name");

		// ---- input and output ----
		string C(string name)
		{
			var t = inp.Tables["QueryCondition"];
			if (t != null) foreach (DataRow r in t.Rows) if (G(r, "Name") == name) return G(r, "Value");
			return "";
		}
		DataRow In(string n)
		{
			var t = inp.Tables[n];
			Must(t != null && t.Rows.Count > 0, "缺少输入数据：" + n);
			return t.Rows[0];
		}
		DataTable Out(string name, string cols, string intCol = null)
		{
			var t = outp.Tables.Add(name);
			foreach (var c in cols.Split(',')) t.Columns.Add(c, c == intCol ? typeof(int) : typeof(string));
			return t;
		}
		static DataRow Put(DataTable t, params object[] v)
		{
			var r = t.NewRow();
			for (int i = 0; i < v.Length; i++) if ((v[i] ?? "").ToString() != "") r[i] = v[i];
			t.Rows.Add(r);
			return r;
		}
		// one output row: every column from the first of rs that has a value, names and account attributes looked up
		DataRow PutV(DataTable t, params DataRow[] rs) => Put(t, t.Columns.Cast<DataColumn>().Select(c => (object)V(c.ColumnName, rs)).ToArray());
		string V(string c, DataRow[] rs)
		{
			Func<string, string> get = k => rs.Select(r => G(r, k)).FirstOrDefault(x => x != "") ?? "";
			if (Names.TryGetValue(c, out var p)) { var a = p.Split(' '); return Nm(a[1], get(a[0])); }
			if (c == "ItemName") return ItemName(get("ItemClassCode"), get("ItemCode"));
			if (c == "ErrorFlag") return Bool(get(c));
			if (c == "ForeignFlag") return Bool(G(Acc(get("AccCode")), c));
			if (c == "UnitName" || c == "BalanceOri" || c == "AccForeignCurrCode") return G(Acc(get("AccCode")), c);
			if (c != "Price") return get(c);
			var q = D(get("Quantity"));
			return q == 0 ? "" : (D(Or(get("MoneyDR"), get("MoneyCR"))) / q).ToString("0.0000", IC);
		}
	}

	public static class ZENLEREXWebServiceExtension
	{
		public static bool Execute(this ZENLEREXWebService s, DataSet input, ref DataSet output) => s.Execute(input, out output);
	}
}
