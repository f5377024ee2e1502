using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Cwzz;

namespace ZENLEREX.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void ListOpens()
		{
			Ui.Start();
			Cwzz_VoucherList List = Ui.Show(new Cwzz_VoucherList());
			Ui.Answer((System.Func<Form, bool>)(f => { f.GetType().GetMethod("CreateQueryConditionString").Invoke(f, null); f.Close(); return true; }));
			Ui.Press(List, "QueryButton");
			Assert.True(List.QueryReturnTable.Rows.Count > 0);
			List.Close();
		}
	}
}
