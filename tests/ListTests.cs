/*
 * Drives the voucher list form through its query dialog and toolbar, then checks the returned
 * rows, the log and the stored vouchers. Query shows the list and queues an answer that sets the
 * dialog's fields from name and value pairs and presses OK. It then presses Query. Vouchers counts
 * distinct voucher IDs, since the returned table holds one row per voucher line. Vouchers are
 * first created or changed with the BillTests helpers where a test needs them.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Cwzz;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Tests
{
	// Jobs 1-11: the voucher list the start opens.
	public class ListTests
	{
		private static Cwzz_VoucherList Query(params object[] NameValues)
		{
			Cwzz_VoucherList List = Ui.Show(new Cwzz_VoucherList());
			Ui.Answer((Func<Form, bool>)(f =>
			{
				// NameValues alternate field name and value, read in pairs from index 0; with
				// none, the dialog is confirmed with its defaults.
				for (int i = 0; i < NameValues.Length; i += 2) Ui.Set((FrmBase)f, (string)NameValues[i], NameValues[i + 1]);
				return Ui.Click(f, "OkButton");
			}));
			Ui.Press(List, "QueryButton");
			return List;
		}

		private static int Vouchers(Cwzz_VoucherList List, string Filter = "")
		{
			// ToTable(true, ...) keeps only distinct VoucherMainID values, so a voucher with three
			// lines counts once, and Filter narrows the lines first.
			return new DataView(List.QueryReturnTable, Filter, "", DataViewRowState.CurrentRows).ToTable(true, "VoucherMainID").Rows.Count;
		}

		[Fact]
		public void QueryListsMatchingLinesAndShowsConditions()
		{
			Ui.Start();
			// Five 记 vouchers dated up to 2026-01-31 match, and the condition text names the
			// class.
			Cwzz_VoucherList List = Query("VouchClassCode", "记", "VoucherDateEnd", "2026-01-31");
			Assert.Equal(5, Vouchers(List));
			Assert.Contains("类别：记", List.FindControl("QueryCondition").Text);
			// closing the dialog without OK keeps the list as it is
			Ui.Answer((Func<Form, bool>)(f => { f.Close(); return true; }));
			Ui.Press(List, "QueryButton");
			Assert.Equal(5, Vouchers(List));
			// a parent account lists the vouchers with lines of its sub-accounts
			Ui.Answer((Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "AccCode", "1002"); return Ui.Click(f, "OkButton"); }));
			Ui.Press(List, "QueryButton");
			Assert.Equal(3, Vouchers(List));
		}

		[Fact]
		public void QueryDialogRefusesBadDateAndDefaultResets()
		{
			Ui.Start();
			Cwzz_VoucherQc Qc = Ui.Show(new Cwzz_VoucherQc());
			// An invalid date is refused with a format message and QueryCondition stays null;
			// Default then clears the date.
			Ui.Set(Qc, "VoucherDateBegin", "2026-13-45");
			Ui.Answer("OK");
			Ui.Click(Qc, "OkButton");
			Assert.Null(Qc.QueryCondition);
			Assert.Contains("格式不正确", Ui.Messages[0]);
			Ui.Click(Qc, "DefaultButton");
			Assert.Equal("", Qc.FindControl("VoucherDateBegin").Text);
			Qc.Close();
		}

		[Fact]
		public void RefreshRerunsTheLastQueryOnly()
		{
			Ui.Start();
			Cwzz_VoucherList List = Ui.Show(new Cwzz_VoucherList());
			// Refresh before any query leaves QueryReturnTable null; after a query, it reruns that
			// query and shows voucher 7 unchecked through the service.
			Ui.Press(List, "RefreshButton");
			Assert.Null(List.QueryReturnTable);
			List = Query("VouchClassCode", "付");
			Assert.Equal(1, Vouchers(List));
			Ui.Call("Cwzz_Voucher_AbandonCheck", "VoucherMainID", "7");
			Ui.Press(List, "RefreshButton");
			Assert.Equal(DBNull.Value, List.QueryReturnTable.Rows[0]["CheckerName"]);
		}

		[Fact]
		public void AddOpensAnEmptyBillInAddState()
		{
			Ui.Start();
			Cwzz_VoucherList List = Query();
			int State = -1;
			// The form opened by Add is read for its state and then closed.
			Ui.Answer((Func<Form, bool>)(f => { State = ((VoucherBill)f).OperationState; f.Close(); return true; }));
			Ui.Press(List, "AddButton");
			Assert.Equal(0, State);
		}

		[Fact]
		public void BrowseOpensTheSelectedVoucher()
		{
			Ui.Start();
			Cwzz_VoucherList List = Query("VouchClassCode", "转");
			string Code = null;
			// Code joins the voucher code and the state, so voucher 0001 in browse state 2 gives
			// 00012.
			Ui.Answer((Func<Form, bool>)(f => { Code = ((VoucherBill)f).FindControl("VoucherCode").Text + ((VoucherBill)f).OperationState; f.Close(); return true; }));
			Ui.Raise((Control)Ui.Field(List, "gridQuery1"), "OnDoubleClick");
			Assert.Equal("00012", Code);
		}

		[Fact]
		public void CopyTakesTheLinesIntoANewVoucherOfThisCompanyOnly()
		{
			Ui.Start();
			// zhang's 记-0002, copied and saved by admin
			Cwzz_VoucherList List = Query("VouchClassCode", "记", "VoucherCodeBegin", "2", "VoucherCodeEnd", "2");
			string Copied = null;
			Ui.Answer((Func<Form, bool>)(f =>
			{
				VoucherBill Bill = (VoucherBill)f;
				// The copy opens in add state 0 with no ID, three lines and the class name. The
				// answer then saves it as the current user.
				Copied = Bill.OperationState + "|" + Bill.FindControl("VoucherMainID").Text + "|" + ((ZENLEREX.Win.UserControl.GridInput)Bill.FindControl("Grid")).AvailabilityDataRows
					+ "|" + Bill.FindControl("VouchClassName").Text;
				Ui.Press(Bill, "SaveButton");
				f.Close();
				return true;
			}));
			Ui.Press(List, "CopyButton");
			Assert.Equal("0||3|记账凭证", Copied);
			Assert.Equal("admin", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "9").Tables["BillMainDataTable"].Rows[0]["Maker"]);
			// A voucher of company 02 may not be copied, and the OK closes the refusal.
			List = Query("CompanyID", "02");
			Ui.Answer("OK");
			Ui.Press(List, "CopyButton");
			Assert.Equal("非本公司凭证不允许复制！", Ui.Messages[Ui.Messages.Count - 1]);
		}

		[Fact]
		public void DeleteWarnsOfCashFlowAndNeedsTheRight()
		{
			Ui.Start();
			Cwzz_VoucherList List = Query("VoucherCodeBegin", "0002", "VoucherCodeEnd", "0002", "VouchClassCode", "记");
			// Yes goes past the cash flow warning, and the deleted voucher leaves the list empty;
			// for the user without rights, the delete is refused and all seven vouchers stay.
			Ui.Answer("Yes");
			Ui.Press(List, "DeleteButton");
			Assert.Equal("该凭证已分配现金流量,是否继续删除？", Ui.Messages[0]);
			Assert.Equal(0, List.QueryReturnTable.Rows.Count);
			Ui.Start("zhang");
			List = Query();
			Ui.Answer("OK");
			Ui.Press(List, "DeleteButton");
			Assert.Contains("没有", Ui.Messages[0]);
			Assert.Equal(7, Vouchers(List));
		}

		[Fact]
		public void CheckAllAndAbandonAllOverTheQuery()
		{
			Ui.Start("li");
			Cwzz_VoucherList List = Query("VouchClassCode", "记");
			Ui.Press(List, "CheckAllButton");
			// Checking all marks every listed voucher, voucher 2 included, with the current
			// checker; abandoning all removes that checker again.
			Assert.Equal(1, Vouchers(List, "VoucherMainID = '2' AND CheckerName = '李审核'"));
			// vouchers outside the query stay as they are
			Assert.Equal(DBNull.Value, Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "6").Tables["BillMainDataTable"].Rows[0]["Checker"]);
			Ui.Press(List, "AbandonAllButton");
			Assert.Equal(0, Vouchers(List, "CheckerName = '李审核'"));
		}

		[Fact]
		public void ContinuousPreviewAndPrintOfTheListedVouchers()
		{
			Ui.Start();
			// vouchers 9 and 10 are listed before voucher 1
			for (int i = 0; i < 2; i++)
			{
				VoucherBill Bill = BillTests.New();
				Ui.Type(Bill, "VoucherDate", "2026-01-01");
				Ui.Type(Bill, "VouchClassCode", "记");
				BillTests.Line(Bill, 1, "6401", "300", null);
				BillTests.Line(Bill, 2, "6001", null, "300");
				Ui.Press(Bill, "SaveButton");
			}
			Cwzz_VoucherList List = Query("VouchClassCode", "记");
			int Pages = 0;
			Ui.Answer((Func<Form, bool>)(f => { Pages = Ui.Pages(f); f.Close(); return true; }));
			// Seven vouchers are listed, with one page each in preview and in print.
			Ui.Press(List, "ConPrintViewButton");
			Assert.Equal(7, Pages);
			Assert.Equal(7, Ui.Printed(() => Ui.Press(List, "ConPrintButton")).Count);
			// with Total on, voucher 2's two credit lines of one account print as one line
			VoucherBill Voucher2 = BillTests.Open("2");
			BillTests.ShareAccount(Voucher2);
			List = Query("VouchClassCode", "记", "VoucherCodeBegin", "2", "VoucherCodeEnd", "2");
			// With the list's Total option on, the shared-account voucher must print the same as
			// the combined one printed with Total off.
			Ui.Set(List, "Total", true);
			string Total = Ui.Printed(() => Ui.Press(List, "ConPrintButton"))[0];
			BillTests.Combine(Voucher2);
			Ui.Set(List, "Total", false);
			string Combined = Ui.Printed(() => Ui.Press(List, "ConPrintButton"))[0];
			Assert.Equal(Combined, Total);
		}

		[Fact]
		public void HelpListsTheButtonsAndExitCloses()
		{
			Ui.Start();
			Cwzz_VoucherList List = Ui.Show(new Cwzz_VoucherList());
			int Items = 0;
			Ui.Answer((Func<Form, bool>)(f => { Items = ((ListView)f.Controls[0]).Items.Count; f.Close(); return true; }));
			Ui.Press(List, "SysHelpButton");
			// Help lists 12 items, and Exit disposes the list.
			Assert.Equal(12, Items);
			Ui.Press(List, "ExitButton");
			Assert.True(List.IsDisposed);
		}
	}
}
