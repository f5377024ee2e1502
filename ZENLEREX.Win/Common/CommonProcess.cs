using System;
using System.Data;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公用处理：标题栏条件显示、窗体数据、打印。
	/// </summary>
	public class CommonProcess
	{
		private bool _Print = true;
		private DataSet _PrintDataSource;

		//在标题栏的标签上显示文字
		public void BrowseData(Control TitleBar, string LabelName, string Text)
		{
			Control Label = CommonFunction.FindControl(TitleBar, LabelName);
			if (Label != null) Label.Text = Text;
		}

		//窗体数据：TableName 表为输入控件一行；单据加 BillSubDataTable，列表加 BaseSetDataTable
		public DataSet GetData(Form Form, string TableName)
		{
			DataSet FormData = new DataSet();
			FrmBase Base = (FrmBase)Form;
			FormData.Tables.Add(Base.InputDataTable(TableName));
			if (Form is FrmBill)
				FormData.Tables.Add(((FrmBill)Form).GetBillData.Tables["BillSubDataTable"].Copy());
			C1FlexGrid Grid = Base.FindControl("gridQuery1") as C1FlexGrid;
			if (Form is FrmList && Grid != null)
			{
				DataTable Table = FormData.Tables.Add("BaseSetDataTable");
				for (int c = 0; c < Grid.Cols.Count; c++) Table.Columns.Add(Grid.Cols[c].Name, typeof(object));
				for (int r = Grid.Rows.Fixed; r < Grid.Rows.Count; r++)
				{
					DataRow dr = Table.Rows.Add();
					for (int c = 0; c < Grid.Cols.Count; c++)
						if (Grid[r, c] != null) dr[c] = Grid[r, c];
				}
			}
			return FormData;
		}

		public bool Print
		{
			get { return _Print; }
			set { _Print = value; }
		}

		public DataSet PrintDataSource
		{
			get { return _PrintDataSource; }
			set { _PrintDataSource = value; }
		}

		public void ShowPrint(string FormatName, Form Form, Control Grid, bool Preview, bool IsBill)
		{
			throw new NotImplementedException();
		}
	}
}
