// Stand-in for the application server, written from its callers (the voucher module and the framework):
// it does the work in process on a local DataSet store. This file: vouchers (query, save, delete, check,
// cashier, numbering) and their lines.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZENLEREX.Win.Common
{
	public partial class ZENLEREXWebService
	{
		const string MainCols = "VoucherMainID,VoucherTranMainID,CompanyID,KjYear,Period,VouchClassCode,VouchClassName,VoucherCode,VoucherDate,Doc,Maker,MakerName,Checker,CheckerName,Casher,CasherName,Modifier,ModifierName,ErrorFlag";
		const string LineCols = "AccCode,AccName,Digest,DigestCode,MoneyDR,MoneyCR,Quantity,Price,UnitName,FMoney,AccRate,ForeignCurrCode,ForeignCurrName,ForeignFlag,AccForeignCurrCode,BalanceOri,BankAuditFlag,SSCode,SSName,BillNo,BillDate,Handler,HandlerName,CusCode,CusName,SupplierCode,SupplierName,DeptCode,DeptName,PersonCode,PersonName,ProjectCode,ProjectName,ItemClassCode,ItemClassName,ItemCode,ItemName,EndDate";
		const string LineStore = "AccCode,Digest,DigestCode,MoneyDR,MoneyCR,Quantity,FMoney,AccRate,ForeignCurrCode,BankAuditFlag,SSCode,BillNo,BillDate,Handler,CusCode,SupplierCode,DeptCode,PersonCode,ProjectCode,ItemClassCode,ItemCode,EndDate";

		DataRow Voucher(string id)
		{
			var m = Find("VoucherMain", "VoucherMainID", id);
			Must(m != null, "凭证不存在！");
			return m;
		}
		DataRow Temp(string id)
		{
			var t = Find("TempVoucherMain", "VoucherMainID", id) ?? Find("TempVoucherMain", "VouchId", I(id) > 0 ? id : "");
			Must(t != null, "临时凭证不存在！");
			return t;
		}
		IEnumerable<DataRow> Lines(string n, string key, string id) => R(n).Where(l => G(l, key) == id).OrderBy(l => I(G(l, "RowNo")));
		IEnumerable<DataRow> Lines(DataRow m) => Lines("VoucherSub", "VoucherMainID", G(m, "VoucherMainID"));
		static string Key(DataRow m) => G(m, "VoucherDate") + G(m, "VouchClassCode") + G(m, "VoucherCode");

		void BillSub(string n, string key, string id)
		{
			var t = Out("BillSubDataTable", LineCols);
			foreach (var l in Lines(n, key, id)) PutV(t, l);
		}

		DataRow Per(string date)
		{
			var d = Dt(date);
			var p = R("Period").FirstOrDefault(x => d != "" && Between(d, G(x, "BeginDate"), G(x, "EndDate")));
			Must(p != null, "日期不在会计期间内！");
			return p;
		}

		// given code (kept, refused when taken) or first gap or max+1, per company + class + period
		string NextCode(string comp, string cls, DataRow per, string given, string self, bool gap)
		{
			var used = new HashSet<int>(R("VoucherMain").Where(m => G(m, "CompanyID") == comp && G(m, "VouchClassCode") == cls
				&& G(m, "KjYear") == G(per, "KjYear") && G(m, "Period") == G(per, "Period") && G(m, "VoucherMainID") != self).Select(m => I(G(m, "VoucherCode"))));
			int n = 1;
			if (given != "")
			{
				Must(int.TryParse(given, out n) && n > 0, "凭证号[" + given + "]必须是正整数！");
				Must(!used.Contains(n), "凭证号[" + cls + "-" + n.ToString("0000") + "]已存在！");
			}
			else if (gap) while (used.Contains(n)) n++;
			else n = used.DefaultIfEmpty().Max() + 1;
			return n.ToString("0000");
		}

		IEnumerable<DataRow> Matching()
		{
			string comp = C("CompanyID"), cls = C("VouchClassCode"), acc = C("AccCode"), mk = C("Maker"), st = C("CheckState");
			string d1 = Dt(C("VoucherDateBegin")), d2 = Dt(C("VoucherDateEnd")), c1 = Code4(C("VoucherCodeBegin")), c2 = Code4(C("VoucherCodeEnd"));
			return R("VoucherMain").Where(m => (comp == "" || G(m, "CompanyID") == comp) && (cls == "" || G(m, "VouchClassCode") == cls)
				&& (mk == "" || G(m, "Maker") == mk) && (st == "" || (G(m, "Checker") != "") == (st == "1"))
				&& Between(G(m, "VoucherDate"), d1, d2) && Between(G(m, "VoucherCode"), c1, c2) && (acc == "" || Lines(m).Any(l => Starts(l, acc))))
				.OrderBy(Key, StringComparer.Ordinal);
		}

		void Qc()
		{
			var t = Out("ReturnTable", "VoucherMainID,CompanyID,VoucherDate,VouchClassCode,VoucherCode,Doc,Digest,AccCode,AccName,MoneyDR,MoneyCR,MakerName,CheckerName,CasherName");
			// the voucher's date stands on its first line only (the list prints one voucher per dated line)
			foreach (var m in Matching())
				foreach (var l in Lines(m).Where(l => Starts(l, C("AccCode"))))
					if (t.Rows.Count > 0 && G(t.Rows[t.Rows.Count - 1], "VoucherMainID") == G(m, "VoucherMainID")) PutV(t, l, m)["VoucherDate"] = DBNull.Value;
					else PutV(t, l, m);
		}

		void QueryOne(bool temp)
		{
			var m = temp ? Temp(C("VoucherMainID")) : Voucher(C("VoucherMainID"));
			var h = PutV(Out("BillMainDataTable", MainCols + (temp ? ",VouchId" : "")), m);
			if (temp) h["VoucherTranMainID"] = G(m, "TransID");
			BillSub(temp ? "TempVoucherSub" : "VoucherSub", "VoucherMainID", G(m, "VoucherMainID"));
		}

		List<DataRow> InLines()
		{
			var t = inp.Tables["BillSubDataTable"];
			return t == null ? new List<DataRow>() : t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && G(r, "AccCode") != "").ToList();
		}

		void Save(bool insert)
		{
			var h = In("BillMainDataTable");
			var par = inp.Tables["VoucherParameter"]?.Rows.Cast<DataRow>().FirstOrDefault();
			string id = G(h, "VoucherMainID"), comp = G(h, "CompanyID"), cls = G(h, "VouchClassCode"), keep = "";
			string given = Or(G(par, "HandInsertCode"), Opt("Cwzz_HandInsertCode")) == "1" ? G(h, "VoucherCode") : "";
			var lines = InLines();
			Must(lines.Count >= 2, "凭证分录数不能小于2！");
			foreach (var l in lines) Must(Leaf(G(l, "AccCode")), "科目[" + G(l, "AccCode") + "]不存在或不是明细科目！");
			decimal dr = lines.Sum(l => Amt(l, "MoneyDR")), cr = lines.Sum(l => Amt(l, "MoneyCR"));
			Must(dr == cr && dr != 0, "凭证借贷不平衡！");
			Must(Find("Company", "Code", comp) != null, "公司[" + comp + "]不存在！");
			Must(Find("VouchClass", "Code", cls) != null, "凭证类别[" + cls + "]不存在！");
			var per = Per(G(h, "VoucherDate"));
			DataRow m = null, temp = null;
			var old = new List<DataRow>();
			if (insert)
			{
				if (G(par, "AutoTransFlag") == "1")
				{
					temp = Temp(id);
					Must(I(G(temp, "VouchId")) <= 0, "不能重复生成凭证！");
				}
				id = (Max("VoucherMain", "VoucherMainID") + 1).ToString();
			}
			else
			{
				m = Voucher(id);
				Must(G(m, "Checker") == "", "凭证已审核，不能修改！");
				Must(G(m, "ErrorFlag") != "True", "凭证已标错，不能修改！");
				Must(G(m, "Casher") == "", "凭证出纳已签字，不能修改！");
				if (G(m, "CompanyID") == comp && G(m, "VouchClassCode") == cls && G(m, "KjYear") == G(per, "KjYear") && G(m, "Period") == G(per, "Period"))
					keep = G(m, "VoucherCode");
				old = Lines(m).ToList();
			}
			var code = given == "" && keep != "" ? keep : NextCode(comp, cls, per, given, insert ? "" : id, Or(G(par, "AutoFillSeep"), Opt("Cwzz_AutoFillSeep")) == "1");
			if (insert)
			{
				m = Add("VoucherMain");
				S(m, "VoucherMainID", id);
				S(m, "VoucherTranMainID", G(h, "VoucherTranMainID"));
				S(m, "Maker", Or(G(h, "Maker"), Me));
				S(m, "ErrorFlag", "False");
				if (temp != null) { S(temp, "VouchId", id); S(temp, "VoucherCode", code); }
			}
			else S(m, "Modifier", Me);
			S(m, "CompanyID", comp);
			S(m, "KjYear", G(per, "KjYear"));
			S(m, "Period", G(per, "Period"));
			S(m, "VouchClassCode", cls);
			S(m, "VoucherCode", code);
			S(m, "VoucherDate", Dt(G(h, "VoucherDate")));
			S(m, "Doc", G(h, "Doc"));
			WriteLines("VoucherSub", "VoucherMainID", id, lines, old);
			foreach (var o in old) o.Delete();
			Put(Out("BillIdCode", "MainId,BillCode"), id, code);
		}

		// stores lines (codes only); a voucher line keeps its cash flow item when the old line at its position has the same account
		void WriteLines(string n, string key, string id, List<DataRow> src, List<DataRow> old)
		{
			int sub = Max(n, "VoucherSubID");
			for (int i = 0; i < src.Count; i++)
			{
				var r = Add(n);
				S(r, key, id);
				S(r, "RowNo", i + 1);
				if (n == "VoucherSub") S(r, "VoucherSubID", ++sub);
				foreach (var c in LineStore.Split(','))
				{
					var v = G(src[i], c);
					S(r, c, c == "MoneyDR" || c == "MoneyCR" || c == "FMoney" ? M(Amt(src[i], c)) : c == "Quantity" || c == "AccRate" ? (D(v) == 0 ? "" : v)
						: c.EndsWith("Date") ? Or(Dt(v), v) : v);
				}
				if (old != null && i < old.Count && G(old[i], "AccCode") == G(r, "AccCode")) S(r, "CashItemCode", G(old[i], "CashItemCode"));
			}
		}

		void Delete()
		{
			var m = Voucher(C("VoucherMainID"));
			var id = G(m, "VoucherMainID");
			Must(G(m, "Checker") == "", "已审核的凭证不能删除！");
			Must(G(m, "ErrorFlag") != "True", "已标错的凭证不能删除！");
			foreach (var r in Lines(m).Concat(R("RelatedBill").Where(b => G(b, "VoucherMainID") == id)).ToList()) r.Delete();
			foreach (var t in R("TempVoucherMain").Where(t => G(t, "VouchId") == id).ToList()) { S(t, "VouchId", "0"); S(t, "VoucherCode", ""); }
			m.Delete();
		}

		void Check()
		{
			var m = Voucher(C("VoucherMainID"));
			var who = Or(C("Checker"), Me);
			Must(G(m, "Checker") == "", "凭证已审核！");
			Must(G(m, "ErrorFlag") != "True", "凭证已标错，不能审核！");
			Must(Opt("Cwzz_MakerNotChecker") != "1" || G(m, "Maker") != who, "制单审核不能为同一人！");
			S(m, "Checker", who);
			S(m, "CheckDate", Or(Dt(C("CheckDate")), Today));
		}

		void AbandonCheck()
		{
			var m = Voucher(C("VoucherMainID"));
			Must(G(m, "Checker") != "", "凭证尚未审核！");
			Must(G(m, "Checker") == Me, "非本人审核凭证，不能弃审！");
			S(m, "Checker", "");
			S(m, "CheckDate", "");
		}

		void CheckAll()
		{
			var o = In("OptionTable");
			string op = G(o, "Option"), who = Or(G(o, "Checker"), Me);
			Must(op == "3" || op == "4", "未知的审核选项：" + op);
			bool check = op == "3", mnc = Opt("Cwzz_MakerNotChecker") == "1";
			foreach (var m in Matching().ToList())
				if (check ? G(m, "Checker") == "" && G(m, "ErrorFlag") != "True" && !(mnc && G(m, "Maker") == who) : G(m, "Checker") == who)
				{
					S(m, "Checker", check ? who : "");
					S(m, "CheckDate", check ? Today : "");
				}
		}

		void Casher()
		{
			var m = Voucher(C("VoucherMainID"));
			Must(G(m, "Checker") == "", "凭证已审核，不能出纳签字！");
			S(m, "Casher", G(m, "Casher") == "" ? Or(C("Casher"), Me) : "");
		}
	}
}
