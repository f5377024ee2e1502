/*
 * Drives the voucher bill form through its toolbar, grid and key handlers as a user would, then
 * checks the form's controls, the message log and the stored vouchers read back through named
 * service calls. Each test begins with Ui.Start, sometimes with a user and an option, and opens
 * the bill with Open (a stored voucher in browse state 2) or New (an empty one in add state 0).
 * Answers for dialogs and message boxes are queued with Ui.Answer before the press, key or edit
 * that raises them. An answer is either a button name or reply, or a function that fills the
 * dialog and clicks. Line, ShareAccount and Combine are also used by the list tests, and on
 * voucher 2 ShareAccount must run before Combine.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Cwzz;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	// Jobs 12-30: the voucher bill.
	public class BillTests
	{
		/// <summary>
		/// Opens a stored voucher in browse state 2; the ID and the state are both set before
		/// Ui.Show, which returns the shown form.
		/// </summary>
		internal static VoucherBill Open(string VoucherMainID)
		{
			VoucherBill Bill = new VoucherBill();
			Bill.VoucherMainID = VoucherMainID;
			Bill.OperationState = 2;
			return Ui.Show(Bill);
		}

		/// <summary>
		/// Shows an empty bill in add state 0, the same state the list's Add button opens it in.
		/// </summary>
		internal static VoucherBill New()
		{
			VoucherBill Bill = new VoucherBill();
			Bill.OperationState = 0;
			return Ui.Show(Bill);
		}

		/// <summary>
		/// The grid is looked up again by the control name "Grid" on each call, so the same helper
		/// also reaches the grids of the cash flow dialog and the balance form.
		/// </summary>
		internal static GridInput Grid(FrmBase Form)
		{
			return (GridInput)Form.FindControl("Grid");
		}

		// A line: digest, account (answers for its assist dialog or messages), debit or credit.
		internal static void Line(VoucherBill Bill, int Row, string AccCode, string DR, string CR, params object[] Answers)
		{
			// The digest is typed before the answers are queued, so only the account entry uses
			// them; every line gets the same digest, which the Enter and F9 copy checks rely on.
			Ui.Type(Grid(Bill), Row, "Digest", "测试摘要");
			Ui.Answer(Answers);
			Ui.Type(Grid(Bill), Row, "AccCode", AccCode);
			// A null amount leaves that column alone, for lines whose amount comes from the assist
			// dialog or is typed afterwards.
			if (DR != null) Ui.Type(Grid(Bill), Row, "MoneyDR", DR);
			if (CR != null) Ui.Type(Grid(Bill), Row, "MoneyCR", CR);
		}

		// voucher 2 (open in Bill): its second credit line 2221 takes the account 6001 of the first
		internal static void ShareAccount(VoucherBill Bill)
		{
			// Row 3 is the second credit line of voucher 2; after this save both credit lines
			// carry the same account.
			Ui.Press(Bill, "UpdateButton");
			Ui.Type(Grid(Bill), 3, "AccCode", "6001");
			Ui.Press(Bill, "SaveButton");
		}

		// voucher 2 after ShareAccount: the two credit lines made into one
		internal static void Combine(VoucherBill Bill)
		{
			Ui.Press(Bill, "UpdateButton");
			// Row 3 is removed with Ctrl+Delete, the queued Yes confirming, and row 2's credit is
			// then set to 11300, leaving one credit line for that account.
			Grid(Bill).Row = 3;
			Ui.Answer("Yes");
			Ui.Raise(Grid(Bill), "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Control));
			Ui.Type(Grid(Bill), 2, "MoneyCR", "11300");
			Ui.Press(Bill, "SaveButton");
		}

		[Fact]
		public void EnterAndSaveANewVoucher()
		{
			Ui.Start();
			VoucherBill Bill = New();
			// Typing the class code fills in the class name beside it.
			Ui.Type(Bill, "VouchClassCode", "收");
			Assert.Equal("收款凭证", Bill.FindControl("VouchClassName").Text);
			Ui.Type(Bill, "Doc", "2");
			Ui.Type(Bill, "VoucherDate", "2027-01-04");
			// Account 6602 is refused with a message that the queued OK closes, and that message
			// stays first in the log; row 1 is then re-entered with 1405, whose assist dialog
			// takes a quantity of 10 before its Save.
			Line(Bill, 1, "6602", "300", null, "OK");
			Line(Bill, 1, "1405", "710", null, (Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "Quantity", "10"); return Ui.Click(f, "SaveButton"); }));
			Assert.Equal("库存商品", Grid(Bill)[1, "AccName"]);
			// Account 100202 opens a dialog that takes a foreign amount of 100; no amount is typed
			// here, and 710 goes into the credit next so that it balances row 1's debit.
			Line(Bill, 2, "100202", null, null, (Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "FMoney", "100"); return Ui.Click(f, "SaveButton"); }));
			Ui.Type(Grid(Bill), 2, "MoneyCR", "710");
			Ui.Press(Bill, "SaveButton");
			// After the save the bill is in browse state 2 with main ID 9 and code 0001, and the
			// AccName sum cell holds the total of 710 written in Chinese words.
			Assert.Equal(2, Bill.OperationState);
			Assert.Equal("9", Bill.FindControl("VoucherMainID").Text);
			Assert.Equal("0001", Bill.FindControl("VoucherCode").Text);
			Assert.Equal("柒佰壹拾元整", Grid(Bill).GetSumColmnValue("AccName"));
			Assert.Equal("科目编码[6602]不存在！", Ui.Messages[0]);
			// with the quantity and foreign amount columns shown, the sum row stays above the scroll bar
			HScrollBar Bar = Grid(Bill).Controls.OfType<HScrollBar>().First();
			Assert.True(Bar.Visible);
			// Rows times the default row height is the height of the grid's content; it must end
			// at or above the top of the scroll bar.
			Assert.True(Grid(Bill).Rows.Count * Grid(Bill).Rows.DefaultSize <= Bar.Top);
		}

		private static string Last
		{
			// Returns the latest logged message, or "" when the log is empty.
			get { return Ui.Messages.Count == 0 ? "" : Ui.Messages[Ui.Messages.Count - 1]; }
		}

		[Fact]
		public void SaveRefusesOneLineAndUnbalancedAndWarnsOfBalanceDirection()
		{
			Ui.Start();
			VoucherBill Bill = New();
			Ui.Type(Bill, "VouchClassCode", "记");
			// With only one line, Save is refused on the line count; the queued OK closes that
			// message.
			Line(Bill, 1, "6401", "300", null);
			Ui.Answer("OK");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("凭证分录数不能小于2！", Last);
			// A second line of 200 against the debit of 300 leaves the voucher unbalanced.
			Line(Bill, 2, "6001", null, "200");
			Ui.Answer("OK");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("凭证借贷不平衡！", Last);
			// company 01's cash is 11300 (company 02 holds another 3000)
			Line(Bill, 2, "1001", null, "300", "SaveButton");
			// Row 2 becomes cash 1001, with the queued SaveButton closing its assist dialog; both
			// sides are then raised to 12000, more than the cash held, so Save warns of a negative
			// balance and the No keeps the bill unsaved in add state 0.
			Ui.Type(Grid(Bill), 2, "MoneyCR", "12000");
			Ui.Type(Grid(Bill), 1, "MoneyDR", "12000");
			Ui.Answer("No");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("第(2)行,科目[1001 库存现金]余额将出现赤字，是否继续？", Last);
			Assert.Equal(0, Bill.OperationState);
		}

		[Fact]
		public void NumberingTakesTheFirstFreeCode()
		{
			// The option named Cwzz_AutoFillSeep is on. Once date and class are set, the typed
			// code 0099 becomes 0003, the first free code, and setting ChangeBillCode does not
			// bring 0099 back.
			Ui.Start("admin", "Cwzz_AutoFillSeep");
			VoucherBill Bill = New();
			Ui.Type(Bill, "VoucherCode", "0099");
			Ui.Type(Bill, "VoucherDate", "2026-01-31");
			Ui.Type(Bill, "VouchClassCode", "记");
			Assert.Equal("0003", Bill.FindControl("VoucherCode").Text);
			Ui.Type(Bill, "VoucherCode", "0099");
			Ui.Set(Bill, "ChangeBillCode", true);
			Assert.Equal("0003", Bill.FindControl("VoucherCode").Text);
			Line(Bill, 1, "6401", "300", null);
			Line(Bill, 2, "6001", null, "300");
			Ui.Press(Bill, "SaveButton");
			// Read back from the service: the saved voucher, ID 9, keeps code 0003.
			Assert.Equal("0003", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "9").Tables["BillMainDataTable"].Rows[0]["VoucherCode"]);
		}

		[Fact]
		public void AssistItemsGoToTheLineAndRequiredOnesAreRefusedEmpty()
		{
			Ui.Start();
			VoucherBill Bill = New();
			Ui.Type(Bill, "VouchClassCode", "记");
			// Account 1122 asks for a customer; code 002 fills the customer name on the line, and
			// the memo lists it.
			Line(Bill, 1, "1122", "500", null, (Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "CusCode", "002"); return Ui.Click(f, "SaveButton"); }));
			Assert.Equal("上海东方电子有限公司", Grid(Bill)[1, "CusName"]);
			Assert.Contains("客户：002 上海东方电子有限公司", Bill.FindControl("Memo").Text);
			// Account 2202 asks for a supplier; cancelling its dialog leaves the line without one,
			// so Save names row 2 as lacking assist data.
			Line(Bill, 2, "2202", null, "500", "CancelOperationButton");
			Ui.Answer("OK");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("第2行辅助核算数据不能为空！", Last);
			Grid(Bill).Row = 2;
			Ui.Answer((Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "SupplierCode", "001"); return Ui.Click(f, "SaveButton"); }));
			// Double-clicking the memo's inner text box reopens the assist dialog for the current
			// grid row, here row 2, where supplier 001 is given before the save.
			Ui.Raise(((MyInputText)Bill.FindControl("Memo")).myTextBox1.baseTextBox1, "OnDoubleClick");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal(2, Bill.OperationState);
			Assert.Equal("001", Grid(Bill)[2, "SupplierCode"]);
			// a project chosen on the line stays when its assist dialog is reopened and cancelled
			Bill = New();
			Line(Bill, 1, "5001", "100", null, (Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "ProjectCode", "02"); return Ui.Click(f, "SaveButton"); }));
			Grid(Bill).Row = 1;
			// Cancelling the reopened dialog must not clear project 02, which is already on the
			// line.
			Ui.Answer("CancelOperationButton");
			Ui.Raise(((MyInputText)Bill.FindControl("Memo")).myTextBox1.baseTextBox1, "OnDoubleClick");
			Assert.Equal("02", Grid(Bill)[1, "ProjectCode"]);
		}

		[Fact]
		public void LineEditingHelpers()
		{
			Ui.Start();
			VoucherBill Bill = New();
			GridInput g = Grid(Bill);
			Line(Bill, 1, "6401", null, "100");
			// A debit typed on a line that held a credit clears the credit, so both the cell and
			// the credit sum become null.
			Ui.Type(g, 1, "MoneyDR", "50");
			Assert.Null(g[1, "MoneyCR"]);
			Assert.Null(g.GetSumColmnValue("MoneyCR"));
			// Enter on the credit column copies the digest to the next line, F9 copies it down
			g.Col = g.Cols["MoneyCR"].Index;
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			Assert.Equal("测试摘要", g[2, "Digest"]);
			// on the sum row, the grid's last row, there is no next line to fill
			g.Row = g.Rows.Count - 1;
			g.Col = g.Cols["MoneyCR"].Index;
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			// Focus goes back to the grid after the key on the sum row. Row 3 then gets 6001 but
			// no digest, and F9 sent to the bill fills the digest.
			g.Focus();
			Ui.Type(g, 3, "AccCode", "6001");
			g.Row = 3;
			g.Col = g.Cols["Digest"].Index;
			Ui.Raise(Bill, "OnKeyDown", new KeyEventArgs(Keys.F9));
			Assert.Equal("测试摘要", g[3, "Digest"]);
			// Space fills the balancing amount
			g.Col = g.Cols["MoneyCR"].Index;
			// Space on the credit column fills the amount that balances the voucher: a debit of 50
			// against no credit gives 50.
			Ui.Raise(Bill, "OnKeyDown", new KeyEventArgs(Keys.Space));
			Assert.Equal("50", g[3, "MoneyCR"].ToString());
			// deleting a line asks when the Delete option is on
			g.Row = 1;
			// The first Ctrl+Delete is answered No and three lines with data stay (row 1, row 2
			// with its copied digest, row 3); the second is answered Yes and two remain.
			Ui.Answer("No", "Yes");
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Control));
			Assert.Equal(3, g.AvailabilityDataRows);
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Control));
			Assert.Equal(2, g.AvailabilityDataRows);
			Assert.Equal("确实要删除该分录吗？", Last);
		}

		[Fact]
		public void ForeignAmountAndRateFollowTheLine()
		{
			Ui.Start();
			VoucherBill Bill = New();
			GridInput g = Grid(Bill);
			// A foreign amount of 100 fills the debit with 710. Typing 720 then gives a rate of
			// 720 / 100 = 7.2, kept with eight decimals, and the memo names the currency.
			Line(Bill, 1, "100202", null, null, (Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "FMoney", "100"); return Ui.Click(f, "SaveButton"); }));
			Assert.Equal(710m, g[1, "MoneyDR"]);
			Ui.Type(g, 1, "MoneyDR", "720");
			Assert.Equal("7.20000000", g[1, "AccRate"]);
			Assert.Contains("币别：美元", Bill.FindControl("Memo").Text);
			// clearing the rate in the assist dialog leaves the amount as it is
			Ui.Answer((Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "AccRate", ""); return Ui.Click(f, "SaveButton"); }));
			Ui.Raise(((MyInputText)Bill.FindControl("Memo")).myTextBox1.baseTextBox1, "OnDoubleClick");
			// With the rate cleared in the dialog, the rate cell becomes null while the debit
			// stays 720.
			Assert.Null(g[1, "AccRate"]);
			Assert.Equal("720", g[1, "MoneyDR"].ToString());
		}

		[Fact]
		public void OptionsTurnOffTheDeletePrompt()
		{
			Ui.Start();
			VoucherBill Bill = New();
			Line(Bill, 1, "6401", "100", null);
			// The options dialog turns Delete off before its Save, so Ctrl+Delete then removes row
			// 1 with no confirmation, and nothing is logged.
			Ui.Answer((Func<Form, bool>)(f => { Ui.Set((FrmBase)f, "Delete", false); return Ui.Click(f, "SaveButton"); }));
			Ui.Press(Bill, "OptionButton");
			Grid(Bill).Row = 1;
			Ui.Raise(Grid(Bill), "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Control));
			Assert.Equal(0, Grid(Bill).AvailabilityDataRows);
			Assert.Empty(Ui.Messages);
		}

		[Fact]
		public void BankReconciledLinesCannotBeDeletedOrHaveLinesInsertedBefore()
		{
			Ui.Start();
			// Voucher 5 holds a bank-reconciled line. In update state, Ctrl+Delete and Insert on
			// row 1 are both refused, each message closed by one queued OK, and both lines stay.
			VoucherBill Bill = Open("5");
			Ui.Press(Bill, "UpdateButton");
			GridInput g = Grid(Bill);
			g.Row = 1;
			Ui.Answer("OK", "OK");
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Control));
			Assert.Equal("该分录已经参与银行对帐,不能删除！", Last);
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Insert));
			Assert.Equal("其后存在已经参与银行对帐的分录,不能插入！", Last);
			Assert.Equal(2, g.AvailabilityDataRows);
		}

		[Fact]
		public void ModifyAndSave()
		{
			Ui.Start();
			VoucherBill Bill = Open("6");
			// Update moves to state 1. Save returns to state 2, shows the current user as modifier
			// and stores the new digest.
			Ui.Press(Bill, "UpdateButton");
			Assert.Equal(1, Bill.OperationState);
			Ui.Type(Grid(Bill), 1, "Digest", "改后摘要");
			Ui.Press(Bill, "SaveButton");
			Assert.Equal(2, Bill.OperationState);
			Assert.Equal("系统管理员", Bill.FindControl("ModifierName").Text);
			Assert.Equal("改后摘要", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "6").Tables["BillSubDataTable"].Rows[0]["Digest"]);
		}

		[Theory]
		[InlineData("1", "UpdateButton", "该单据已审核,不能修改！")]
		[InlineData("4", "UpdateButton", "该单据已标错,不能修改！")]
		[InlineData("3", "UpdateButton", "该凭证出纳已签字,不能修改！")]
		[InlineData("1", "DelButton", "该单据已审核,不能删除！")]
		[InlineData("2", "DelButton", "非本人凭证,不能删除！")]
		[InlineData("4", "DelButton", "该单据已标错,不能删除！")]
		[InlineData("1", "CashierButton", "该凭证已经审核，不需出纳签字！")]
		[InlineData("1", "AbandonCheckButton", "非本人审核凭证,不能弃审！")]
		[InlineData("5", "CheckButton", "制单审核不能为同一人！")]
		public void RefusedOperations(string VoucherMainID, string Button, string Message)
		{
			Ui.Start();
			// In each case the state of the stored voucher makes that button refuse; the OK closes
			// the message and the bill stays in browse state 2.
			VoucherBill Bill = Open(VoucherMainID);
			Ui.Answer("OK");
			Ui.Press(Bill, Button);
			Assert.Equal(Message, Last);
			Assert.Equal(2, Bill.OperationState);
		}

		[Fact]
		public void DeleteAsksAndDeletes()
		{
			Ui.Start();
			VoucherBill Bill = Open("6");
			// Yes confirms the delete. The form clears its ID, and the service then reports the
			// voucher through an Exception table instead of its data.
			Ui.Answer("Yes");
			Ui.Press(Bill, "DelButton");
			Assert.Equal("请确认是否删除该单据？", Last);
			Assert.Equal("", Bill.FindControl("VoucherMainID").Text);
			Assert.Equal("凭证不存在！", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "6").Tables["Exception"].Rows[0]["Message"]);
		}

		[Fact]
		public void QuitGoesBackToTheSavedVoucher()
		{
			Ui.Start();
			VoucherBill Bill = Open("6");
			Ui.Press(Bill, "UpdateButton");
			Ui.Type(Grid(Bill), 1, "Digest", "未保存");
			// Quit discards the unsaved digest, reloads the stored one and returns to browse
			// state.
			Ui.Press(Bill, "QuitButton");
			Assert.Equal(2, Bill.OperationState);
			Assert.Equal("研发领用商品", Grid(Bill)[1, "Digest"]);
		}

		[Fact]
		public void CheckWithTheNextOptionAndAbandonCheckByTheChecker()
		{
			Ui.Start("li");
			VoucherBill Bill = new VoucherBill();
			// QueryData is the list of 记 vouchers that the row buttons move through. With Check
			// turned on in the options, checking voucher 2 moves the bill on to voucher 3, and
			// TopRowButton steps back to 2.
			Bill.QueryData = Ui.Call("Cwzz_VoucherQc_Query", "VouchClassCode", "记").Tables["ReturnTable"];
			Bill.VoucherMainID = "2";
			Bill.OperationState = 2;
			Ui.Show(Bill);
			Ui.Answer((Func<Form, bool>)(f => { Ui.Set((FrmBase)f, "Check", true); return Ui.Click(f, "SaveButton"); }));
			Ui.Press(Bill, "OptionButton");
			Ui.Press(Bill, "CheckButton");
			Assert.Equal("3", Bill.FindControl("VoucherMainID").Text);
			Assert.Equal("li", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "2").Tables["BillMainDataTable"].Rows[0]["Checker"]);
			Ui.Press(Bill, "TopRowButton");
			Assert.Equal("李审核", Bill.FindControl("CheckerName").Text);
			// The checker abandons the check: the shown name is cleared and the stored Checker
			// becomes DBNull.
			Ui.Press(Bill, "AbandonCheckButton");
			Assert.Equal("", Bill.FindControl("CheckerName").Text);
			Assert.Equal(DBNull.Value, Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "2").Tables["BillMainDataTable"].Rows[0]["Checker"]);
		}

		[Fact]
		public void ErrorMarkAndCashierSignToggle()
		{
			Ui.Start();
			VoucherBill Bill = Open("2");
			// Each of these buttons toggles. The first press sets the error mark (stored as
			// "True") or the cashier signature, and the second press clears it.
			Ui.Press(Bill, "ErrorButton");
			Assert.True(Bill.FindControl("ErrorFlag").Visible);
			Assert.Equal("True", Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "2").Tables["BillMainDataTable"].Rows[0]["ErrorFlag"]);
			Ui.Press(Bill, "ErrorButton");
			Assert.False(Bill.FindControl("ErrorFlag").Visible);
			Ui.Press(Bill, "CashierButton");
			Assert.Equal("系统管理员", Bill.FindControl("CasherName").Text);
			Ui.Press(Bill, "CashierButton");
			Assert.Equal("", Bill.FindControl("Casher").Text);
		}

		[Fact]
		public void CashFlowItemsAreAllocatedToTheCashLines()
		{
			Ui.Start();
			VoucherBill Bill = Open("1");
			// In the cash flow dialog, row 2 of its grid takes item 03. The queued OK closes the
			// save message, and HasCash then returns that item for voucher 1.
			Ui.Answer((Func<Form, bool>)(f => { Ui.Type(Grid((FrmBase)f), 2, "CashItemCode", "03"); return Ui.Click(f, "SaveButton"); }), "OK");
			Ui.Press(Bill, "CashButton");
			Assert.Equal("保存完毕！", Last);
			DataTable Cash = Ui.Call("Cwzz_Voucher_HasCash", "VoucherMainID", "1").Tables["HasCashTable"];
			Assert.Equal("03", Cash.Rows[0]["CashItemCode"]);
		}

		[Fact]
		public void BalanceShowsTheLineAccountByPeriod()
		{
			Ui.Start();
			VoucherBill Bill = Open("5");
			// The balance form opens for row 2's account in the voucher's period 2026.1, with the
			// line's customer as the assist item and one data row; the answer reads the form and
			// then closes it.
			Grid(Bill).Row = 2;
			string Period = null, Assist = null;
			int Rows = 0;
			Ui.Answer((Func<Form, bool>)(f =>
			{
				VoucherBalance b = (VoucherBalance)f;
				Period = b.FindControl("lblKjQj").Text;
				Assist = b.FindControl("lblAssist").Text;
				Rows = Grid(b).AvailabilityDataRows;
				f.Close();
				return true;
			}));
			Ui.Press(Bill, "BalanceButton");
			Assert.Equal("2026.1", Period);
			Assert.Equal("客户：北京华联商贸有限公司", Assist);
			Assert.Equal(1, Rows);
		}

		[Fact]
		public void RelatedBillOpensTheChosenVoucher()
		{
			Ui.Start();
			VoucherBill Bill = Open("5");
			Ui.Press(Bill, "AddButton");
			Ui.Press(Bill, "QuitButton");
			Ui.Answer((Func<Form, bool>)(f =>
			{
				// The first voucher in the related list is selected and confirmed; it opens as a
				// second VoucherBill, found among the open forms, showing voucher 2 in browse
				// state.
				ListView List = (ListView)f.Controls.Find("VoucherBill", true)[0];
				List.Items[0].Selected = true;
				Ui.Click(f, "OkButton");
				f.Close();
				return true;
			}));
			Ui.Press(Bill, "BillButton");
			VoucherBill Related = null;
			foreach (Form f in Application.OpenForms)
				if (f is VoucherBill && f != Bill) Related = (VoucherBill)f;
			Assert.Equal("2", Related.FindControl("VoucherMainID").Text);
			Assert.Equal(2, Related.OperationState);
			Related.Close();
		}

		[Fact]
		public void CommonVoucherIsLoadedInAddStateAndSavedInBrowseState()
		{
			Ui.Start();
			// company 02's voucher 8 saved as a common voucher
			VoucherBill Bill = Open("8");
			Ui.Answer((Func<Form, bool>)(f =>
			{
				Ui.Type((FrmBase)f, "CommonVoucherCode", "02");
				Ui.Type((FrmBase)f, "CommonVoucherName", "分公司提现");
				return Ui.Click(f, "SaveButton");
			}), "OK");
			// The edit dialog stores voucher 8 as common voucher 02, so the common voucher table
			// now holds two entries.
			Ui.Press(Bill, "CommonVoucherButton");
			Assert.Equal("保存完毕！", Last);
			Assert.Equal(2, Ui.Call("Cwzz_CommonVoucher_Query").Tables["ReturnTable"].Rows.Count);
			// company 01 chooses among its own only
			Bill = New();
			int Listed = 0;
			Ui.Answer((Func<Form, bool>)(f =>
			{
				C1.Win.C1FlexGrid.C1FlexGrid List = (C1.Win.C1FlexGrid.C1FlexGrid)Ui.Field(f, "gridQuery1");
				// Listed counts the chooser grid's non-fixed rows, only this company's single
				// entry. Double-clicking row 1 loads its two lines into the new bill, with a total
				// of 1000 in words.
				Listed = List.Rows.Count - List.Rows.Fixed;
				List.Row = 1;
				Ui.Raise(List, "OnDoubleClick");
				return true;
			}));
			Ui.Press(Bill, "CommonVoucherButton");
			Assert.Equal(1, Listed);
			Assert.Equal(2, Grid(Bill).AvailabilityDataRows);
			Assert.Equal("1001", Grid(Bill)[1, "AccCode"]);
			Assert.Equal("壹仟元整", Grid(Bill).GetSumColmnValue("AccName"));
		}

		[Fact]
		public void LedgerDetailOfTheLineAccount()
		{
			Ui.Start();
			VoucherBill Bill = Open("2");
			// The detail list is found among the open forms by its name; its condition names row
			// 1's account 100201, and its first row is the opening balance.
			Grid(Bill).Row = 1;
			Ui.Press(Bill, "DetailButton");
			FrmList Detail = null;
			foreach (Form f in Application.OpenForms)
				if (f.Name == "Cwzz_AccDetailList") Detail = (FrmList)f;
			Assert.Contains("100201", Detail.FindControl("QueryCondition").Text);
			Assert.Equal("期初余额", Detail.QueryReturnTable.Rows[0]["Digest"]);
			Detail.Close();
		}

		[Fact]
		public void PagingThroughTheListsVouchers()
		{
			Ui.Start();
			VoucherBill Bill = new VoucherBill();
			Bill.QueryData = Ui.Call("Cwzz_VoucherQc_Query", "VouchClassCode", "记").Tables["ReturnTable"];
			Bill.VoucherMainID = "3";
			Bill.OperationState = 2;
			// Starting at 3, the buttons show 4, 5, then 5 again (Down at the end stays), 1
			// (Head), then 1 again (Top from the first stays).
			Ui.Show(Bill);
			string Seen = "";
			foreach (string Button in new[] { "DownRowButton", "EndRowButton", "DownRowButton", "HeadRowButton", "TopRowButton" })
			{
				Ui.Press(Bill, Button);
				Seen += Bill.FindControl("VoucherMainID").Text;
			}
			Assert.Equal("45511", Seen);
		}

		[Fact]
		public void PrintAndPreviewWithTheChosenModelAndTheSummaryOption()
		{
			Ui.Start();
			VoucherBill Bill = Open("2");
			int Pages = 0;
			Ui.Answer((Func<Form, bool>)(f => { Pages = Ui.Pages(f); f.Close(); return true; }));
			Ui.Press(Bill, "PrivButton");
			// Preview of voucher 2 comes to one page.
			Assert.Equal(1, Pages);
			// the foreign-currency model prints other columns than the amount model
			string Amount = Ui.Printed(() => Ui.Press(Bill, "PrinButton"))[0];
			Ui.Set(Bill, "PrintModel", "外币数量格式");
			Assert.NotEqual(Amount, Ui.Printed(() => Ui.Press(Bill, "PrinButton"))[0]);
			// with Total on, two lines of one account print as the one line they add up to
			Ui.Set(Bill, "PrintModel", "金额格式");
			Ui.Answer((Func<Form, bool>)(f => { Ui.Set((FrmBase)f, "Total", true); return Ui.Click(f, "SaveButton"); }));
			Ui.Press(Bill, "OptionButton");
			// Total is printed while the two credit lines share one account, then compared with
			// the printout after Combine has merged them into one line.
			ShareAccount(Bill);
			string Total = Ui.Printed(() => Ui.Press(Bill, "PrinButton"))[0];
			Combine(Bill);
			Assert.Equal(Ui.Printed(() => Ui.Press(Bill, "PrinButton"))[0], Total);
		}

		[Fact]
		public void MemoShowsTheSelectedLinesAssistItems()
		{
			Ui.Start();
			VoucherBill Bill = Open("6");
			GridInput g = Grid(Bill);
			Assert.Equal("研发项目：智能终端研发", Bill.FindControl("Memo").Text);
			// Each Down moves the selection one line and the memo follows it; the third line shows
			// quantity, unit and price.
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Down));
			Ui.Raise(g, "OnKeyDown", new KeyEventArgs(Keys.Down));
			Assert.Equal("数量：30 件 || 单价：80", Bill.FindControl("Memo").Text);
		}

		[Fact]
		public void HelpExitAndRights()
		{
			// This user lacks the rights: both Check and F4 are refused with a message containing
			// 没有, and the stored Checker stays DBNull.
			Ui.Start("zhang");
			VoucherBill Bill = Open("2");
			Ui.Answer("OK");
			Ui.Press(Bill, "CheckButton");
			Assert.Contains("没有", Last);
			Ui.Answer("OK");
			Ui.Raise(Bill, "OnKeyDown", new KeyEventArgs(Keys.F4));
			Assert.Contains("没有", Last);
			Assert.Equal(DBNull.Value, Ui.Call("Cwzz_Voucher_QueryOne", "VoucherMainID", "2").Tables["BillMainDataTable"].Rows[0]["Checker"]);
			int Items = 0;
			Ui.Answer((Func<Form, bool>)(f => { Items = ((ListView)f.Controls[0]).Items.Count; f.Close(); return true; }));
			Ui.Press(Bill, "SysHelpButton");
			// Help lists 23 items, and F10 closes and disposes the bill.
			Assert.Equal(23, Items);
			Ui.Raise(Bill, "OnKeyDown", new KeyEventArgs(Keys.F10));
			Assert.True(Bill.IsDisposed);
		}
	}
}
