namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 窗体操作状态；CheckAll/AbandonAll 作为全审/全弃的服务器选项。
	/// </summary>
	public enum Operation
	{
		AddRow = 0,
		CopyRow = 0,
		BrowseRow = 2,
		CheckAll = 3,
		AbandonAll = 4
	}
}
