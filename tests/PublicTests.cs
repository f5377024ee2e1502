/*
 * Exercises members that other modules call directly: the bill opened over automatic transfer temp
 * vouchers, ShowAssistWindow on another form's grid, ChangeMoneyToChinese, the item combination
 * assistant and the common voucher edit form. As in the other test classes, each test starts Ui
 * and queues the dialog answers before the call that shows the dialog.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Cwzz;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	// Jobs 31-35: what other modules call.
	public class PublicTests
	{
		[Fact]
		public void AutoTransferSavesEditsAndGeneratesEachTempVoucherOnce()
		{
			Ui.Start();
			// The (1, 1) constructor opens the temp vouchers of operation 1 with Save labelled 生成.
			// Edits are stored on moving away, and Save generates voucher 9 from 101 and moves to
			// 102.
			VoucherBill Bill = Ui.Show(new VoucherBill(1, 1));
			Assert.Equal("生成", ((ToolBarButton)Ui.Field(Bill, "SaveButton")).Text);
			Assert.Equal("101", Bill.FindControl("VoucherMainID").Text);
			Ui.Press(Bill, "DownRowButton");
			Ui.Type(BillTests.Grid(Bill), 1, "Digest", "结转费用");
			Ui.Press(Bill, "HeadRowButton");
			Assert.Equal("结转费用", Ui.Call("Cwzz_Voucher_QueryOneTemp", "VoucherMainID", "102").Tables["BillSubDataTable"].Rows[0]["Digest"]);
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("102", Bill.FindControl("VoucherMainID").Text);
			Assert.Equal("9", Ui.Call("Cwzz_Voucher_QueryExecuteResult", "OperationNo", "1").Tables["ReturnTable"].Rows[0]["VouchId"].ToString());
			Ui.Press(Bill, "HeadRowButton");
			Assert.True(Bill.FindControl("Created").Visible);
			Assert.Equal("0001", Bill.FindControl("VoucherCode").Text);
			Ui.Answer("OK");
			// A temp voucher that has already been generated is refused a second time.
			Ui.Press(Bill, "SaveButton");
			Assert.Equal("不能重复生成凭证！", Ui.Messages[Ui.Messages.Count - 1]);
			// With one temp voucher left, closing asks first: No keeps the form open, and the
			// second close, answered Yes, disposes it.
			Ui.Answer("No", "Yes");
			Bill.Close();
			Assert.Equal("已结转 1 张,未结转 1 张,请确认是否退出？", Ui.Messages[Ui.Messages.Count - 1]);
			Assert.False(Bill.IsDisposed);
			Bill.Close();
			Assert.True(Bill.IsDisposed);
		}

		[Fact]
		public void AssistWindowOnAnotherFormsGrid()
		{
			Ui.Start();
			VoucherBill Other = BillTests.New();
			GridInput Grid = BillTests.Grid(Other);
			Ui.Answer("CancelOperationButton");
			Ui.Type(Grid, 1, "AccCode", "1122");
			Ui.Answer("OK");
			// ShowAssistWindow returns -1 when the dialog is cancelled on a line that needs assist
			// data, and 1 when a customer is chosen or is already on the line.
			Assert.Equal(-1, new VoucherBill().ShowAssistWindow(Grid, 1, 1, 0, 0, "01"));
			Assert.Equal("第1行辅助核算数据不能为空！", Ui.Messages[Ui.Messages.Count - 1]);
			Ui.Answer((Func<Form, bool>)(f => { Ui.Type((FrmBase)f, "CusCode", "003"); return Ui.Click(f, "SaveButton"); }));
			Assert.Equal(1, new VoucherBill().ShowAssistWindow(Grid, 1, 0, 1, 0, "01"));
			Assert.Equal("广州南方贸易公司", Grid[1, "CusName"]);
			Assert.Equal(1, new VoucherBill().ShowAssistWindow(Grid, 1, 1, 0, 0, "01"));
		}

		[Theory]
		[InlineData("7100", "柒仟壹佰元整")]
		[InlineData("1001", "壹仟零壹元整")]
		[InlineData("0.5", "伍角整")]
		[InlineData("10.05", "壹拾元零伍分")]
		[InlineData("100.50", "壹佰元伍角整")]
		[InlineData("123456789.12", "壹亿贰仟叁佰肆拾伍万陆仟柒佰捌拾玖元壹角贰分")]
		[InlineData("0", "")]
		public void AmountInWords(string Amount, string Words)
		{
			Ui.Start();
			// Zero gives an empty string; 1001 and 10.05 write a single 零 for the zero digits they
			// skip.
			Assert.Equal(Words, new VoucherBill().ChangeMoneyToChinese(decimal.Parse(Amount)));
		}

		[Fact]
		public void ItemCombinationIsFoundOrCreated()
		{
			Ui.Start();
			DataTable Items = new DataTable();
			// AssistData rows describe the dialog's fields by Code, Name, Value, Flag and
			// Relation. Combination 1 shows item 001, and choosing 002 yields combination ID 2.
			foreach (string c in new[] { "Code", "Name", "Value", "Flag", "Relation" }) Items.Columns.Add(c);
			Items.Rows.Add("ItemCodeSort1", "", "01", "2", "");
			Items.Rows.Add("ItemCode1", "研发项目", "", "0", "ItemCode1Name");
			Items.Rows.Add("ItemCode1Name", "", "", "1", "");
			VoucherItemAssistant Item = new VoucherItemAssistant { AssistData = Items, ItemCombID = "1" };
			string Shown = null;
			Ui.Answer((Func<Form, bool>)(f =>
			{
				Shown = ((FrmBase)f).FindControl("ItemCode1").Text;
				Ui.Type((FrmBase)f, "ItemCode1", "002");
				return Ui.Click(f, "SaveButton");
			}));
			Item.ShowDialog();
			Assert.Equal("001", Shown);
			Assert.True(Item.ResultOK);
			Assert.Equal("2", Item.ItemCombID);
		}

		[Fact]
		public void CommonVoucherEditUpdatesOrOnlyShows()
		{
			Ui.Start();
			Cwzz_CommonVoucherEdit Edit = new Cwzz_CommonVoucherEdit { VoucherMainID = "6" };
			// In state 1 the edit form saves the name to voucher 6's common entry; in state 2 its
			// Save button is disabled.
			Edit.OperationState = 1;
			Ui.Answer((Func<Form, bool>)(f =>
			{
				Assert.Equal("6", ((FrmBase)f).FindControl("VoucherMainID").Text);
				Ui.Type((FrmBase)f, "CommonVoucherCode", "01");
				Ui.Type((FrmBase)f, "CommonVoucherName", "领用商品");
				return Ui.Click(f, "SaveButton");
			}), "OK");
			Edit.ShowDialog();
			Assert.Equal("保存完毕！", Ui.Messages[Ui.Messages.Count - 1]);
			Assert.Equal("领用商品", Ui.Call("Cwzz_CommonVoucher_Query").Tables["ReturnTable"].Rows[0]["CommonVoucherName"]);
			Edit = new Cwzz_CommonVoucherEdit { VoucherMainID = "6" };
			Edit.OperationState = 2;
			Assert.False(((Button)Ui.Field(Edit, "SaveButton")).Enabled);
		}
	}
}
