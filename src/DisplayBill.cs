/*
 * Lists the business documents linked to one voucher and opens the one the user picks in that
 * document's own form, which is loaded by reflection. The caller sets VoucherMainID before the
 * form loads. The Load handler sends that ID to the web service, fills the list and keeps the
 * returned rows in DTReturnTable. The button and a double-click both call DisplayBillWindow. It
 * splits the selected item's tag into an ID and a code, looks the row up again for its DLL, class
 * and method, creates the form, sets its properties and calls the method.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using ZENLEREX.Win.Frm ;
using ZENLEREX.Win.Common;
using System.Reflection;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// DisplayBill 凭证相关单据调用窗体的摘要说明。
	/// </summary>
	public class DisplayBill : FrmQueryConditionInput
	{
		private System.Windows.Forms.ColumnHeader BillName;
		private System.Windows.Forms.ColumnHeader OperationBillCode;
        private System.Windows.Forms.ListView VoucherBill;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays empty until the caller sets VoucherMainID. It is sent as the only query condition,
		/// so it must be set before the form loads.
		/// </summary>
		private string _VoucherMainID = "";
		/// <summary>
		/// Holds the rows returned on load. DisplayBillWindow searches it again for the launch
		/// details, so every list item's tag must match one row here.
		/// </summary>
		private System.Data.DataTable DTReturnTable = null;

		public DisplayBill()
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
            this.VoucherBill = new System.Windows.Forms.ListView();
            this.OperationBillCode = new System.Windows.Forms.ColumnHeader();
            this.BillName = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // DefaultButton
            // 
            this.DefaultButton.Name = "DefaultButton";
            this.DefaultButton.Visible = false;
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(128, 192);
            this.OkButton.Name = "OkButton";
            this.OkButton.Text = "单据";
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // VoucherBill
            // 
            this.VoucherBill.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.OperationBillCode,
            this.BillName});
            this.VoucherBill.FullRowSelect = true;
            this.VoucherBill.HideSelection = false;
            this.VoucherBill.Location = new System.Drawing.Point(8, 8);
            this.VoucherBill.Name = "VoucherBill";
            this.VoucherBill.Size = new System.Drawing.Size(320, 168);
            this.VoucherBill.TabIndex = 12;
            this.VoucherBill.View = System.Windows.Forms.View.Details;
            this.VoucherBill.DoubleClick += new System.EventHandler(this.VoucherBill_DoubleClick);
            // 
            // OperationBillCode
            // 
            this.OperationBillCode.Text = "单据编码";
            this.OperationBillCode.Width = 146;
            // 
            // BillName
            // 
            this.BillName.Text = "单据类型";
            this.BillName.Width = 144;
            // 
            // DisplayBill
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(338, 223);
            this.Controls.Add(this.VoucherBill);
            this.InputControlsStylesCode = "Cwzz_DisplayBill";
            this.Name = "DisplayBill";
            this.StateExplain = false;
            this.Load += new System.EventHandler(this.DisplayBill_Load);
            this.Controls.SetChildIndex(this.VoucherBill, 0);
            this.Controls.SetChildIndex(this.DefaultButton, 0);
            this.Controls.SetChildIndex(this.OkButton, 0);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Write-only. The value is read only in the Load handler, so setting it after the form has
		/// loaded does not change the list.
		/// </summary>
		public string VoucherMainID
		{
			set
			{
				_VoucherMainID = value;
			}
		}

		private void DisplayBill_Load(object sender, System.EventArgs e)
		{
			OperationBillCode.Width = 100;
			// The second column takes the rest of the list width; for example, the designer width
			// of 320 gives 216.
			BillName.Width = VoucherBill.Width - 104;

			QueryOperationBillCode();
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			DisplayBillWindow(); 
		}

		private void VoucherBill_DoubleClick(object sender, System.EventArgs e)
		{
			DisplayBillWindow(); 
		}

		private void QueryOperationBillCode()
		{			
			DataTable QueryCondition = new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			DataRow NewRow;
			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "VoucherMainID";
			NewRow["Value"] = _VoucherMainID;

			QueryCondition.Rows.Add(NewRow);

			DataSet ReturnDataSet;
			DataSet MySet;
			MySet = new  AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryOperationBillCode");
			MySet.Tables.Add(QueryCondition);

			// On success, ReturnTable carries one row per linked bill, with the display fields and
			// the launch details read later.
			if(StaticVariable.sZENLEREXWebService.Execute(MySet,out ReturnDataSet))
			{
				DTReturnTable = ReturnDataSet.Tables["ReturnTable"].Copy();
				if(DTReturnTable!=null && DTReturnTable.Rows.Count>0)
				{
					foreach(DataRow DR in DTReturnTable.Rows)
					{
						ListViewItem MyItem;
						MyItem=VoucherBill.Items.Add(DR["OperationBillCode"].ToString().Trim());
						// The tag packs the ID and the code as "id#code". DisplayBillWindow splits
						// it at the first '#', so "42#A01" gives ID 42 and code A01.
						MyItem.Tag=DR["BillMainID"].ToString().Trim() + "#" + DR["BillCode"].ToString().Trim(); 
						MyItem.SubItems.Add(DR["BillName"].ToString().Trim());
					}
				}
				else
				{
					// With no linked bills, both ways of opening a bill are switched off.
					OkButton.Enabled = false;
					VoucherBill.DoubleClick -= new System.EventHandler(this.VoucherBill_DoubleClick); 
				}
				MySet.Dispose();
			}
			else
			{
				MySet.Dispose();
				MessageWindow.Show(ReturnDataSet.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		private void DisplayBillWindow()
		{
			try
			{
				if(VoucherBill.SelectedItems.Count==0) return;
				string Value = "";
				string BillCode = "";
				string BillMainID = "";
				int Location = -1;
				Value = VoucherBill.SelectedItems[0].Tag.ToString();
				Location = Value.IndexOf("#",0);
				BillMainID = Value.Substring(0,Location);
				BillCode = Value.Substring(Location+1,Value.Length-Location-1);


				// Quotes in the code are doubled for the filter syntax. BillMainID goes in
				// unquoted.
				DataRow [] DTRow = DTReturnTable.Select("BillCode='" + BillCode.Replace("'", "''") + "' AND BillMainID=" + BillMainID);
				// No match or several matches end the call without a message.
				if(DTRow.Length != 1)return ;

				string BillIdField = DTRow[0]["BillIDField"].ToString().Trim();
				string DLLFileName = DTRow[0]["DLLFileName"].ToString().Trim();
				string ClassName = DTRow[0]["ClassName"].ToString().Trim();
				string Method = DTRow[0]["Method"].ToString().Trim();

				// The condition row names the bill's own ID field, so the opened form gets this
				// bill's ID as its key.
				DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
				DataRow NewRow;
				NewRow = QueryCondition.NewRow();
				NewRow["Name"] = BillIdField;
				NewRow["Value"] = BillMainID;

				QueryCondition.Rows.Add(NewRow);

				Assembly MyAssembly = Assembly.LoadFrom(System.Windows.Forms.Application.StartupPath + @"\" + DLLFileName);
				Type MyType = null;
				object MyObject;
				// The two true arguments make a missing class throw and make the lookup ignore
				// case.
				MyType = MyAssembly.GetType(ClassName, true, true);
				// Stays null, which selects the parameterless constructor, unless one of the two
				// codes below picks a constructor taking the code and a label.
				Object [] ObjectInstance = null;

				//如果为“应收冲应付”或“应付冲应收”处理
				if(BillCode == "0360" )
				{
					ObjectInstance = new object [2]{BillCode,"应付冲应收"};
				}
				else if(BillCode == "0260")
				{
					ObjectInstance = new object [2]{BillCode,"应收冲应付"};
				}

				MyObject = MyType.InvokeMember(null, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | 
					BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, ObjectInstance);

				//窗体显示状态
				Object [] OperationStateParameter = new object[1]{(int)Operation.BrowseRow};
				// DeclaredOnly finds only members declared on the type searched. OperationState,
				// QueryCondition and BillIdNumberCode must therefore be declared on the direct
				// base of the bill's class.
				MyType.BaseType.InvokeMember("OperationState",BindingFlags.DeclaredOnly | 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, OperationStateParameter);

				//设置查询关键数据表
				Object [] QueryConditionParameter = new object[1]{QueryCondition};
				MyType.BaseType.InvokeMember("QueryCondition",BindingFlags.DeclaredOnly | 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, QueryConditionParameter);

				//是否浏览
				try
				{
					Object [] IsBrowerParameter = new object[1]{true};
					// IsBrower and QueryState are set on the bill's own class, and any failure is
					// ignored, so classes without them still open.
					MyType.InvokeMember("IsBrower",BindingFlags.DeclaredOnly | 
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, IsBrowerParameter);
				}
				catch
				{}

				try
				{
					Object [] QueryStateParameter = new object[1]{1};
					MyType.InvokeMember("QueryState",BindingFlags.DeclaredOnly | 
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, QueryStateParameter);
				}
				catch
				{}

				//设置单据编码
				Object [] BillIdNumberCodeParameter = new object [1]{BillCode};
				MyType.BaseType.InvokeMember("BillIdNumberCode",BindingFlags.DeclaredOnly | 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, BillIdNumberCodeParameter);

				//设置父窗体
				Object [] MdiParentParameter = new object [1]{this.MdiParent};
				// MdiParent is looked up exactly three levels above the bill's class.
				MyType.BaseType.BaseType.BaseType.InvokeMember("MdiParent",BindingFlags.DeclaredOnly | 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |BindingFlags.SetProperty, null, MyObject, MdiParentParameter);

				MethodInfo MyMethodInfo;
				// Finds a public parameterless method by name. If it is missing, null comes back
				// and Invoke fails into the catch below.
				MyMethodInfo = MyType.BaseType.GetMethod(Method, new Type[]{});
				MyMethodInfo.Invoke (MyObject, null);									
			}
			catch(Exception MyException)
			{
				// Any failure above, such as a missing DLL, class or member, ends as an error box.
				MessageWindow.Show(MyException.Message,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
	}
}
