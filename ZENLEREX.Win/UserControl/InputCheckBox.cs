using System.Windows.Forms;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 复选框输入，数据中取值 "1"/"0"。
	/// </summary>
	public class InputCheckBox : CheckBox
	{
	}
}
