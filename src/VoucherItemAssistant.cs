/*
 * A dialog for entering the auxiliary accounting items of a voucher line. The caller sets
 * AssistData and optionally ItemCombID before the form loads. On load, a non-empty ID is sent to
 * the web service, and the item codes and names it returns are written into the matching
 * AssistData rows. The rows are then laid out and copied into the input controls. On OK, the
 * values of all twenty controls go back to the service, and the combination ID it returns is kept
 * in ItemCombID, with ResultOK set to true.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;
namespace ZENLEREX.Client.Cwzz
{
	public class VoucherItemAssistant : ZENLEREX.Win.Frm.FrmCommonlyInput
	{
		/// <summary>
		/// Maps each of the ten code controls to its companion name control. ArrangeControls
		/// depends on the order they are added here, because the original Top of each key becomes a
		/// layout slot.
		/// </summary>
		private NameValueCollection AllAssistItem;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Rows are read through their Code, Name, Value, Flag and Relation columns. Every Code
		/// must name a control on the form.
		/// </summary>
		private System.Data.DataTable _AssistData=null;
		private string _ItemCombID="";
		/// <summary>
		/// Set to true only by a successful OK and to false by Cancel, so the caller can tell the
		/// two apart after the dialog closes.
		/// </summary>
		private bool _ResultOK=false;

		public VoucherItemAssistant()
		{	
			InitializeComponent();
			InitAllAssistItem();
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
			this.CancelOperationButton.Location = new System.Drawing.Point(339, 14);
			this.CancelOperationButton.Name = "CancelOperationButton";
			this.CancelOperationButton.Click += new System.EventHandler(this.CancelOperationButton_Click);
			this.SaveButton.Location = new System.Drawing.Point(257, 14);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Text = "确定(&O)";
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(410, 271);
			InputControlsStylesCode = "Cwzz_VoucherItemAssistant";
			this.Name = "VoucherAssistant";
			this.Text = "凭证--辅助核算窗体";
			this.Load += new System.EventHandler(this.VoucherItemAssistant_Load);

		}

		//设置辅助数据
		[Category("新增"),Description("设置辅助数据")]
		public System.Data.DataTable AssistData
		{
			set{_AssistData=value;}
			get{return _AssistData;}
		}

		//设置专项核算ID
		[Category("新增"),Description("设置专项核算ID")]
		public string ItemCombID
		{
			set{_ItemCombID=value;}
			get{return _ItemCombID;}
		}

		//是否单击确定按钮
		[Category("新增"),Description("是否单击确定按钮")]
		public bool ResultOK
		{
			get{return _ResultOK;}
		}


		//获取显示项目
		private void GetDisplayItem()
		{ 
			
			// Both steps read _AssistData, so it must be assigned before the form loads.
			ArrangeControls(AllAssistItem);
			FillAssistData();
		}

		//安排控件
		private void ArrangeControls(NameValueCollection All)
		{
			// Holds the original Top of each key control in AllAssistItem order. Only the first
			// All.Count entries are filled.
			int[] Top=new int[50];
			int FormHeight=this.Height,j;
			int n=0,maxy=0;
			for (j=0;j<All.Count;j++)
			{
				MyInputText o=(MyInputText)FindControl(All.GetKey(j));
				Top[j]=o.Top;
				o.ShowValidityMessage=false;
				o.Visible=false;
				// An empty value means the key control has no companion to hide.
				if (All.Get(j)!="")
				{
					MyInputText o2=(MyInputText)FindControl(All.Get(j));
					o2.Visible=false;
				}
			}
			// The position of ItemCode1 and of its inner text box is the reference column that
			// every shown control is aligned to.
			int left=((MyInputText)FindControl(All.GetKey(0))).Left;
			int left_tab=((MyInputText)FindControl(All.GetKey(0))).myTextBox1.Left;
			int tabIndex=0;
			string Relation="";
			foreach (DataRow rw in _AssistData.Rows)
			{
				// Only rows flagged "0" or "3" are shown. Rows flagged "2" are used only by
				// GetItemInformation to match item classes.
				if(rw["Flag"].ToString().Trim()=="0"||rw["Flag"].ToString().Trim()=="3")
				{
					MyInputText o=(MyInputText)FindControl(rw["Code"].ToString().Trim());
					o.Visible=true;
					o.ShowValidityMessage=true;
					// n counts only the rows that are shown, so the third shown row takes the slot
					// of the third key (ItemCode3), whichever control it is.
					o.Top=Top[n];
					o.Width=160;
					o.Left=left;
					// Read-only controls are left out of the tab sequence, so the editable ones
					// are numbered 0, 1, 2 and so on.
					if (!o.ReadOnly)
					{
						o.TabIndex=tabIndex;
						tabIndex++;
					}
					if (rw["Name"].ToString().Trim()!="") o.LabelText=rw["Name"].ToString().Trim();
					// This shifts the control so its inner text box lines up. For example, with
					// left=10, left_tab=80 and an inner Left of 60, Left becomes 30 and the text
					// box starts at 90.
					o.Left=left+left_tab-o.myTextBox1.Left;
					maxy=o.Top;
					// Relation names a companion control, which is shown on the same row directly
					// to the right.
					Relation=rw["Relation"].ToString().Trim();
					if (Relation!="")
					{
						MyInputText o2=(MyInputText)FindControl(Relation);
						o2.Visible=true;
						o2.Top=o.Top;
						o2.Left=o.Left+o.Width;
					}
					n++;
				}			
			}
			//按钮
			this.SaveButton.Top=maxy+35;
			this.SaveButton.TabIndex=tabIndex;
			this.CancelOperationButton.Top=maxy+35;

			//窗体高度设置
			this.Height=maxy+100;
			// This keeps the form vertically centred. For example, with an old height of 300 and
			// maxy=120, the new height is 220 and Top moves down by 40.
			this.Top+=(FormHeight-this.Height)/2;
		}

		//填充辅助数据
		private void FillAssistData()
		{
			// Hidden controls are filled too, so their values are still sent when the dialog is
			// saved.
			foreach (DataRow rw in _AssistData.Rows)
			{
				MyInputText o=(MyInputText)FindControl(rw["Code"].ToString().Trim());
				o.TextBoxText=rw["Value"].ToString().Trim();
			}
		}

		//得到辅助数据
		private DataTable GetAssistData()
		{
			// Builds one row of twenty columns, four for each index from 1 to 5, taken from the
			// trimmed control texts.
			DataTable dt_return=new DataTable("VoucherItem");
			for(int i=1;i<6;i++)
			{
				dt_return.Columns.Add("ItemCodeSort"+i.ToString());
				dt_return.Columns.Add("ItemCodeSort"+i.ToString()+"Name");
				dt_return.Columns.Add("ItemCode"+i.ToString());
				dt_return.Columns.Add("ItemCode"+i.ToString()+"Name");
			}
			DataRow dr=dt_return.NewRow();

			for(int i=1;i<6;i++)
			{
				dr["ItemCodeSort"+i.ToString()]=FindControl("ItemCodeSort"+i.ToString()).Text.Trim();
				dr["ItemCodeSort"+i.ToString()+"Name"]=FindControl("ItemCodeSort"+i.ToString()+"Name").Text.Trim();

				dr["ItemCode"+i.ToString()]=FindControl("ItemCode"+i.ToString()).Text.Trim();
				dr["ItemCode"+i.ToString()+"Name"]=FindControl("ItemCode"+i.ToString()+"Name").Text.Trim();

			}
			dt_return.Rows.Add(dr);

			return dt_return;
		}

		//获取得到专项核算ID值
		private int GetItemCombID()
		{
			AccessDataSet myds=new AccessDataSet();
			DataSet QueryDs=myds.CreatInDataSet("Cwzz_Voucher_GetItemCombID");
			DataTable do_table=GetAssistData();
			QueryDs.Tables.Add(do_table);
			DataSet result=new DataSet();
			if (StaticVariable.sZENLEREXWebService.Execute(QueryDs,ref result))
			{
				DataTable dt=result.Tables["ItemCombID"];
				// -1 is the failure value that SaveOperation checks for.
				if (dt==null||dt.Rows.Count<=0)  return -1;
				else return int.Parse(dt.Rows[0]["ItemCombID"].ToString()); 
			}
			else 
			{
				// When Execute fails, the error text is read from the first row of the Exception
				// table in the result.
				MessageWindow.Show(result.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return -1;
			}
		}

		//得到专项核算详细信息
		private void GetItemInformation()
		{
			AccessDataSet myds=new AccessDataSet();
			DataSet QueryDs=myds.CreatInDataSet("Cwzz_Voucher_GetItemInformation");
			DataTable do_table=new DataTable("QueryCondition");
			do_table.Columns.Add("Name");
			do_table.Columns.Add("Value");
			DataRow condRow=do_table.NewRow();
			condRow["Name"]="ItemCombID";
			condRow["Value"]=_ItemCombID;
			do_table.Rows.Add(condRow);
			
			QueryDs.Tables.Add(do_table);
			DataSet result=new DataSet();
			if (StaticVariable.sZENLEREXWebService.Execute(QueryDs,ref result))
			{
				DataTable dt=result.Tables["ItemInfomation"];
				if (dt!=null&&dt.Rows.Count>0)
				{
					string str_No="";
					string str_ItemCode="";
					string str_ItemCodeName="";
					foreach(DataRow rw1 in dt.Rows)
					{
						foreach (DataRow rw in _AssistData.Rows)
						{
							// Finds the class row flagged "2" whose Value equals the returned
							// ItemClassCode. If several match, the last one wins.
							if (rw1["ItemClassCode"].ToString().Trim()==rw["Value"].ToString().Trim()&&rw["Flag"].ToString().Trim()=="2")
							{
								// Takes the last character of the code, so "ItemCodeSort3" gives
								// "3" and the target rows become ItemCode3 and ItemCode3Name.
								str_No=rw["Code"].ToString().Trim().Substring(rw["Code"].ToString().Trim().Length-1,1);
								str_ItemCode="ItemCode"+str_No;
								str_ItemCodeName="ItemCode"+str_No+"Name";
							}
						}
						if (str_ItemCode!="")
						{
							foreach (DataRow rw in _AssistData.Rows)
							{
								if (rw["Code"].ToString().Trim()==str_ItemCode)    rw["Value"]=rw1["ItemCode"];    
							}
						}
						if (str_ItemCodeName!="")
						{
							foreach (DataRow rw in _AssistData.Rows)
							{
								if (rw["Code"].ToString().Trim()==str_ItemCodeName)     rw["Value"]=rw1["ItemName"];   
							}
						}
						// Reset so that a later returned row with no matching class does not
						// overwrite the previous target.
						str_ItemCode="";
						str_ItemCodeName="";
					}
				}
			}
			else MessageWindow.Show(result.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
		



		//初始化辅助项
		private void InitAllAssistItem()
		{
			AllAssistItem=new NameValueCollection();
			AllAssistItem.Add("ItemCode1","ItemCode1Name");
			AllAssistItem.Add("ItemCode2","ItemCode2Name");
			AllAssistItem.Add("ItemCode3","ItemCode3Name");
			AllAssistItem.Add("ItemCode4","ItemCode4Name");
			AllAssistItem.Add("ItemCode5","ItemCode5Name");
			AllAssistItem.Add("ItemCodeSort1","ItemCodeSort1Name");
			AllAssistItem.Add("ItemCodeSort2","ItemCodeSort2Name");
			AllAssistItem.Add("ItemCodeSort3","ItemCodeSort3Name");
			AllAssistItem.Add("ItemCodeSort4","ItemCodeSort4Name");
			AllAssistItem.Add("ItemCodeSort5","ItemCodeSort5Name");
		}

		//保存操作
		private bool SaveOperation()
		{
			
			//首先通过设置控件合法性验证公用接口判断控件是否通过验证
			if (CommonlyInputDataValidity()==false)
				return false;

			//得到专项核算的ItemCombID
			int n_return=GetItemCombID();
			if (n_return==-1)
			{
				MessageWindow.Show("专项核算项目处理失败！",StaticVariable.MessageBoxTitle,System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
				return false;
			}
			
			// The new ID is stored only on success and is read back by the caller through
			// ItemCombID.
			_ItemCombID=n_return.ToString();
			return true;
		}
		

		#region 事件过程
		//窗体装载
		private void VoucherItemAssistant_Load(object sender, System.EventArgs e)
		{
			// Item details are loaded before GetDisplayItem so the values they update are the ones
			// copied into the controls.
			if (_ItemCombID.Trim()!="") GetItemInformation();
			GetDisplayItem();
		}

		//保存按钮单击事件
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			if (SaveOperation()==true)
			{
				_ResultOK=true;
				this.Close();
			}
		}

		//取消按钮单击事件
		private void CancelOperationButton_Click(object sender, System.EventArgs e)
		{
			// Cancel leaves _ItemCombID and AssistData as they were.
			_ResultOK=false;
			this.Close();
		}
		#endregion
	}
}
