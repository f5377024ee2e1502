// Stand-in for the application server, written from its callers (the voucher module and the framework):
// it does the work in process on a local DataSet store. This file: assist items, balances and ledger detail,
// printing data, cash flow, common vouchers, auto-transfer temp vouchers, special item combinations.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZENLEREX.Win.Common
{
	public partial class ZENLEREXWebService
	{
		void Assist()
		{
			var a = Acc(C("AccCode"));
			Must(a != null, "科目[" + C("AccCode") + "]不存在！");
			var t = Out("AssistItem", "Code,Name,Value,Flag,Relation,CheckFlag");
			Func<string, bool> f = k => G(a, k) == "1";
			// rows "Code,Name,Value,Flag,Relation,CheckFlag" separated by ';'
			Action<string> add = spec => { foreach (var r in spec.Split(';')) Put(t, r.Split(',')); };
			if (f("SSFlag")) add("SSCode,结算方式,,0,SSName,0;SSName,,,1,,0;BillNo,票据号,,0,,0;BillDate,票据日期,,0,,0");
			if (G(a, "ForeignFlag") == "True")
			{
				var fc = Find("ForeignCurr", "Code", G(a, "AccForeignCurrCode"));
				add($"ForeignCurrCode,币别,{G(fc, "Code")},0,ForeignCurrName,0;ForeignCurrName,,{G(fc, "Name")},1,,0;AccRate,汇率,{G(fc, "Rate")},0,,0;FMoney,原币金额,,0,,1");
			}
			if (f("QuantityFlag")) add("Quantity,数量,,0,,1");
			foreach (var k in new[] { "Cus,客户", "Supplier,供应商", "Dept,部门", "Person,个人" }.Select(x => x.Split(',')))
				if (f(k[0] + "Flag")) add($"{k[0]}Code,{k[1]},,0,{k[0]}Name,1;{k[0]}Name,,,1,,0");
			if (f("ProjectFlag"))
			{
				// an account that names its project gives it as a server value (flag 3); otherwise the project is an ordinary input
				var p = Find("Project", "Code", G(a, "ProjectCode"));
				add(p != null ? $"ProjectCode,项目,{G(p, "Code")},3,ProjectName,0;ProjectName,,{G(p, "Name")},4,,0" : $"ProjectCode,项目,,0,ProjectName,{Opt("Cwzz_ProjectNotNull")};ProjectName,,,1,,0");
			}
			var ic = G(a, "ItemClassCode");
			if (ic != "") add($"ItemClassCode,,{ic},2,,0;ItemClassName,,{Nm("ItemClass", ic)},4,,0;ItemCode,{Nm("ItemClass", ic)},,0,ItemName,1;ItemName,,,1,,0");
			if (f("CashFlag")) add("Handler,经手人,,0,HandlerName,0;HandlerName,,,1,,0");
		}

		// ---- balances: amounts are net debit (DR - CR); shown in the account's direction ----
		IEnumerable<(DataRow m, DataRow l)> Posted(string comp) =>
			from m in R("VoucherMain") where comp == "" || G(m, "CompanyID") == comp from l in Lines(m) select (m, l);
		decimal Begin(string comp, Func<DataRow, bool> ok) =>
			R("AccBegin").Where(b => (comp == "" || G(b, "CompanyID") == comp) && ok(b)).Sum(b => D(G(b, "Amount")) * Sign(Acc(G(b, "AccCode"))));
		static decimal Net(DataRow l) => Amt(l, "MoneyDR") - Amt(l, "MoneyCR");
		static decimal Sign(DataRow acc) => G(acc, "BalanceOri") == "CR" ? -1 : 1;
		static int PK(DataRow m) => I(G(m, "KjYear")) * 100 + I(G(m, "Period"));
		static string Dir(decimal net) => net > 0 ? "借" : net < 0 ? "贷" : "平";

		void BalanceWarning()
		{
			string code = C("AccCode"), comp = Or(C("CompanyID"), CompanyID ?? "");
			var a = Acc(code);
			if (G(a, "BalanceCheck") != "1") return;
			Func<DataRow, bool> ok = r => Starts(r, code);
			var net = Begin(comp, ok) + Posted(comp).Where(x => ok(x.l)).Sum(x => Net(x.l)) + D(C("MoneyDr")) - D(C("MoneyCr"));
			Must(net * Sign(a) >= 0, "科目[" + code + " " + G(a, "Name") + "]余额将出现赤字，是否继续？");
		}

		void Balance()
		{
			var code = C("AccCode");
			var a = Acc(code);
			Must(a != null, "科目[" + code + "]不存在！");
			string comp = C("CompanyID"), d = Or(Dt(C("VoucherDate")), Today);
			int y = I(Or(C("KjYear"), d.Substring(0, 4))), last = I(d.Substring(5, 2));
			var keys = new[] { "CusCode", "SupplierCode", "DeptCode", "PersonCode", "ProjectCode", "ItemCode" }.Where(k => C(k) != "").ToList();
			Func<DataRow, bool> ok = r => Starts(r, code) && keys.All(k => G(r, k) == C(k));
			var all = Posted(comp).Where(x => ok(x.l)).ToList();
			decimal sg = Sign(a), net = Begin(comp, ok) + all.Where(x => PK(x.m) <= y * 100).Sum(x => Net(x.l));
			var t = Out("BillMainDataTable", "KjYear,Period,BeginBalance,MoneyDR,MoneyCR,Direction,EndBalance");
			for (int p = 1; p <= last; p++)
			{
				var ls = all.Where(x => PK(x.m) == y * 100 + p).Select(x => x.l).ToList();
				decimal dr = ls.Sum(l => Amt(l, "MoneyDR")), cr = ls.Sum(l => Amt(l, "MoneyCR")), end = net + dr - cr;
				Put(t, y.ToString(), p.ToString(), N(net * sg), N(dr), N(cr), Dir(end), N(end * sg));
				net = end;
			}
			Put(Out("ReturnNameTable", "AccName,UnitName,ForeignCurrName"), G(a, "Name"), G(a, "UnitName"), Nm("ForeignCurr", G(a, "AccForeignCurrCode")));
		}

		void AccDetail()
		{
			int from = I(C("KjYearBegin")) * 100 + I(C("PeriodBegin")), to = I(C("KjYearEnd")) * 100 + I(C("PeriodEnd"));
			string a1 = C("AccCodeBegin"), a2 = C("AccCodeEnd"), comp = C("CompanyID");
			Func<DataRow, bool> ok = r => Between(G(r, "AccCode"), a1, a2) || a2 != "" && Starts(r, a2);
			var all = Posted(comp).Where(x => ok(x.l)).ToList();
			decimal sg = Sign(Acc(Or(a1, a2))), dr = 0, cr = 0, net = Begin(comp, ok) + all.Where(x => PK(x.m) < from).Sum(x => Net(x.l));
			var t = Out("ReturnTable", "VoucherMainID,VoucherDate,VouchClassCode,VoucherCode,Digest,MoneyDR,MoneyCR,Direction,Balance");
			Put(t, "", "", "", "", "期初余额", "", "", Dir(net), N(net * sg));
			foreach (var x in all.Where(x => PK(x.m) >= from && (to == 0 || PK(x.m) <= to)).OrderBy(x => Key(x.m), StringComparer.Ordinal))
			{
				dr += Amt(x.l, "MoneyDR");
				cr += Amt(x.l, "MoneyCR");
				net += Net(x.l);
				var r = PutV(t, x.l, x.m);
				r["Direction"] = Dir(net);
				r["Balance"] = N(net * sg);
			}
			Put(t, "", "", "", "", "本期合计", N(dr), N(cr), Dir(net), N(net * sg));
		}

		// ---- printing ----
		static IEnumerable<DataRow> Summed(IEnumerable<DataRow> lines, bool bySide)
		{
			var t = new DataTable();
			foreach (var c in "AccCode,Digest,MoneyDR,MoneyCR".Split(',')) t.Columns.Add(c);
			foreach (var g in lines.GroupBy(l => G(l, "AccCode") + (bySide && Amt(l, "MoneyDR") == 0 ? "/CR" : "")))
				Put(t, G(g.First(), "AccCode"), G(g.First(), "Digest"), M(g.Sum(l => Amt(l, "MoneyDR"))), M(g.Sum(l => Amt(l, "MoneyCR"))));
			return t.Rows.Cast<DataRow>();
		}

		void MainSub()
		{
			var t = Out("ReturnSubTable", "VoucherMainID,CompanyName,VouchClassName,VoucherCode,VoucherDate,Doc,Digest,AccCode,AccName,MoneyDR,MoneyCR,MakerName,CheckerName,CasherName");
			foreach (var id in C("Condition").Split(',').Select(s => s.Trim()).Where(s => s != "").Distinct())
			{
				var m = Voucher(id);
				foreach (var l in C("Total") == "1" ? Summed(Lines(m), true) : Lines(m)) PutV(t, l, m);
			}
		}

		void TotalPrint()
		{
			var m = Voucher(C("VoucherMainID"));
			var t = Out("TotalPrintData", "AccCode,AccName,Digest,MoneyDR,MoneyCR");
			foreach (var l in Summed(Lines(m), false)) PutV(t, l);
			PutV(Out("ReturnDataSource", "VoucherCode,VoucherDate,VouchClassName,Doc,MakerName,CheckerName"), m);
		}

		// ---- cash flow ----
		void HasCash()
		{
			var t = Out("HasCashTable", "VoucherSubID,AccCode,CashItemCode,CashItemName");
			foreach (var l in Lines("VoucherSub", "VoucherMainID", C("VoucherMainID")).Where(l => G(l, "CashItemCode") != "")) PutV(t, l);
		}

		void Cash()
		{
			var ls = Lines(Voucher(C("VoucherMainID"))).Where(l => G(Acc(G(l, "AccCode")), "CashFlag") == "1").ToList();
			Put(Out("ReturnTable", "CashFlag"), ls.Count > 0 ? "1" : "0");
			var t = Out("ReturnTableOne", "VoucherSubID,RowNo,AccCode,AccName,Digest,MoneyDR,MoneyCR,CashItemCode,CashItemName");
			foreach (var l in ls) PutV(t, l);
		}

		void CashSave()
		{
			In("CashFlow");
			foreach (DataRow r in inp.Tables["CashFlow"].Rows)
			{
				var l = Find("VoucherSub", "VoucherSubID", G(r, "VoucherSubID"));
				var c = G(r, "CashItemCode");
				Must(l != null, "分录[" + G(r, "VoucherSubID") + "]不存在！");
				Must(c == "" || Find("CashFlowItem", "Code", c) != null, "现金流量项目[" + c + "]不存在！");
				S(l, "CashItemCode", c);
			}
		}

		// ---- common vouchers ----
		void CommonSave(bool insert)
		{
			var r = In("CommonVoucher");
			var code = G(r, "CommonVoucherCode");
			Must(code != "", "常用凭证编码不能为空！");
			var cv = Find("CommonVoucher", "CommonVoucherCode", code);
			var m = Voucher(G(r, "VoucherMainID"));
			if (insert)
			{
				Must(cv == null, "常用凭证编码已存在！");
				var id = Max("CommonVoucher", "CommonVoucherMainID") + 1;
				cv = Add("CommonVoucher");
				S(cv, "CommonVoucherMainID", id);
			}
			else
			{
				Must(cv != null, "常用凭证[" + code + "]不存在！");
				foreach (var l in Lines("CommonVoucherSub", "CommonVoucherMainID", G(cv, "CommonVoucherMainID")).ToList()) l.Delete();
			}
			foreach (var c in new[] { "CommonVoucherCode", "CommonVoucherName", "VoucherMainID" }) S(cv, c, G(r, c));
			foreach (var c in new[] { "CompanyID", "VouchClassCode", "Doc" }) S(cv, c, G(m, c));
			WriteLines("CommonVoucherSub", "CommonVoucherMainID", G(cv, "CommonVoucherMainID"), Lines(m).ToList(), null);
		}

		void CommonUse()
		{
			var cv = Find("CommonVoucher", "CommonVoucherMainID", C("CommonVoucherMainID"));
			Must(cv != null, "常用凭证不存在！");
			PutV(Out("BillMainDataTable", "CompanyID,VouchClassCode,VouchClassName,VoucherDate,Doc"), cv)["VoucherDate"] = Or(Dt(C("VoucherDate")), Today);
			BillSub("CommonVoucherSub", "CommonVoucherMainID", G(cv, "CommonVoucherMainID"));
		}

		// ---- auto-transfer temp vouchers ----
		void Temps(string cols, string intCol)
		{
			var t = Out("ReturnTable", cols, intCol);
			foreach (var x in R("TempVoucherMain").Where(x => G(x, "OperationNo") == C("OperationNo")).OrderBy(x => I(G(x, "VoucherMainID")))) PutV(t, x);
		}

		void UpdateTemp()
		{
			var h = In("BillMainDataTable");
			var x = Temp(G(h, "VoucherMainID"));
			Must(I(G(x, "VouchId")) <= 0, "临时凭证已生成凭证，不能修改！");
			S(x, "VouchClassCode", G(h, "VouchClassCode"));
			S(x, "VoucherDate", Dt(G(h, "VoucherDate")));
			S(x, "Doc", G(h, "Doc"));
			var old = Lines("TempVoucherSub", "VoucherMainID", G(x, "VoucherMainID")).ToList();
			WriteLines("TempVoucherSub", "VoucherMainID", G(x, "VoucherMainID"), InLines(), null);
			foreach (var o in old) o.Delete();
		}

		// ---- special item combinations: ItemCodeSortN = item class, ItemCodeN = item ----
		static readonly string[] Slots = { "1", "2", "3", "4", "5" };

		void ItemComb()
		{
			var r = In("VoucherItem");
			foreach (var i in Slots)
			{
				string s = G(r, "ItemCodeSort" + i), c = G(r, "ItemCode" + i);
				Must(c == "" || ItemName(s, c) != "", "专项核算项目[" + s + "/" + c + "]不存在！");
			}
			Must(Slots.Any(i => G(r, "ItemCode" + i) != ""), "专项核算项目不能为空！");
			var keys = Slots.SelectMany(i => new[] { "ItemCodeSort" + i, "ItemCode" + i }).ToList();
			var hit = R("ItemComb").FirstOrDefault(x => keys.All(k => G(x, k) == G(r, k)));
			if (hit == null)
			{
				var id = Max("ItemComb", "ItemCombID") + 1;
				hit = Add("ItemComb");
				S(hit, "ItemCombID", id);
				foreach (var k in keys) S(hit, k, G(r, k));
			}
			Put(Out("ItemCombID", "ItemCombID"), G(hit, "ItemCombID"));
		}

		void ItemInfo()
		{
			var x = Find("ItemComb", "ItemCombID", C("ItemCombID"));
			Must(x != null, "专项核算组合不存在！");
			var t = Out("ItemInfomation", "ItemClassCode,ItemCode,ItemName");
			foreach (var i in Slots.Where(i => G(x, "ItemCode" + i) != ""))
				Put(t, G(x, "ItemCodeSort" + i), G(x, "ItemCode" + i), ItemName(G(x, "ItemCodeSort" + i), G(x, "ItemCode" + i)));
		}
	}
}
