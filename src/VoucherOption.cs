/*
 * A dialog of voucher option check boxes. The caller puts a one-row table into ReturnOptionData
 * before showing it, and Load ticks the boxes from it. On OK, the validated control data replaces
 * ReturnOptionData, while Cancel leaves it unchanged.
 */
using System;
using System.ComponentModel;
using System.Data;
using ZENLEREX.Win.Common;
namespace ZENLEREX.Client.Cwzz
{
	public class VoucherOption : ZENLEREX.Win.Frm.FrmCommonlyInput
	{
		private System.Data.DataTable _ReturnOptionData;
		private System.ComponentModel.Container components = null;

		public VoucherOption()
		{
			InitializeComponent();		
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.CancelOperationButton.Location = new System.Drawing.Point(312, 14);
			this.CancelOperationButton.Name = "CancelOperationButton";
			this.CancelOperationButton.Click += new System.EventHandler(this.CancelOperationButton_Click);
			this.SaveButton.Location = new System.Drawing.Point(230, 14);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(410, 271);
			InputControlsStylesCode = "Cwzz_VoucherOption";
			this.Name = "VoucherOption";
			this.Text = "凭证--选项窗体";
			this.Load += new System.EventHandler(this.VoucherOption_Load);

		}

		//返回选项数据
		[Category("新增"),Description("返回凭证选项参数")]
		public System.Data.DataTable ReturnOptionData
		{
			set{_ReturnOptionData=value;}
			get{return _ReturnOptionData;}
		}

		//设置初始化参数
		public void SetInitParameter(DataTable InitTable)
		{
			// Each column name must match an InputCheckBox on the form. Only row 0 is read, and a
			// value of 1 ticks the box while any other integer clears it.
			for (int i=0;i<InitTable.Columns.Count;i++)
			{
				ZENLEREX.Win.UserControl.InputCheckBox tx=(ZENLEREX.Win.UserControl.InputCheckBox)FindControl(InitTable.Columns[i].ColumnName.Trim());
				int b =int.Parse(InitTable.Rows[0][i].ToString().Trim());
				tx.Checked=b==1;
			}
		}

		private bool SaveOperation()
		{
			//首先通过设置控件合法性验证公用接口判断控件是否通过验证
			if (CommonlyInputDataValidity()==false)
				return false;

			//获取设置的属性基本信息数据
			AccessDataSet myds=new AccessDataSet();
			DataSet myDataSet=myds.CreatInDataSet("Query");
			CommonlyInputGetData(myDataSet);
			// The caller's table is replaced only after validation passes, and the new table is
			// whichever table CommonlyInputGetData wrote under MainTableName.
			_ReturnOptionData=myDataSet.Tables[MainTableName];
			return true;
		}

		#region 事件过程
		//窗体装载
		private void VoucherOption_Load(object sender, System.EventArgs e)
		{
			SetInitParameter(_ReturnOptionData);
		}

		//保存按钮单击事件
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			if (SaveOperation()==true)
				this.Close();
		}

		//取消按钮单击事件
		private void CancelOperationButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
		
	}
}
