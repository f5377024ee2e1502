/*
 * Shows auxiliary-accounting input fields for one voucher line and writes the entered values back
 * into the caller's table. The caller sets AssistData, VoucherOptionData and AllAssistItem before
 * showing the form. On load, ArrangeControls hides every field named in AllAssistItem, then shows
 * and stacks only the rows of AssistData flagged 0 or 3. FillAssistData then copies each row's
 * Value into its field. Saving validates the input, writes each field back into the same rows,
 * sets ResultOK and closes, so the caller reads both the flag and the changed table.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// VoucherAssistant 凭证辅助核算窗体的摘要说明。
	/// </summary>
	public class VoucherAssistant : FrmCommonlyInput
	{
		/// <summary>
		/// Rows carry Code, Name, Flag, Relation and Value. Code and Relation name controls on this
		/// form, and the rows are changed in place on save.
		/// </summary>
		private DataTable _AssistData;
		private DataTable _VoucherOptionData;
		/// <summary>
		/// Each key names a field control, and each value names a linked control or is empty. The
		/// order of the keys gives the layout slots.
		/// </summary>
		private NameValueCollection _AllAssistItem;
		/// <summary>
		/// Stays false unless saving succeeds, so any other close reads as cancelled.
		/// </summary>
		private bool _ResultOK = false;
		private System.ComponentModel.Container components = null;

		public VoucherAssistant()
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

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.CancelOperationButton.Location = new System.Drawing.Point(339, 14);
			this.CancelOperationButton.Name = "CancelOperationButton";
			this.CancelOperationButton.Click += new System.EventHandler(this.CancelOperationButton_Click);
			this.SaveButton.Location = new System.Drawing.Point(257, 14);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Text = "确定(&O)";
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(410, 271);
			this.InputControlsStylesCode = "Cwzz_VoucherAssistant";
			this.Name = "VoucherAssistant";
			this.Text = "凭证--辅助核算窗体";
			this.Load += new System.EventHandler(this.VoucherAssistant_Load);
		}
		#endregion

		#region 定义属性

		[Description("设置辅助数据")]
		[Category("新增")]
		public DataTable AssistData
		{
			get
			{
				return _AssistData;
			}
			set
			{
				_AssistData = value;
			}
		}

		[Category("新增")]
		[Description("是否单击确定按钮")]
		public bool ResultOK
		{
			get
			{
				return _ResultOK;
			}
		}

		[Description("设置凭证选项数据参数")]
		[Category("新增")]
		public DataTable VoucherOptionData
		{
			get
			{
				return _VoucherOptionData;
			}
			set
			{
				_VoucherOptionData = value;
			}
		}

		[Description("设置所有辅助核算项目")]
		[Category("新增")]
		public NameValueCollection AllAssistItem
		{
			get
			{
				return _AllAssistItem;
			}
			set
			{
				_AllAssistItem = value;
			}
		}

		#endregion

		#region 窗体代码

		private void GetDisplayItem()
		{
			ArrangeControls(_AllAssistItem);//控件隐藏及大小设置
			FillAssistData();//辅助数据加载
		}

		private void ArrangeControls(NameValueCollection All)
		{
			// One saved Top per entry of All, by position. The shown fields fill these slots in
			// order, which closes the gaps left by hidden ones.
			int [] ControlLocationTop = new int[50];			//记录所有辅助项目的top值
			int FormHeight = this.Height;						//记录原窗体高度
			int TabIndexOrder = 0;
			int i;
			
			//对所有数据进行隐藏设置
			for(i=0;i<All.Count;i++)
			{
				MyInputText myObject=(MyInputText)FindControl(All.GetKey(i));

				ControlLocationTop[i] = myObject.Top;				//记录原top值
				myObject.ShowValidityMessage=false;					//验证关
				myObject.Visible = false;							//关闭显示
				
				// A non-empty value names a companion control that is hidden along with its key.
				if(All.Get(i)!="")				//对关联项目的设置
				{
					MyInputText myObject2=(MyInputText)FindControl(All.Get(i));
					myObject2.Visible = false;
				}
			}

			//控件大小调整及显示，已经确定按钮和取消按钮的位置
			int MyDefaultLeft = ((MyInputText)FindControl(All.GetKey(0))).Left;
			int Mylabel1Left = ((MyInputText)FindControl(All.GetKey(0))).myTextBox1.Left;
			int lastTop=0;
			string lastCode = string.Empty;
            // iDisplay counts shown fields and picks the next slot. j counts every row, so focus
            // goes to the first row only when it is shown.
            int iDisplay = 0 , j = 0;

			foreach(DataRow MyDataRow in _AssistData.Rows)
			{
				if(MyDataRow["Flag"].ToString().Trim()=="0" || MyDataRow["Flag"].ToString().Trim()=="3")
				{	
					MyInputText myObject=(MyInputText)FindControl(MyDataRow["Code"].ToString().Trim());
					if(iDisplay==0 && j == 0)myObject.Focus();
					myObject.Visible = true;
					myObject.ShowValidityMessage = true;
					// A flag-3 field keeps validation only when the account setting
					// Cwzz_ProjectNotNull is "1".
					if(MyDataRow["Flag"].ToString().Trim()=="3" && StaticVariable.GetAccInformation("Cwzz_ProjectNotNull").ToString().Trim()!="1")
						myObject.ShowValidityMessage = false;
					// For example, with slots at 10, 40 and 70 and only the first and third rows
					// shown, those rows land at 10 and 40.
					myObject.Top = ControlLocationTop[iDisplay];
					// Read-only fields get no tab position.
					if(myObject.ReadOnly==false)
						myObject.TabIndex=TabIndexOrder++;
					if(MyDataRow["Name"].ToString().Trim()!="")
						myObject.LabelText=MyDataRow["Name"].ToString().Trim();

					lastTop=myObject.Top;
					lastCode = MyDataRow["Relation"].ToString().Trim();
					if(lastCode!="")
					{	
						// The related control is shown on the same row as its field.
						MyInputText myObject2=(MyInputText)FindControl(lastCode);
						myObject2.Visible = true;
						myObject2.Top = myObject.Top;
					}

					iDisplay++;
				}

				j++;
			}
						
			// Buttons go 35 below the last shown field, and the form height is 100 below it. For
			// example, lastTop 40 puts the buttons at 75 and gives a height of 140.
			SaveButton.Top=lastTop+35;
			SaveButton.TabIndex = TabIndexOrder;
			
			CancelOperationButton.Top=lastTop+35;
			this.Height=lastTop+100;//窗体高度的确认
			// Moves the form down by half the height it lost, keeping its centre. Shrinking from
			// 300 to 140 moves it 80 down.
			this.Top  = this.Top + (FormHeight-this.Height)/2;

			//设置取消按钮的属性
			FindControl("CancelOperationButton").TabStop = false;
			this.Refresh();
		}

		private void FillAssistData()
		{
			foreach(DataRow MyDataRow in _AssistData.Rows)
			{
				MyInputText myObject=(MyInputText)FindControl(MyDataRow["Code"].ToString().Trim());
				myObject.TextBoxText=MyDataRow["Value"].ToString().Trim();				
			}
		}

		private void GetAssistData()
		{
			foreach(DataRow MyDataRow in _AssistData.Rows)
			{
				string lastCode = MyDataRow["Code"].ToString().Trim();
				MyInputText myObject=(MyInputText)FindControl(lastCode);

				// Every row is written back, hidden ones included, so hidden fields return the
				// value FillAssistData put there.
				MyDataRow["Value"]=myObject.TextBoxText.Trim();				
			}
		}

		private bool SaveOperation()
		{
			// Returns false without writing anything when the base validation fails.
			if(CommonlyInputDataValidity()==false)
				return false;
			else
			{
				// When Account is "1" and the Quantity field is shown and not empty, its text is
				// parsed as a double before the write-back.
				if(_VoucherOptionData.Rows[0]["Account"].ToString().Trim()=="1")
				{
					MyInputText myObject=(MyInputText)FindControl("Quantity");
					if(myObject.Visible)
						if(myObject.TextBoxText.Trim()!="")
						{
							double Quantity1=double.Parse(myObject.TextBoxText.Trim());
						}
				}
				GetAssistData();

				return true;
			}
		}

		#endregion

		#region 消息捕捉事件
		private void VoucherAssistant_Load(object sender, System.EventArgs e)
		{
			GetDisplayItem();
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			if(SaveOperation())
			{
				_ResultOK = true;
				this.Close();
			}
		}

		private void CancelOperationButton_Click(object sender, System.EventArgs e)
		{
			_ResultOK = false;
			this.Close();
		}
		#endregion
	}
}
