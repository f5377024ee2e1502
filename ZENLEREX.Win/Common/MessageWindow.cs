/*
 * A single place for user messages; it passes straight to MessageBox.Show and returns the button
 * pressed.
 */
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统消息窗口。
	/// </summary>
	public class MessageWindow
	{
		public static DialogResult Show(string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon)
		{
			return MessageBox.Show(Text, Caption, Buttons, Icon);
		}
	}
}
