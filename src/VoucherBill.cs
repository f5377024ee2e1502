using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Reflection;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// FrmBill supplies the query, paging, save, delete and check calls used here.
	/// InitializeComponent gives it the names of the id, code, checker and date controls and the
	/// server procedures Cwzz_Voucher_Insert, _Update, _Delete, _Check, _AbandonCheck and
	/// _QueryOne.
	/// </summary>
	public class VoucherBill : FrmBill
	{		
		#region Variable	
		/// <summary>
		/// Each button's Tag string is the key that toolBarBase_ButtonClick and SecurityOperation
		/// switch on. A Tag must match its case label exactly; a Tag with no matching label passes
		/// SecurityOperation's default and then falls through the action switch without doing
		/// anything.
		/// </summary>
		private ToolBarButton AddButton;
		private ToolBarButton UpdateButton;
		private ToolBarButton DelButton;
		private ToolBarButton SaveButton;
		private ToolBarButton QuitButton;
		/// <summary>
		/// toolBarButton1, 2, 3, 5, 7 and 8 are separators. ToolState hides 1, 3, 5 and 7 in the
		/// auto-transfer window so that the remaining buttons close up.
		/// </summary>
		private ToolBarButton toolBarButton1;
		private ToolBarButton HeadRowButton;
		private ToolBarButton TopRowButton;
		private ToolBarButton DownRowButton;
		private ToolBarButton EndRowButton;
		private ToolBarButton toolBarButton2;
		private ToolBarButton ExitButton;
		private ToolBarButton toolBarButton3;
		private ToolBarButton AbandonCheckButton;
		private ToolBarButton CheckButton;
		private ToolBarButton SysHelpButton;
		private ToolBarButton CashButton;
		private ToolBarButton CashierButton;
		private ToolBarButton OptionButton;
		private ToolBarButton toolBarButton7;
		private ToolBarButton toolBarButton8;
		private ToolBarButton ErrorButton;
		private ToolBarButton toolBarButton5;
		private ToolBarButton BillButton;
		private ToolBarButton BalanceButton;
		/// <summary>
		/// Static, so every VoucherBill instance shares it. The voucher class last left in the
		/// VouchClassCode box of any voucher form is copied into the box when a form enters add
		/// state in ToolState.
		/// </summary>
		private static string sClassCode;//记住凭证类别代码；
		/// <summary>
		/// Filled only by the auto-transfer constructor from TransID of the first temporary row,
		/// with "0" when that is missing. VoucherBill_Load copies it into the VoucherTranMainID
		/// control; with the default constructor it stays null.
		/// </summary>
		private string VoucherTranMainID;
		/// <summary>
		/// Main id that the server returns in BillIdCode when an auto-transfer voucher is inserted.
		/// DistributeCashFlow uses it instead of the on-screen id while the save button reads "生成".
		/// It stays empty until the first successful insert.
		/// </summary>
		private string CashFlowVoucherMainID="";	
		/// <summary>
		/// Row that JudgeGridRowCol is checking. When the balance check is refused, the grid cursor
		/// is moved back to it.
		/// </summary>
		private int iRowBeforeChange=0;			//插入分录时原来显示的行
		/// <summary>
		/// Id picked in the common-voucher list. It is not set back to 0 anywhere here, so it keeps
		/// its value between clicks of the common-voucher button.
		/// </summary>
		private int CommonVoucherMainID=0;		//常用凭证主键
		/// <summary>
		/// Grid columns listed in the Memo summary, in this order. DisplayAssistInformation reads
		/// only the keys.
		/// </summary>
		private NameValueCollection DisplayAssistItem;
		/// <summary>
		/// Each key is a code column and its value is the paired name column, or empty when the
		/// item has no name column. The map is used to blank both columns of a row when an
		/// assistant item no longer applies to its account.
		/// </summary>
		private NameValueCollection AllAssistItem;
		
        /// <summary>
        /// Account code of the cell as it was when editing began, captured by InputGrid_BeforeEdit.
        /// A different non-empty value after the edit is what opens the assistant window in
        /// VoucherBill_InputGridCellEditChange.
        /// </summary>
        private string AccCodeBeforeEdit = "";
        /// <summary>
        /// Main id that GetBillIdCode returns while an auto-transfer voucher that has no code yet
        /// is browsed.
        /// </summary>
        private string TmpVoucherMainID = "";

        /// <summary>
        /// One row of "0"/"1" strings, built by InitVoucherOption and replaced by the options
        /// dialog. Account requires quantities in the assistant check, Delete asks before an entry
        /// is deleted, Check moves to the next voucher after checking, and Total switches printing
        /// to the summary layout. Every reader takes Rows[0].
        /// </summary>
        private DataTable OptionTable;
		/// <summary>
		/// Account settings, each on when it reads "1". CashFlueImmediately opens cash-flow
		/// allocation after a save, MakerNotChecker stops makers checking their own vouchers,
		/// AutoFillSeep fetches a voucher code when the class or date changes, and ProjectNotNull
		/// makes Flag 2, 3 and 4 assistant items required. They are read in the constructor and
		/// reread by GetAcc.
		/// </summary>
		private string Cwzz_CashFlueImmediately = "";
        private string Cwzz_MakerNotChecker = "";
        private string Cwzz_AutoFillSeep = "";
        private string Cwzz_ProjectNotNull = "";
        /// <summary>
        /// VoucherBill_InputGridCellEditChange sets this before opening the assistant window, and
        /// every return of the private ShowAssistWindow clears it. Account-cell edits raised while
        /// it is set therefore cannot open a second window.
        /// </summary>
        private bool bIsPoping = false;

        /// <summary>
        /// Number of temporary rows found for the operation number. The default constructor leaves
        /// it 0, and when it is 0 in auto-transfer mode VoucherBill_Load closes the form.
        /// </summary>
        private int VoucherTempCount = 0;
		//自动结转时用的参数
        private int Year = 0;
        private int Period = 0;
        private ToolBarButton PrinButton;
        private ToolBarButton PrivButton;
		
        private ToolBarButton CommonVoucherButton;
		/// <summary>
		/// Stays null unless assigned; Dispose tests for that.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private ToolBarButton DetailButton;
        /// <summary>
        /// Backing fields for the properties below. _AutoTransFlag 1 marks the auto-transfer window
        /// and is tested throughout the form.
        /// </summary>
        string _VoucherMainID = "";
        private int _QueryState = 0;
        private int _OperationNumber = 0;
        private int _AutoTransFlag = 0;
        /// <summary>
        /// While this is false, BalanceOperation accepts any amount without calling the server.
        /// SaveButtonOperation clears it only around base.BillDataValidity and sets it back on both
        /// the failing and the passing path.
        /// </summary>
        private bool IsBalance = true;
		#endregion
		//构造函数
		public VoucherBill()
		{
			// The assistant maps and OptionTable are built before any handler can read them.
			// InitVoucherOption(0) gives the normal options: quantities required, delete
			// confirmation on, print on, checking does not advance, no summary printing.
			InitializeComponent();
			InitAssistItem();
			InitAllAssistItem();
			InitVoucherOption(0);

            // Settings are read once here. GetAcc rereads them before the actions that depend on
            // them, so changes made elsewhere while the form is open are picked up.
            Cwzz_AutoFillSeep = StaticVariable.GetAccInformation("Cwzz_AutoFillSeep");
            Cwzz_CashFlueImmediately = StaticVariable.GetAccInformation("Cwzz_CashFlueImmediately");
            Cwzz_MakerNotChecker = StaticVariable.GetAccInformation("Cwzz_MakerNotChecker");
            Cwzz_ProjectNotNull = StaticVariable.GetAccInformation("Cwzz_ProjectNotNull");
        }
		/// <summary>
		/// Opens the form over the temporary vouchers that an auto-transfer run stored under
		/// OperationNo. The form starts in edit state on the first of them.
		/// </summary>
		public VoucherBill(int AutoTransFlag, int OperationNo)
		{
			InitializeComponent();
			InitAssistItem();
			InitAllAssistItem();
			// With AutoTransFlag 1 every option is "0": quantities are not required, entry deletes
			// are not confirmed, checking does not advance and printing uses the normal layout.
			InitVoucherOption(AutoTransFlag);

            //按操作号查询临时凭证数据
            DataTable dTable = GetVoucherTempData(OperationNo);
            // With no temporary rows, or when the query fails, the constructor stops early.
            // VoucherBill_Load then shows a message and disposes the form, because VoucherTempCount is still 0.
            VoucherTempCount = dTable == null ? 0 : dTable.Rows.Count;
            if (VoucherTempCount <= 0) return;

            // The first temporary row's VoucherMainID becomes the query condition, so the base
            // loads that voucher first.
            DataTable QueryCondition = new DataTable("QueryCondition");
            QueryCondition.Columns.Add("Name");
            QueryCondition.Columns.Add("Value");

            DataRow dRow = QueryCondition.NewRow();
            dRow["Name"] = "VoucherMainID";
            dRow["Value"] = dTable.Rows[0]["VoucherMainID"];
            QueryCondition.Rows.Add(dRow);

            // The server can return the literal text "null" or a database null for a missing TransID.
            // Both are treated the same as absent, and "0" is used instead.
            if (dTable.Rows[0]["TransID"] != null && dTable.Rows[0]["TransID"] != DBNull.Value && dTable.Rows[0]["TransID"].ToString().Trim() != "null")
                VoucherTranMainID = dTable.Rows[0]["TransID"].ToString().Trim();
            else
                VoucherTranMainID = "0";


            //保存时的操作类型
            this.AutoTransFlag = 1;
			//自动转帐操作号
			this.OperationNumber=OperationNo;

            // The whole temporary table is handed to the base. The AutoTransFlag setter above has
            // already switched the query procedure to Cwzz_Voucher_QueryOneTemp, so loads read
            // temporary data.
            this.QueryData = dTable;
            this.QueryCondition = QueryCondition;
            // Edit state keeps the temporary voucher editable, so it can be changed before it is
            // generated.
            base.OperationState = 1;
            // Besides the new caption, the text "生成" is what DistributeCashFlow tests to pick
            // CashFlowVoucherMainID over the on-screen id.
            SaveButton.Text = "生成";
        }

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is initialised to null and is not assigned in InitializeComponent, so the
			// null test is needed before disposing it.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region 窗体设计器生成的代码
		/// <summary>
		/// Builds the toolbar and hides the base PrintButton and PrintViewButton, whose roles
		/// PrinButton and PrivButton take over. It sets the base properties naming the id, code,
		/// checker and date controls and the server procedures, and wires the form-level events.
		/// The grid's own events are attached later in VoucherBill_Load.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VoucherBill));
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.UpdateButton = new System.Windows.Forms.ToolBarButton();
			this.DelButton = new System.Windows.Forms.ToolBarButton();
			this.SaveButton = new System.Windows.Forms.ToolBarButton();
			this.QuitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
			this.TopRowButton = new System.Windows.Forms.ToolBarButton();
			this.DownRowButton = new System.Windows.Forms.ToolBarButton();
			this.EndRowButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
			this.CheckButton = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.CashButton = new System.Windows.Forms.ToolBarButton();
			this.CashierButton = new System.Windows.Forms.ToolBarButton();
			this.OptionButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
			this.ErrorButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.BillButton = new System.Windows.Forms.ToolBarButton();
			this.BalanceButton = new System.Windows.Forms.ToolBarButton();
			this.PrinButton = new System.Windows.Forms.ToolBarButton();
			this.PrivButton = new System.Windows.Forms.ToolBarButton();
			this.CommonVoucherButton = new System.Windows.Forms.ToolBarButton();
			this.DetailButton = new System.Windows.Forms.ToolBarButton();
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.PrinButton,
				this.PrivButton,
				this.toolBarButton3,
				this.AddButton,
				this.UpdateButton,
				this.DelButton,
				this.SaveButton,
				this.QuitButton,
				this.toolBarButton3,
				this.ErrorButton,
				this.toolBarButton5,
				this.CheckButton,
				this.AbandonCheckButton,
				this.toolBarButton1,
				this.CashButton,
				this.CashierButton,
				this.toolBarButton7,
				this.OptionButton,
				this.BalanceButton,
				this.BillButton,
				this.CommonVoucherButton,
				this.DetailButton,
				this.toolBarButton8,
				this.HeadRowButton,
				this.TopRowButton,
				this.DownRowButton,
				this.EndRowButton,
				this.toolBarButton2,
				this.SysHelpButton,
				this.ExitButton});
			this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(678, 121);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			this.PrintButton.Visible = false;
			this.PrintViewButton.Visible = false;
			this.AddButton.ImageIndex = 0;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			this.UpdateButton.ImageIndex = 1;
			this.UpdateButton.Tag = "UpdateButton";
			this.UpdateButton.Text = "修改";
			this.UpdateButton.ToolTipText = "修改当前单据(F3)";
			this.DelButton.ImageIndex = 3;
			this.DelButton.Tag = "DelButton";
			this.DelButton.Text = "删除";
			this.SaveButton.ImageIndex = 2;
			this.SaveButton.Tag = "SaveButton";
			this.SaveButton.Text = "保存";
			this.SaveButton.ToolTipText = "保存单据(F6)";
			this.QuitButton.ImageIndex = 4;
			this.QuitButton.Tag = "QuitButton";
			this.QuitButton.Text = "放弃";
			this.toolBarButton1.Pushed = true;
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.HeadRowButton.ImageIndex = 8;
			this.HeadRowButton.Tag = "HeadRowButton";
			this.HeadRowButton.Text = "首张";
			this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
			this.TopRowButton.ImageIndex = 9;
			this.TopRowButton.Tag = "TopRowButton";
			this.TopRowButton.Text = "上张";
			this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
			this.DownRowButton.ImageIndex = 10;
			this.DownRowButton.Tag = "DownRowButton";
			this.DownRowButton.Text = "下张";
			this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
			this.EndRowButton.ImageIndex = 11;
			this.EndRowButton.Tag = "EndRowButton";
			this.EndRowButton.Text = "末张";
			this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
			this.toolBarButton2.Pushed = true;
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.ExitButton.ImageIndex = 13;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.AbandonCheckButton.ImageIndex = 6;
			this.AbandonCheckButton.Tag = "AbandonCheckButton";
			this.AbandonCheckButton.Text = "弃审";
			this.CheckButton.ImageIndex = 5;
			this.CheckButton.Tag = "CheckButton";
			this.CheckButton.Text = "审核";
			this.SysHelpButton.ImageIndex = 12;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			this.CashButton.ImageIndex = 19;
			this.CashButton.Tag = "CashButton";
			this.CashButton.Text = "流量";
			this.CashButton.ToolTipText = "分配现金流量";
			this.CashierButton.ImageIndex = 17;
			this.CashierButton.Tag = "CashierButton";
			this.CashierButton.Text = "出纳";
			this.CashierButton.ToolTipText = "出纳签字";
			this.OptionButton.ImageIndex = 18;
			this.OptionButton.Tag = "OptionButton";
			this.OptionButton.Text = "选项";
			this.OptionButton.ToolTipText = "选项设置";
			this.toolBarButton7.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.ErrorButton.ImageIndex = 16;
			this.ErrorButton.Tag = "ErrorButton";
			this.ErrorButton.Text = "标错";
			this.ErrorButton.ToolTipText = "凭证标错";
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.BillButton.ImageIndex = 20;
			this.BillButton.Tag = "BillButton";
			this.BillButton.Text = "单据";
			this.BillButton.ToolTipText = "凭证对应业务单据";
			this.BalanceButton.ImageIndex = 7;
			this.BalanceButton.Tag = "BalanceButton";
			this.BalanceButton.Text = "余额";
			this.BalanceButton.ToolTipText = "余额";
			this.PrinButton.ImageIndex = 14;
			this.PrinButton.Tag = "PrinButton";
			this.PrinButton.Text = "打印";
			this.PrinButton.ToolTipText = "单据打印";
			this.PrivButton.ImageIndex = 15;
			this.PrivButton.Tag = "PrivButton";
			this.PrivButton.Text = "预览";
			this.PrivButton.ToolTipText = "单据打印预览";
			this.CommonVoucherButton.ImageIndex = 23;
			this.CommonVoucherButton.Tag = "CommonVoucherButton";
			this.CommonVoucherButton.Text = "常用";
			this.CommonVoucherButton.ToolTipText = "引入或保存常用凭证";
			this.DetailButton.ImageIndex = 21;
			this.DetailButton.Tag = "DetailButton";
			this.DetailButton.Text = "明细";
			this.DetailButton.ToolTipText = "联查明细帐";
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BillCodeObjectCode = "VoucherCode";
			this.BillIdNumberCode = "0101";
			this.BillIDObjectCode = "VoucherMainID";
			this.CheckObjectCode = "Checker";
			this.ClientSize = new System.Drawing.Size(680, 403);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.GetKyYearPeriodDateObjectCode = "VoucherDate";
			this.InputTextStylesCode = "Cwzz_Voucher";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VoucherBill";
			this.QueryConditionObjectCode = "VoucherMainID";
			this.ServerAbandonCheckOperationObjectCode = "Cwzz_Voucher_AbandonCheck";
			this.ServerCheckOperationObjectCode = "Cwzz_Voucher_Check";
			this.ServerDelOperationObjectCode = "Cwzz_Voucher_Delete";
			this.ServerInsertOperationObjectCode = "Cwzz_Voucher_Insert";
			this.ServerQueryOperationObjectCode = "Cwzz_Voucher_QueryOne";
			this.ServerUpdateOperationObjectCode = "Cwzz_Voucher_Update";
			this.Text = "凭证---新增";
			this.InputGridCellEditChange += new GridInput.RowChangeEventHandler(this.VoucherBill_InputGridCellEditChange);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VoucherBill_KeyDown);
			this.InputGridBeforeDeleteRow += new GridInput.RowEventHandler(this.VoucherBill_InputGridBeforeDeleteRow);
			this.InputTextTextChangedLeave += new System.EventHandler(this.VoucherBill_InputTextTextChangedLeave);
			this.InputCheckBoxCheckedChanged += new System.EventHandler(this.VoucherBill_InputCheckBoxCheckedChanged);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.VoucherBill_Closing);
			this.OperationStateChange += new System.EventHandler(this.VoucherBill_OperationStateChange);
			this.Load += new System.EventHandler(this.VoucherBill_Load);
			this.InputGridBeforeInsertRow += new GridInput.RowEventHandler(this.VoucherBill_InputGridBeforeInsertRow);
		}
		#endregion

		#region 属性定义
		/// <summary>
		/// Setting the id replaces base.QueryCondition with a one-row, trimmed VoucherMainID
		/// condition, so the next base query loads that voucher.
		/// </summary>
		[Category("新增"),Description("设置凭证")]
		public string VoucherMainID
		{
			 get{ return _VoucherMainID;}
			 set{ _VoucherMainID = value;	
			 DataTable QueryCondition = new DataTable("QueryCondition");
				 QueryCondition.Columns.Add("Name");
				 QueryCondition.Columns.Add("Value");

					 DataRow dRow = QueryCondition.NewRow();
					 dRow["Name"] = "VoucherMainID";
					 dRow["Value"] = _VoucherMainID.Trim();
				    QueryCondition.Rows.Add(dRow);
					 base.QueryCondition = QueryCondition;	
				
				}
		}
		/// <summary>
		/// Only stored and returned here.
		/// </summary>
		[Category("新增"),Description("设置查询状态")]
		public int QueryState
		{
			get{ return _QueryState;}
			set{ _QueryState = value;}
			
		}
		/// <summary>
		/// Operation number of the auto-transfer run. VoucherBill_Closing passes it to
		/// GetExecuteResult to count generated vouchers.
		/// </summary>
		[Category("新增"),Description("设置自动转帐操作号")]
		public int OperationNumber
		{
			 get{ return _OperationNumber;}
			 set{ _OperationNumber = value;}
			
		}
		[Category("新增"),Description("设置自动转帐标志")]
		public int AutoTransFlag
		{
			 get{ return _AutoTransFlag;}
			 set{ _AutoTransFlag = value;
			 // Any assignment, 0 included, switches the base query to Cwzz_Voucher_QueryOneTemp,
			 // so this setter is only for the auto-transfer window.
			 base.ServerQueryOperationObjectCode = "Cwzz_Voucher_QueryOneTemp";	
			 }
			
		}
		#endregion
		#region Code
        /// <summary>
        /// Asks Cwzz_BookIn_GetPeriod for the current bookkeeping period and stores Kjyear and
        /// Period from the first ReturnTable row. On failure it shows the server message and
        /// returns false, leaving Year and Period unchanged.
        /// </summary>
        private bool GetCurrentPeriod()
        {
            string spUp = "Cwzz_BookIn_GetPeriod";
            //创建传入数据集
            DataSet InputDataSet = new AccessDataSet().CreatInDataSet(spUp);
            //创建传出参数
            DataSet OutputDataSet ;

            if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
            {
                DataTable dtReturn = OutputDataSet.Tables["ReturnTable"];
                Year = int.Parse(dtReturn.Rows[0]["Kjyear"].ToString().Trim());
                Period = int.Parse(dtReturn.Rows[0]["Period"].ToString().Trim());

                InputDataSet.Dispose();

                return true;
            }
            else
            {
                InputDataSet.Dispose();
                // On failure the server's text is in the Message column of the first row of the
                // first output table.
                MessageWindow.Show(OutputDataSet.Tables[0].Rows[0]["Message"].ToString(),
                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
		/// <summary>
		/// 当前凭证出纳签字
		/// </summary>
		private void CashierButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				// An empty VoucherMainID control means no voucher is loaded, so there is nothing
				// to sign.
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
				//判断该单据是否已经审核，如已审核，不可操作
			else if(this.FindControl(base.CheckObjectCode).Text.Trim()!=""&&this.FindControl(base.CheckObjectCode).Text.Trim()!="null")
			{
				// Checker counts as empty when it is blank or the literal "null". Delete, edit and
				// the check buttons use the same test.
				MessageWindow.Show("该凭证已经审核，不需出纳签字！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				//创建操作条件参数表
				DataTable QueryCondition=new DataTable("QueryCondition");
				// Sends the voucher id, and the current user as Casher, to Cwzz_Voucher_Casher.
				QueryCondition.Columns.Add("Name");
				QueryCondition.Columns.Add("Value");

				DataRow dRow=QueryCondition.NewRow();
				dRow["Name"]="VoucherMainID";
				dRow["Value"]=this.FindControl(base.BillIDObjectCode).Text;
				QueryCondition.Rows.Add(dRow);
			
				dRow=QueryCondition.NewRow();
				dRow["Name"]="Casher";
				dRow["Value"]=StaticVariable.OperationUserCode;
				QueryCondition.Rows.Add(dRow);

				//创建传入数据集
				DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_Casher");
				InputDataSet.Tables.Add(QueryCondition);
				
				//创建传出参数
				DataSet OutputDataSet;
				//连接ErpServer服务器
				if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
				{
					//显示出纳名字
					if(this.FindControl("Casher").Text.Trim()!="")
					{
						// The form does not reread the voucher after the call. It flips its own
						// display: a shown cashier is cleared, otherwise the current user's code
						// and name are shown.
						this.FindControl("Casher").Text="";
						this.FindControl("CasherName").Text="";
					}
					else
					{
						this.FindControl("Casher").Text=StaticVariable.OperationUserCode;
						this.FindControl("CasherName").Text=StaticVariable.OperationUserName;
					}
					// The input set is disposed on both paths, before any message box.
					InputDataSet.Dispose();
				}
				else
				{
					InputDataSet.Dispose();
					MessageWindow.Show(OutputDataSet.Tables[0].Rows[0]["Message"].ToString(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}		
		/// <summary>
		/// Sends the voucher id to Cwzz_Voucher_ErrorFlag. On success it flips the visibility of
		/// the ErrorFlag label without rereading the voucher. Unlike the cashier action it does not
		/// look at the checker. Delete and edit refuse while the label is visible.
		/// </summary>
		private void ErrorButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{	
				//创建操作条件参数表
				DataTable QueryCondition=new DataTable("QueryCondition");
				QueryCondition.Columns.Add("Name");
				QueryCondition.Columns.Add("Value");

				DataRow dRow=QueryCondition.NewRow();
				dRow["Name"]="VoucherMainID";
				dRow["Value"]=this.FindControl(base.BillIDObjectCode).Text;
				QueryCondition.Rows.Add(dRow);

				//创建传入数据集
				DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_ErrorFlag");
				InputDataSet.Tables.Add(QueryCondition);
				
				//创建传出参数
				DataSet OutputDataSet;
				//连接ErpServer服务器
				if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
				{
					//切换标错标记
					if(this.FindControl("ErrorFlag").Visible==true)
					{
						this.FindControl("ErrorFlag").Visible=false;
					}
					else
					{
						this.FindControl("ErrorFlag").Visible=true;
					}
					InputDataSet.Dispose();
				}
				else
				{
					InputDataSet.Dispose();
					MessageWindow.Show(OutputDataSet.Tables[0].Rows[0]["Message"].ToString(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		
		}
		/// <summary>
		/// 弹出辅助核算窗体
		/// </summary>
		/// <returns></returns>
		private int ShowAssistWindow(int CurrentRow,int Check,int AddNew,string sCompanyID)
		{
			#region 查询辅助核算数据
			// Looks up the assistant items for one grid row's account. It returns 1 when done or
			// when the row has no account, 0 when the server call fails and -1 when a required
			// item is missing. Check 1 only validates and never opens the dialog. Otherwise the
			// dialog opens, and AddNew 1 marks an account just changed, so cancelling blanks every
			// assistant column. Every return clears bIsPoping.
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);

            if (InputGrid[CurrentRow, "AccCode"] == null || InputGrid[CurrentRow, "AccCode"].ToString().Trim() == "")
            {
                bIsPoping = false;
                return 1;
            }


			string sAccCode=InputGrid[CurrentRow,"AccCode"].ToString().Trim();
			//创建操作条件参数表
			DataTable QueryCondition=new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			// The condition carries the account, the company and the voucher date as shown on
			// screen.
			DataRow dRow=QueryCondition.NewRow();
			dRow["Name"]="AccCode";
			dRow["Value"]=sAccCode;
			QueryCondition.Rows.Add(dRow);
			dRow=QueryCondition.NewRow();
			dRow["Name"]="CompanyID";
			dRow["Value"]=sCompanyID;
			QueryCondition.Rows.Add(dRow);

			dRow=QueryCondition.NewRow();
			dRow["Name"]="VoucherDate";
			dRow["Value"]=this.FindControl("VoucherDate").Text;
			QueryCondition.Rows.Add(dRow);

			// ItemSort carries the row's current item class and item, with blanks for null cells.
			DataTable ArraySort=new DataTable("ItemSort");
			ArraySort.Columns.Add("ItemClassCode");
			ArraySort.Columns.Add("ItemClassName");
			ArraySort.Columns.Add("ItemCode");
			ArraySort.Columns.Add("ItemName");

			DataRow dr=ArraySort.NewRow();
			dr["ItemClassCode"]=InputGrid[CurrentRow,"ItemClassCode"]==null?"":InputGrid[CurrentRow,"ItemClassCode"].ToString().Trim();
			dr["ItemClassName"]=InputGrid[CurrentRow,"ItemClassName"]==null?"":InputGrid[CurrentRow,"ItemClassName"].ToString().Trim();
			dr["ItemCode"]=InputGrid[CurrentRow,"ItemCode"]==null?"":InputGrid[CurrentRow,"ItemCode"].ToString().Trim();
			dr["ItemName"]=InputGrid[CurrentRow,"ItemName"]==null?"":InputGrid[CurrentRow,"ItemName"].ToString().Trim();

			ArraySort.Rows.Add(dr);

			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_GetAssist");
			InputDataSet.Tables.Add(QueryCondition);
			InputDataSet.Tables.Add(ArraySort);
			DataSet OutputDataSet;
			#endregion
            if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
            {
                
                // Each AssistItem row describes one item: Code names the grid column, Value holds
                // its value, Flag picks items that get defaults, and CheckFlag marks required
                // items.
                DataTable ReturnTable = OutputDataSet.Tables["AssistItem"];
                DataTable dtAssist;


                //判断有无辅助核算，如没有辅助核算，则给辅助核算表中各列填NULL,没有辅助核算则各辅助核算均为NULL
                if (ReturnTable.Rows.Count > 0)
                {
                    //是否修改凭证的情况
                    if (Check == 1)
                    {
                        // With ProjectNotNull on, items with Flag 2, 3 or 4 are marked required
                        // before the check below.
                        if (Cwzz_ProjectNotNull.Trim() == "1")
                        {
                            foreach (DataRow dr2 in ReturnTable.Rows)
                            {
                                if ((dr2["Flag"].ToString().Trim() == "2") || (dr2["Flag"].ToString().Trim() == "3") || (dr2["Flag"].ToString().Trim() == "4"))
                                    dr2["CheckFlag"] = "1";
                            }
                        }

                        // Only a null cell fails a required item; an empty string passes. The
                        // first failure shows the row number and returns -1, which makes
                        // SaveButtonOperation and ShowBalanceWindow stop.
                        foreach (DataRow dr2 in ReturnTable.Rows)
                        {
                            if (dr2["CheckFlag"] != null && dr2["CheckFlag"].ToString().Trim() == "1" &&
                                InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] == null)
                            {
                                MessageWindow.Show("第" + CurrentRow.ToString() + "行辅助核算数据不能为空！",
                                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bIsPoping = false;
                                return -1;
                            }

                            // When the options require quantities, an account that has a Quantity
                            // item needs a non-null quantity in the row.
                            if (dr2["Code"].ToString().Trim() == "Quantity" &&
                                OptionTable.Rows[0]["Account"].ToString().Trim() == "1"
                                && InputGrid[CurrentRow, "Quantity"] == null)
                            {
                                MessageWindow.Show("第" + CurrentRow.ToString() + "行辅助核算数据不能为空！",
                                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bIsPoping = false;
                                return -1;
                            }
                        }
                    }
                    else//添加凭证的情况 
                    {
                        // Items with Flag 2, 3 or 4 take the server's value in the grid before the
                        // dialog opens, so they are set even if the dialog is cancelled.
                        foreach (DataRow dr2 in ReturnTable.Rows)
                        {
                            if ((dr2["Flag"].ToString().Trim() == "2") || (dr2["Flag"].ToString().Trim() == "3") || (dr2["Flag"].ToString().Trim() == "4"))
                                InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] = dr2["Value"].ToString().Trim();
                        }
                        //更新行的情况下首先从InputDataSet获得辅助核算数据
                        if (AddNew != 1)
                        {						
                            // When the account was not just changed, the row's current non-empty
                            // values override the server values, so the dialog opens showing what
                            // the row already holds. ForeignCurrCode keeps the server value.
                            foreach (DataRow dr2 in ReturnTable.Rows)
                            {
                                if (InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] != null && InputGrid[CurrentRow, dr2["Code"].ToString().Trim()].ToString().Trim() != ""
                                    && dr2["Code"].ToString().Trim() != "ForeignCurrCode")
                                {
                                    dr2["Value"] = InputGrid[CurrentRow, dr2["Code"].ToString().Trim()].ToString().Trim();
                                }
                            }
                        }

                        VoucherAssistant VouAssistant = new VoucherAssistant();
                        VouAssistant.AssistData = ReturnTable;
                        VouAssistant.AllAssistItem = this.AllAssistItem;
                        //辅助核算也增加选项设置
                        VouAssistant.VoucherOptionData = this.OptionTable;
                        VouAssistant.OperationState = base.OperationState;
                        // Modal: the code below runs after the dialog closes.
                        VouAssistant.ShowDialog();
                        //如查是保存
                        if (VouAssistant.ResultOK)
                        {
                            // Every returned value is written back. Then the code and name columns
                            // of any item missing from the returned table are set to null, so an
                            // item the dialog dropped leaves nothing behind.
                            dtAssist = VouAssistant.AssistData;
                            foreach (DataRow drAssist in dtAssist.Rows)
                            {
                                InputGrid[CurrentRow, drAssist["Code"].ToString().Trim()] = drAssist["Value"].ToString().Trim();
                            }
                            for (int i = 0; i < AllAssistItem.Count; i++)
                            {
                                if (dtAssist.Select("Code='" + AllAssistItem.GetKey(i) + "'").Length <= 0)
                                {
                                    InputGrid[CurrentRow, AllAssistItem.GetKey(i)] = null;
                                }
                                if (AllAssistItem.Get(i) != "" && dtAssist.Select("Code='" + AllAssistItem.Get(i) + "'").Length <= 0)
                                {
                                    InputGrid[CurrentRow, AllAssistItem.Get(i)] = null;
                                }

                            }

                            // When both the foreign amount and the rate are non-zero, the local
                            // amount is recomputed. For example, FMoney 100 at AccRate 6.5 gives
                            // 650 after MoneyDeci rounding.
                            if (InputGrid[CurrentRow, "FMoney"] != null && InputGrid[CurrentRow, "FMoney"].ToString().Trim() != "" && decimal.Parse(InputGrid[CurrentRow, "FMoney"].ToString().Trim()) != 0 &&
                                InputGrid[CurrentRow, "AccRate"] != null && InputGrid[CurrentRow, "AccRate"].ToString().Trim() != "" && decimal.Parse(InputGrid[CurrentRow, "AccRate"].ToString().Trim()) != 0)
                            {
                                decimal FMoney = decimal.Parse(InputGrid[CurrentRow, "FMoney"].ToString().Trim());
                                decimal AccRate = decimal.Parse(InputGrid[CurrentRow, "AccRate"].ToString().Trim());
                                decimal dAccMoney = CommonFunction.MoneyDeci(FMoney * AccRate);
                                // For a BalanceOri other than "DR", the amount goes to the debit
                                // cell only if that cell already holds a non-zero value, and
                                // otherwise to credit. A null or "DR" BalanceOri takes the second
                                // branch, which prefers credit when it holds a value. For example,
                                // BalanceOri "CR" with an empty debit writes 650 to MoneyCR.
                                if (InputGrid[CurrentRow, "BalanceOri"] != null && InputGrid[CurrentRow, "BalanceOri"].ToString().Trim() != "DR")
                                {
                                    if (dAccMoney != 0)
                                        if (InputGrid[CurrentRow, "MoneyDR"] != null && InputGrid[CurrentRow, "MoneyDR"].ToString() != "" && InputGrid[CurrentRow, "MoneyDR"].ToString() != "0")
                                            InputGrid[CurrentRow, "MoneyDR"] = dAccMoney;
                                        else
                                            InputGrid[CurrentRow, "MoneyCR"] = dAccMoney;

                                    // SumOperation refreshes the grid's total row after the amount
                                    // change; the same call follows in the other branch.
                                    InputGrid.SumOperation();
                                }
                                else
                                {
                                    if (dAccMoney != 0)
                                        if (InputGrid[CurrentRow, "MoneyCR"] != null && InputGrid[CurrentRow, "MoneyCR"].ToString() != "" && InputGrid[CurrentRow, "MoneyCR"].ToString() != "0")
                                            InputGrid[CurrentRow, "MoneyCR"] = dAccMoney;
                                        else
                                            InputGrid[CurrentRow, "MoneyDR"] = dAccMoney;

                                    InputGrid.SumOperation();
                                }
                            }
                        }
                        else if (AddNew == 1)
                        {
                            // A cancelled dialog after an account change blanks every assistant
                            // code and name column of the row.
                            for (int i = 0; i < AllAssistItem.Count; i++)
                            {
                                string sKey = AllAssistItem.GetKey(i);
                                InputGrid[CurrentRow, sKey] = null;

                                //往下补数，当前行是会计科目
                                if (AllAssistItem.Get(i) != "")
                                {
                                    sKey = AllAssistItem.Get(i);
                                    InputGrid[CurrentRow, sKey] = null;
                                }

                            }
                        }
                        VouAssistant.Dispose();

                        // Refreshes the Memo summary for the row just edited.
                        DisplayAssistInformation(CurrentRow);
                    }
                    // A row with no currency has its currency name, foreign amount and rate
                    // cleared as well. This also runs in validation mode (Check 1).
                    if (InputGrid[CurrentRow, "ForeignCurrCode"] == null || InputGrid[CurrentRow, "ForeignCurrCode"].ToString().Trim() == "")
                    {
                        InputGrid[CurrentRow, "ForeignCurrCode"] = null;
                        InputGrid[CurrentRow, "ForeignCurrName"] = null;
                        InputGrid[CurrentRow, "FMoney"] = null;
                        InputGrid[CurrentRow, "AccRate"] = null;
                    }
                }
                else
                {
                    // An account with no assistant items leaves none of the row's assistant
                    // columns filled.
                    for (int i = 0; i < AllAssistItem.Count; i++)
                    {
                        string sKey = AllAssistItem.GetKey(i);
                        InputGrid[CurrentRow, sKey] = null;

                        //往下补数，当前行是会计科目
                        if (AllAssistItem.Get(i) != "")
                        {
                            sKey = AllAssistItem.Get(i);
                            InputGrid[CurrentRow, sKey] = null;
                        }
                    }
                }

                // The condition table is taken out of the input set before the set is disposed.
                InputDataSet.Tables.Remove(QueryCondition);
                InputDataSet.Dispose();
                bIsPoping = false;
                return 1;
            }
            else
            {
                InputDataSet.Tables.Remove(QueryCondition);
                InputDataSet.Dispose();
                bIsPoping = false;
                return 0;
            }
		}
		/// <summary>
		/// 弹出辅助核算窗体
		/// </summary>
		/// <returns></returns>
		public int ShowAssistWindow(object sender,int CurrentRow,int Check,int AddNew,int iOperationState,string sCompanyID)
		{
			#region 查询辅助核算数据
			// Same flow as the private overload, but for any grid passed as sender. It calls
			// Cwzz_Voucher_GetTransAssist without a voucher date and takes the operation state
			// from the caller. It leaves bIsPoping alone, does not check quantities, does not
			// recompute the local amount and does not refresh Memo.
			GridInput InputGrid=(GridInput)sender;

			if (InputGrid[CurrentRow,"AccCode"]==null||InputGrid[CurrentRow,"AccCode"].ToString().Trim()=="")
				return 1;

			string sAccCode=InputGrid[CurrentRow,"AccCode"].ToString().Trim();
			//创建操作条件参数表
			DataTable QueryCondition=new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			DataRow dRow=QueryCondition.NewRow();
			dRow["Name"]="AccCode";
			dRow["Value"]=sAccCode;
			QueryCondition.Rows.Add(dRow);
			dRow=QueryCondition.NewRow();
			dRow["Name"]="CompanyID";
			dRow["Value"]=sCompanyID;
			QueryCondition.Rows.Add(dRow);
			
			DataTable ArraySort=new DataTable("ItemSort");
			ArraySort.Columns.Add("ItemClassCode");
			ArraySort.Columns.Add("ItemClassName");
			ArraySort.Columns.Add("ItemCode");
			ArraySort.Columns.Add("ItemName");

			DataRow dr=ArraySort.NewRow();
			dr["ItemClassCode"]=InputGrid[CurrentRow,"ItemClassCode"]==null?"":InputGrid[CurrentRow,"ItemClassCode"].ToString().Trim();
			dr["ItemClassName"]=InputGrid[CurrentRow,"ItemClassName"]==null?"":InputGrid[CurrentRow,"ItemClassName"].ToString().Trim();
			dr["ItemCode"]=InputGrid[CurrentRow,"ItemCode"]==null?"":InputGrid[CurrentRow,"ItemCode"].ToString().Trim();
			dr["ItemName"]=InputGrid[CurrentRow,"ItemName"]==null?"":InputGrid[CurrentRow,"ItemName"].ToString().Trim();

			ArraySort.Rows.Add(dr);

			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_GetTransAssist");
			InputDataSet.Tables.Add(QueryCondition);
			InputDataSet.Tables.Add(ArraySort);
			DataSet OutputDataSet;
			#endregion
            if (StaticVariable.sZENLEREXWebService.Execute(InputDataSet, out OutputDataSet))
            {

                DataTable ReturnTable = OutputDataSet.Tables["AssistItem"];
                DataTable dtAssist;

                if (ReturnTable.Rows.Count > 0)
                {
                    //是否修改凭证的情况
                    if (Check == 1)
                    {
                        if (Cwzz_ProjectNotNull.Trim() == "1")
                        {
                            foreach (DataRow dr2 in ReturnTable.Rows)
                            {
                                if ((dr2["Flag"].ToString().Trim() == "2") || (dr2["Flag"].ToString().Trim() == "3") || (dr2["Flag"].ToString().Trim() == "4"))
                                    dr2["CheckFlag"] = "1";
                            }
                        }

                        foreach (DataRow dr2 in ReturnTable.Rows)
                        {
                            if (dr2["CheckFlag"] != null && dr2["CheckFlag"].ToString().Trim() == "1" &&
                                InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] == null)
                            {
                                MessageWindow.Show("第" + CurrentRow.ToString() + "行辅助核算数据不能为空！",
                                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return -1;
                            }
                        }
                    }
                    else//添加凭证的情况 
                    {
                        foreach (DataRow dr2 in ReturnTable.Rows)
                        {
                            if ((dr2["Flag"].ToString().Trim() == "2") || (dr2["Flag"].ToString().Trim() == "3") || (dr2["Flag"].ToString().Trim() == "4"))
                                InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] = dr2["Value"].ToString().Trim();
                        }


                        //更新行的情况下首先从InputDataSet获得辅助核算数据
                        if (AddNew != 1)
                        {
                            // Unlike the private overload, ForeignCurrCode is also taken from the
                            // grid here.
                            foreach (DataRow dr2 in ReturnTable.Rows)
                            {
                                if (InputGrid[CurrentRow, dr2["Code"].ToString().Trim()] != null && InputGrid[CurrentRow, dr2["Code"].ToString().Trim()].ToString().Trim() != "")
                                    dr2["Value"] = InputGrid[CurrentRow, dr2["Code"].ToString().Trim()].ToString().Trim();
                            }
                        }

                        VoucherAssistant VouAssistant = new VoucherAssistant();
                        VouAssistant.AssistData = ReturnTable;
                        VouAssistant.AllAssistItem = this.AllAssistItem;
                        //辅助核算也增加选项设置
                        VouAssistant.VoucherOptionData = this.OptionTable;
                        VouAssistant.OperationState = iOperationState;
                        VouAssistant.ShowDialog();
                        //如查是保存
                        if (VouAssistant.ResultOK)
                        {
                            dtAssist = VouAssistant.AssistData;
                            foreach (DataRow drAssist in dtAssist.Rows)
                            {
                                InputGrid[CurrentRow, drAssist["Code"].ToString().Trim()] = drAssist["Value"].ToString().Trim();
                            }
                            for (int i = 0; i < AllAssistItem.Count; i++)
                            {
                                if (dtAssist.Select("Code='" + AllAssistItem.GetKey(i) + "'").Length <= 0)
                                {
                                    string sKey = AllAssistItem.GetKey(i);
                                    // A column is cleared only when the grid has a column of that
                                    // name, so a grid without some assistant columns is left
                                    // untouched for those items. The same scan guards every clear
                                    // below.
                                    for (int j = 0; j < InputGrid.Cols.Count; j++)
                                        if (InputGrid.Cols[j].Name == sKey)
                                        {
                                            InputGrid[CurrentRow, sKey] = null;
                                            break;
                                        }
                                }
                                if (AllAssistItem.Get(i) != "" && dtAssist.Select("Code='" + AllAssistItem.Get(i) + "'").Length <= 0)
                                {
                                    string sKey = AllAssistItem.Get(i);
                                    for (int j = 0; j < InputGrid.Cols.Count; j++)
                                        if (InputGrid.Cols[j].Name == sKey)
                                        {
                                            InputGrid[CurrentRow, sKey] = null;
                                            break;
                                        }

                                }

                            }						
                        }
                        else if (AddNew == 1)
                        {
                            for (int i = 0; i < AllAssistItem.Count; i++)
                            {
                                string sKey = AllAssistItem.GetKey(i);

                                for (int j = 0; j < InputGrid.Cols.Count; j++)
                                    if (InputGrid.Cols[j].Name == sKey)
                                    {
                                        InputGrid[CurrentRow, sKey] = null;
                                        break;
                                    }

                                //往下补数，当前行是会计科目		
                                if (AllAssistItem.Get(i) != "")
                                {
                                    sKey = AllAssistItem.Get(i);
                                    for (int j = 0; j < InputGrid.Cols.Count; j++)
                                        if (InputGrid.Cols[j].Name == sKey)
                                        {
                                            InputGrid[CurrentRow, sKey] = null;
                                            break;
                                        }
                                }
                            }
                        }
                        VouAssistant.Dispose();


                    }
                    if (InputGrid[CurrentRow, "ForeignCurrCode"] == null || InputGrid[CurrentRow, "ForeignCurrCode"].ToString().Trim() == "")
                    {
                        InputGrid[CurrentRow, "ForeignCurrCode"] = null;
                        InputGrid[CurrentRow, "ForeignCurrName"] = null;
                        InputGrid[CurrentRow, "FMoney"] = null;
                        InputGrid[CurrentRow, "AccRate"] = null;
                    }

                }
                else
                {
                    // Same blanking as above when the account has no assistant items.
                    for (int i = 0; i < AllAssistItem.Count; i++)
                    {
                        string sKey = AllAssistItem.GetKey(i);

                        for (int j = 0; j < InputGrid.Cols.Count; j++)
                            if (InputGrid.Cols[j].Name == sKey)
                            {
                                InputGrid[CurrentRow, sKey] = null;
                                break;
                            }
                        //往下补数，当前行是会计科目
                        if (AllAssistItem.Get(i) != "")
                        {
                            sKey = AllAssistItem.Get(i);
                            for (int j = 0; j < InputGrid.Cols.Count; j++)
                                if (InputGrid.Cols[j].Name == sKey)
                                {
                                    InputGrid[CurrentRow, sKey] = null;
                                    break;
                                }
                        }
                    }
                }

                InputDataSet.Tables.Remove(QueryCondition);
                InputDataSet.Dispose();
                return 1;
            }
            else
            {
                InputDataSet.Tables.Remove(QueryCondition);
                InputDataSet.Dispose();
                return 0;
            }

		}

		/// <summary>
		/// 当前分录摘要为空时复制上一分录的摘要
		/// </summary>
		private void ChangeCurrentDigest()
		{
			// F9 and ProcessKey handler. In add or edit state, with the grid focused on the Digest
			// column of a row after row 1, an empty summary takes the summary of the row above.
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			if(InputGrid.Cols[InputGrid.Col].Name=="Digest")
			{
				if(this.OperationState==0 || this.OperationState==1)	//新增修改
				{
					if(InputGrid.Focused==true)
					{
						int CurrentRow=InputGrid.Row;
						if(InputGrid.Cols[InputGrid.Col].Name == "Digest" && InputGrid.Row > 1)
							if(InputGrid[CurrentRow,"Digest"]==null || InputGrid[CurrentRow,"Digest"].ToString().Trim()=="")
							{
								// Text and code are copied together so the pair stays consistent.
								InputGrid[CurrentRow,"Digest"]  = InputGrid[(CurrentRow-1),"Digest"];
								InputGrid[CurrentRow,"DigestCode"]  = InputGrid[(CurrentRow-1),"DigestCode"];		
							}
					}
				}
			}
		}

		/// <summary>
		/// Enter handler: when leaving the credit column, the summary is copied down into the next
		/// row if that row's summary is empty. On the grid's last row there is no next row.
		/// </summary>
		private void ChangeNextDigest(int CurrentRow)
		{
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			if(InputGrid.Cols[InputGrid.Col].Name=="MoneyCR")
			{
				// The bound check stops at the grid's last row, where no next row exists.
				if((this.OperationState==0 || this.OperationState==1) && CurrentRow+1 < InputGrid.Rows.Count)	//增加修改
				{
					// Only an empty next summary is filled; a summary already typed is kept.
					if(InputGrid.Rows[CurrentRow+1]["Digest"]==null || InputGrid.Rows[CurrentRow+1]["Digest"].ToString().Trim()=="")
					{
						InputGrid[CurrentRow+1,"Digest"]  = InputGrid[CurrentRow,"Digest"];
						InputGrid[CurrentRow+1,"DigestCode"]  = InputGrid[CurrentRow,"DigestCode"];		
					}
				}
			}
		}

		/// <summary>
		/// 借贷平衡
		/// </summary>
		private void EqualMoney()
		{
			// Space and Oemplus handler. In add or edit state, with the grid focused on an amount
			// cell, it sets the current row's amount so the debit and credit totals become equal,
			// and clears the other side of the row.
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			if(InputGrid.Cols[InputGrid.Col].Name=="MoneyDR" ||InputGrid.Cols[InputGrid.Col].Name=="MoneyCR")
			{
				if(this.OperationState==0 || this.OperationState==1)	//增加修改
				{
					if(InputGrid.Focused==true)
					{
						// Debit case: newMoney = credit total − row credit − (debit total − row
						// debit), the gap left by the other rows; SumDr holds the credit total
						// here. For example, other rows with debit 300 and credit 800 and a row
						// debit of 200 give 800 − 0 − (500 − 200) = 500, so both totals reach 800.
						// A gap of 0 clears the cell.
						if(InputGrid.Cols[InputGrid.Col].Name=="MoneyDR")
						{
							decimal SumDr=0;
							if(InputGrid.GetSumColmnValue("MoneyCR")!=null)
								SumDr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyCR").ToString());
							decimal SumCr=0;
							if(InputGrid.GetSumColmnValue("MoneyDR")!=null)
								SumCr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyDR").ToString());
							decimal ChangedMoney=0;
							if(InputGrid[InputGrid.Row,"MoneyDR"]!=null)
								ChangedMoney=decimal.Parse(InputGrid[InputGrid.Row,"MoneyDR"].ToString());
							decimal ChangedMoney1=0;
							if(InputGrid[InputGrid.Row,"MoneyCR"]!=null)
								ChangedMoney1=decimal.Parse(InputGrid[InputGrid.Row,"MoneyCR"].ToString());
							// The row's credit is cleared before writing, so the row carries one
							// side only.
							InputGrid[InputGrid.Row,"MoneyCR"]=null;
							decimal  newMoney=SumDr-ChangedMoney1-(SumCr-ChangedMoney);
							if(newMoney==0)
								InputGrid[InputGrid.Row,"MoneyDR"]=null;
							else
								InputGrid[InputGrid.Row,"MoneyDR"]=newMoney.ToString();
							InputGrid.SumOperation();
						}
						// Credit case, the mirror: newMoney = debit total − row debit − (credit
						// total − row credit). For example, a debit total of 900, a credit total
						// of 600 and a row credit of 0 give 300 as the row's credit.
						if(InputGrid.Cols[InputGrid.Col].Name=="MoneyCR")
						{
							decimal SumCr=0;
							if(InputGrid.GetSumColmnValue("MoneyCR")!=null)
								SumCr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyCR").ToString());
							decimal SumDr=0;
							if(InputGrid.GetSumColmnValue("MoneyDR")!=null)
								SumDr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyDR").ToString());
							decimal ChangedMoney=0;
							if(InputGrid[InputGrid.Row,"MoneyCR"]!=null)
								ChangedMoney=decimal.Parse(InputGrid[InputGrid.Row,"MoneyCR"].ToString());
							decimal ChangedMoney1=0;
							if(InputGrid[InputGrid.Row,"MoneyDR"]!=null)
								ChangedMoney1=decimal.Parse(InputGrid[InputGrid.Row,"MoneyDR"].ToString());
							InputGrid[InputGrid.Row,"MoneyDR"]=null;
							decimal  newMoney=SumDr-ChangedMoney1-(SumCr-ChangedMoney);
							if(newMoney==0)
								InputGrid[InputGrid.Row,"MoneyCR"]=null;
							else
								InputGrid[InputGrid.Row,"MoneyCR"]=newMoney.ToString();
							
							// Totals are recomputed after the write.
							InputGrid.SumOperation();
						}
				
					}
				
				}

			}
		}
		
		/// <summary>
		/// 显示辅助核算栏目
		/// </summary>
		private void DisplayAssistColumn()
		{
			// Quantity and FMoney start hidden and become visible when any data row has a
			// non-empty quantity or a non-zero foreign amount.
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			InputGrid.Cols["Quantity"].Visible=false;
			InputGrid.Cols["FMoney"].Visible=false;

			// Data rows run from Rows.Fixed for AvailabilityDataRows rows.
			for(int i=InputGrid.Rows.Fixed;i<InputGrid.Rows.Fixed+InputGrid.AvailabilityDataRows;i++)
			{
				if(InputGrid[i,"Quantity"]!=null&&InputGrid[i,"Quantity"].ToString().Trim()!="")
					InputGrid.Cols["Quantity"].Visible=true;
				if(InputGrid[i,"FMoney"]!=null&&InputGrid[i,"FMoney"].ToString().Trim()!=""&&decimal.Parse(InputGrid[i,"FMoney"].ToString().Trim())!=0)
					InputGrid.Cols["FMoney"].Visible=true;
			}
		}
		/// <summary>
		/// 显示辅助核算数据
		/// </summary>
		/// <returns></returns>
		private void DisplayAssistInformation(int CurrentRow) 
		{
			// Builds the Memo text for one row as "Caption：value || " per item, refreshing the
			// unit price first. CurrentRow 0 means the grid's current row.
			string strDisplay="";
			string sValue,sShowStr;
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			if(CurrentRow==0)
				CurrentRow=InputGrid.Row;

			// Price = amount / quantity, rounded by UnitPriceDeci; MoneyDR 250 with Quantity 4
			// gives 62.5. When both amount cells are set, the credit result is the one kept. A
			// zero quantity leaves Price alone.
			if(InputGrid[CurrentRow,"Quantity"]!=null&&InputGrid[CurrentRow,"Quantity"].ToString().Trim()!="")
			{
				decimal Quantity=decimal.Parse(InputGrid[CurrentRow,"Quantity"].ToString().Trim());
				if(Quantity!=0)
				{
					if(InputGrid[CurrentRow,"MoneyDR"]!=null)
						InputGrid[CurrentRow,"Price"]=CommonFunction.UnitPriceDeci(decimal.Parse(InputGrid[CurrentRow,"MoneyDR"].ToString().Trim())/Quantity);
					if(InputGrid[CurrentRow,"MoneyCR"]!=null)
						InputGrid[CurrentRow,"Price"]=CommonFunction.UnitPriceDeci(decimal.Parse(InputGrid[CurrentRow,"MoneyCR"].ToString().Trim())/Quantity);
				}
			}

			//显示辅助核算列
			DisplayAssistColumn();
			//遍历所有的辅助核算项目
			for(int i=0;i<DisplayAssistItem.Count;i++)
			{
				// Items whose cell is null are skipped entirely.
				sValue=DisplayAssistItem.GetKey(i).Trim();
				if(InputGrid[CurrentRow,sValue]!=null)
				{
					string strOption="";
					// Name items get their code in front, for example "D01 Sales" for DeptName
					// with DeptCode D01.
					if(sValue=="HandlerName")
						strOption=InputGrid[CurrentRow,"Handler"].ToString();
					if(sValue=="ProjectName")
						strOption=InputGrid[CurrentRow,"ProjectCode"].ToString();
					if(sValue=="DeptName")
						strOption=InputGrid[CurrentRow,"DeptCode"].ToString();
					if(sValue=="PersonName")
						strOption=InputGrid[CurrentRow,"PersonCode"].ToString();
					if(sValue=="SupplierName")
						strOption=InputGrid[CurrentRow,"SupplierCode"].ToString();
					if(sValue=="CusName")
						strOption=InputGrid[CurrentRow,"CusCode"].ToString();

					if(strOption!="")
						sShowStr=strOption+" "+InputGrid[CurrentRow,DisplayAssistItem.GetKey(i).Trim()].ToString().Trim();
					else
						sShowStr=InputGrid[CurrentRow,DisplayAssistItem.GetKey(i).Trim()].ToString().Trim();
					// The rate shows eight decimals, so 6.5 becomes "6.50000000".
					if(sValue=="AccRate" && sShowStr!="")
						sShowStr=decimal.Parse(sShowStr).ToString("#0.00000000");

					// Price and quantity are rounded by NumberDeci, then trailing zeros and the
					// dot are trimmed, so "12.5000" shows as "12.5".
					if(sValue=="Price"  ||sValue=="Quantity" )
						if(sShowStr!="")
							sShowStr =CommonFunction.NumberDeci(decimal.Parse(sShowStr)).ToString().Trim().TrimEnd('0').TrimEnd('.');
					if(sValue=="FMoney" && sShowStr!="")
						sShowStr =CommonFunction.MoneyDeci(decimal.Parse(sShowStr)).ToString();
				
					
					// Currency name, rate and foreign amount are skipped when the row has no
					// currency or the local one. The local one is StaticVariable.ForeignCurrCode,
					// or "0" when that is empty.
					string strForeignCurrCode=StaticVariable.ForeignCurrCode==string.Empty?"0":StaticVariable.ForeignCurrCode;
					//是否原币核算
					if((sValue=="ForeignCurrName" ||sValue=="AccRate" ||sValue=="FMoney")
						&&(InputGrid[CurrentRow,"ForeignCurrCode"]==null||InputGrid[CurrentRow,"ForeignCurrCode"].ToString().Trim()==""||InputGrid[CurrentRow,"ForeignCurrCode"].ToString().Trim()==strForeignCurrCode))
					{
						continue;
					}

					// Empty and "0" values are left out of the text.
					if(sShowStr!="" && sShowStr!="0")
					{
						
						switch (sValue) 
						{
							// The item value is labelled with the row's item class name instead of
							// a column caption.
							case "ItemName":
								strDisplay=strDisplay+InputGrid[CurrentRow,"ItemClassName"].ToString().Trim()+"："+sShowStr+" || ";
								break;
							case "Quantity":
								// Quantity is followed by the row's unit name.
								strDisplay=strDisplay+InputGrid.Cols[sValue].Caption+"："+sShowStr+" "+InputGrid[CurrentRow,"UnitName"].ToString().Trim()+" || ";
								break;
							default:
								strDisplay=strDisplay+InputGrid.Cols[sValue].Caption+"："+sShowStr+" || ";
								break;
						}
					}				
				}
			}
			// Removes the trailing " || ", four characters, after the last item.
			if(strDisplay.Trim()!="")
				strDisplay=strDisplay.Substring(0,strDisplay.Length-4);

			((MyInputText)this.FindControl("Memo")).TextBoxText=strDisplay;
		}

		/// <summary>
		///初始化显示辅助核算项目的内容
		/// </summary>
		/// <returns></returns>
		private void InitAssistItem()
		{
			// The order of the Add calls is the order of the Memo text.
			DisplayAssistItem=new NameValueCollection();   
			DisplayAssistItem.Add("SSName","1");			//结算方式
			DisplayAssistItem.Add("BillNo","2");			//票据号
			DisplayAssistItem.Add("BillDate","3");			//票据日期
			DisplayAssistItem.Add("ForeignCurrName","4");	//币别
			DisplayAssistItem.Add("FMoney","5");			//原币金额
			DisplayAssistItem.Add("AccRate","6");			//汇率
			DisplayAssistItem.Add("HandlerName","7");		//制单人
			DisplayAssistItem.Add("Quantity","8");			//数量
			DisplayAssistItem.Add("Price","9");				//单价
			DisplayAssistItem.Add("CusName","10");			//客户
			DisplayAssistItem.Add("SupplierName","11");		//供应商
			DisplayAssistItem.Add("DeptName","12");			//部门
			DisplayAssistItem.Add("PersonName","13");		//个人
			DisplayAssistItem.Add("ProjectName","14");		//项目
			DisplayAssistItem.Add("ItemName","15");			//核算项目
			DisplayAssistItem.Add("EndDate","16");			//银行日期
		}
		/// <summary>
		///初始化显示辅助核算项目的内容
		/// </summary>
		/// <returns></returns>
		private void InitAllAssistItem()
		{
			// An empty value means the code has no name column.
			AllAssistItem=new NameValueCollection();									//汉字项目为空表示无此项；
			AllAssistItem.Add("SSCode","SSName");										//结算方式	
			AllAssistItem.Add("BillNo","");												//票据号
			AllAssistItem.Add("BillDate","");							    			//票据日期
			AllAssistItem.Add("ForeignCurrCode","ForeignCurrName");						//币别
			AllAssistItem.Add("FMoney","");												//原币金额
			AllAssistItem.Add("AccRate","");											//汇率
			AllAssistItem.Add("Handler","HandlerName");									//制单人
			AllAssistItem.Add("Quantity","");											//数量
			AllAssistItem.Add("CusCode","CusName");										//客户
			AllAssistItem.Add("SupplierCode","SupplierName");							//供应商
			AllAssistItem.Add("DeptCode","DeptName");									//部门
			AllAssistItem.Add("PersonCode","PersonName");								//个人
			AllAssistItem.Add("ProjectCode","ProjectName");								//项目
			AllAssistItem.Add("ItemCode","ItemName");									//辅助核算项目
			AllAssistItem.Add("ItemClassCode","ItemClassName");							//辅助核算项目大类
			AllAssistItem.Add("EndDate","");											//银行日期
		}
		/// <summary>
		/// 凭证现金流量分配
		/// </summary>
		private void DistributeCashFlow()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				// With nothing loaded there is nothing to allocate.
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				//取凭证主键
				int VoucherMainID=int.Parse(((MyInputText)this.FindControl("VoucherMainID")).TextBoxText);
				// In the auto-transfer window the on-screen id is the temporary one, so the id
				// returned by the last insert is used instead.
				if(SaveButton.Text=="生成")
					VoucherMainID=int.Parse(this.CashFlowVoucherMainID);
				DataTable paradt=new DataTable("QueryCondition");
				paradt.Columns.Add("Name");
				paradt.Columns.Add("Value");

				DataRow dr=paradt.NewRow();
				dr["Name"]="VoucherMainID";
				dr["Value"]=VoucherMainID;
				paradt.Rows.Add(dr);

				// Cwzz_Voucher_Cash reports whether the voucher needs allocation. A ReturnTable
				// row with CashFlag "0" ends silently, and so does an empty ReturnTableOne, which
				// means no entries to allocate.
				DataSet ds;
				//若可以分配则弹出界面
				if(base.PublicServerOperation("Cwzz_Voucher_Cash",paradt,out ds))
				{
					//若当前凭证不需要分配现金则返回
					DataTable dt=ds.Tables["ReturnTable"];
					if(dt.Rows.Count != 0)
						if(dt.Rows[0]["CashFlag"].ToString()=="0")
							return;
					//若没有可分配的分录则返回
					dt=ds.Tables["ReturnTableOne"];
					if(dt.Rows.Count == 0)
						return;
				}
				else
				{
					MessageWindow.Show(ds.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,
						MessageBoxButtons.OK,MessageBoxIcon.Error);
					return;
				}

				//取当前公司的Code

				InputComboBox com=(InputComboBox)CommonFunction.FindControl(this,"CompanyID");

				// The allocation dialog gets the voucher id and the selected company value.
				Cwzz_CashFlowAdjustEdit master= new Cwzz_CashFlowAdjustEdit();
				master.QueryConditionCode=VoucherMainID.ToString();
				master.QueryConditionCompanyID=com.SelectedValue.ToString();
				master.ShowDialog();
			}
		
		}
		/// <summary>
		/// 显示凭证选项
		/// </summary>
		private void ShowOptionWindow()
		{
			// The current options go into the dialog, and whatever it returns replaces OptionTable
			// for all later actions.
			VoucherOption Option=new VoucherOption();
			Option.ReturnOptionData=this.OptionTable;

			Option.ShowDialog();
			this.OptionTable=Option.ReturnOptionData;
		}
		/// <summary>
		/// 初始化选项数据表
		/// </summary>
		/// <returns></returns>
		private void InitVoucherOption(int AutoTransFlag)
		{
			// Builds the single option row; the auto-transfer window gets "0" everywhere.
			OptionTable=new DataTable("VoucherOption");
			OptionTable.Columns.Add("Account");
			OptionTable.Columns.Add("Delete");
			OptionTable.Columns.Add("Print");
			OptionTable.Columns.Add("Check");
			OptionTable.Columns.Add("Total");
			DataRow dr=OptionTable.NewRow();
			if(AutoTransFlag==1)	//从自动转帐新增的为临时不能操作
			{
				dr["Account"]="0";
				dr["Delete"]="0";
				dr["Print"]="0";
				dr["Check"]="0";
				dr["Total"]="0";
			}
			else
			{
				dr["Account"]="1";
				dr["Delete"]="1";
				dr["Print"]="1";
				dr["Check"]="0";
				dr["Total"]="0";
			}

			OptionTable.Rows.Add(dr);

		}
		/// <summary>
		/// 进行大、小写金额转换
		/// </summary>
		/// <param name="MoneyValue"></param>
		/// <returns></returns>
		public string ChangeMoneyToChinese(decimal MoneyValue)
		{
			// Converts an amount into the written Chinese amount by walking its digits from the
			// left, with the unit position stepping down one unit per digit. Traced for 123.45,
			// the digits give 壹佰, 贰拾, 叁元, 肆角 and 伍分, so the result is "壹佰贰拾叁元肆角伍分".
			string DigitChars = ""; //定义大写子串为空
			string UnitChars = "";     //定义单位串
			string AmountText = "";     //用于截取String的子串
			// Worked example for 123.45: the text is "123.45", six characters long, so the length
			// check passes. After the dot is removed the digits are "12345", AmountLength becomes 5
			// and UnitPos becomes 9.
			string Back="";
			int AmountLength=0;
			int UnitPos=0;
			int DigitIndex=0;
			int DigitPos=0;
			int ZeroCount=0;
			//定义大写数据对应的大写数字
			DigitChars = "壹贰叁肆伍陆柒捌玖";     //定义大写子串为空
			//定义大写数据对应的单位
			UnitChars="分角元拾佰仟万拾佰仟亿拾佰仟";
			//将小写转换上为字串
			AmountText=MoneyValue.ToString("###.00");
			//取字符串的长度
			AmountLength=AmountText.Length;

			// A text of 16 characters or more (an amount of 1,000,000,000,000 or above) has more
			// digits than UnitChars has units, so it returns "". Amounts under 0.01, negatives
			// included, also return "".
			if(AmountLength>=16 || MoneyValue<0.01m)
			{
				return "";
			}
			//去小数点,最小数变为分,原小数精度扩大100倍
			AmountText=AmountText.Replace(".","");
			//读整书点数
			AmountLength=AmountLength-1;

			//计算最高位单位在单位串中的位置
			UnitPos=(AmountLength*2)-1;
			// Each digit is turned into a 1-based position in the digit string: a digit d gives
			// 2d-1, so a zero gives -1. SubStringByte works in UTF-16 bytes, two bytes per
			// character, so the byte offset DigitPos-1 lands on the character for d.
			DigitPos=int.Parse(AmountText.Substring(0,1))*2-1;
			// A leading zero writes nothing; a non-zero leading digit writes its digit and unit.
			// For 0.50, "###.00" gives ".50", so the digits "50" start with 伍 and the unit 角.
			if(AmountLength==3 && DigitPos<0)
				Back="";
			else if(DigitPos>0)
				Back=SubStringByte(DigitChars,DigitPos-1,2)+SubStringByte(UnitChars,UnitPos-1,2);
			
			//第二位开始往后扫瞄
			DigitIndex=2;
			// UnitPos moves down two bytes per digit, so it always points at the unit of the digit
			// now being scanned.
			UnitPos-=2;
			// found turns false when a zero in the last place has ended the text with 整.
			bool found=true;
			while(DigitIndex<=AmountLength && found!=false)
			{
				// A non-zero digit appends its digit and unit; a zero enters the inner loop.
				DigitPos=int.Parse(AmountText.Substring(DigitIndex-1,1))*2-1;
				if(DigitPos>0)
				{
					Back=Back+SubStringByte(DigitChars,DigitPos-1,2)+SubStringByte(UnitChars,UnitPos-1,2);
					DigitIndex=DigitIndex+1;
					UnitPos-=2;
				}
				else
				{
					// The inner loop skips a run of zeros. It writes only the group units 元
					// (position 5), 万 (13) and 亿 (21), and one 零 before the next non-zero digit.
					// For 100.00 the zeros write 元 and the last one 整, giving "壹佰元整"; 0.50 gives
					// "伍角整".
					ZeroCount=0;
					while(DigitPos<0)
					{
						// While a run of zeros is being skipped, ZeroCount counts the zero digits
						// scanned below the twelfth unit position of amounts with at least eleven
						// characters. Up to three of them still let the unit at position 13 be
						// written at the end of a group of four digits.
						if(AmountLength>=11 && UnitPos<21)
							ZeroCount=ZeroCount+1;

						if(UnitPos==5 ||(UnitPos==13 && ZeroCount<=3)||UnitPos==21)
							Back=Back+SubStringByte(UnitChars,UnitPos-1,2);
						
						
						// UnitPos 1 is the last place of the amount. A zero there ends the text
						// with "整" and stops the outer loop.
						if(UnitPos==1)
						{
							Back=Back+"整";
							found=false;
							break;
						}
						DigitIndex=DigitIndex+1;
						UnitPos-=2;
						
						// The next digit is read. A non-zero one appends 零 and ends the zero loop,
						// so 105.20 gives "壹佰零伍元贰角整".
						DigitPos=int.Parse(AmountText.Substring(DigitIndex-1,1))*2-1;
						if(DigitPos>0)
						{
							if(AmountLength==3)
								Back=Back+"零";
							else
								Back=Back+"零";
						}
						
					}
					
				}
			}

			// When a "角" follows, the "零" after the first "元" is removed, so the yuan part runs
			// straight into the jiao part; before a lone "分" the "零" stays.
			int YuanPos=Back.IndexOf("元",0)+1;
			int JiaoPos=Back.IndexOf("角",0)+1;
			if(YuanPos!=0&JiaoPos!=0)
			{
				// For example, 100.50 first builds "壹佰元零伍角整"; the 零 after 元 is removed, giving
				// "壹佰元伍角整". For 1.05 no 角 appears, so "壹元零伍分" keeps its 零.
				int ZeroPos=Back.IndexOf("零",YuanPos);
				if(ZeroPos!=-1)
					Back=Back.Remove(ZeroPos,1);
			}
			return Back;

		}
		/// <summary>
		/// 按字符数值达中取出子集
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="Start"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		private string SubStringAll(string Source,int Start,int Length)
		{
			//取出字符串
			string s="";
   
			// Character-based clamp. A start at or past the end gives "", and a length running
			// past the end is cut, so "abc" from 1 for 5 gives "bc".
			if (Start>= Source.Length)
				s="";
			else 
			{
				if (Start+Length>Source.Length)
					Length=Source.Length-Start;
				s=Source.Substring(Start,Length);
			}
			return s; 
		}
		/// <summary>
		/// 按字节数由字符串中取出子集
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="Start"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		private string SubStringByte(string Source,int Start,int Length)
		{
			// UnicodeEncoding is UTF-16 little-endian, two bytes per character in these strings.
			// Start 8 with Length 2 on UnitChars therefore returns its fifth character, 佰.
			System.Text.Encoding ob=new System.Text.UnicodeEncoding();
			byte[] ByStr=ob.GetBytes(Source);
			
			string str="";
			if (Start>= ByStr.Length)
				str="";
			else 
			{
				if (Start+Length>ByStr.Length)
					Length=Source.Length-Start;
				str=ob.GetString(ByStr,Start,Length);
			}
			return str; 
		}

		/// <summary>
		/// 保存凭证到临时表中
		/// </summary>
		private void SaveVoucherTempOperation()
		{
			//数据集变量
			DataSet OutputDataSet;
			//取得界面上的数据并且复制一份
			DataSet VoucherTempDataSet=GetBillData;
			// Copies are taken because a DataTable can belong to only one DataSet at a time, and
			// these tables are added to the input set below.
			DataTable VoucherTempMainData=VoucherTempDataSet.Tables["BillMainDataTable"].Copy();
			DataTable VoucherTempSubData=VoucherTempDataSet.Tables["BillSubDataTable"].Copy();

			//创建传入数据集
			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_UpdateTemp");
			// Writes the on-screen voucher back to the temporary tables through
			// Cwzz_Voucher_UpdateTemp. A failure only shows the message; paging continues.
			InputDataSet.Tables.Add(VoucherTempMainData);
			InputDataSet.Tables.Add(VoucherTempSubData);

			//连接ErpServer服务器
			if(!StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
			{
				MessageWindow.Show(OutputDataSet.Tables[0].Rows[0]["Message"].ToString(),
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// 取自动转帐临时表中的数据
		/// </summary>
		/// <param name="OperationNo">操作号</param>
		private DataTable GetVoucherTempData(int OperationNo)
		{


			// Returns ReturnTable of Cwzz_Voucher_QueryTemp for the operation number. After
			// showing the message from the Exception table, it returns null.
			DataTable QueryCondition=new DataTable("QueryCondition");
			
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			//查询的条件是操作号
			DataRow dr=QueryCondition.NewRow();
			dr["Name"]="OperationNo";
			dr["Value"]=OperationNo;
			QueryCondition.Rows.Add(dr);
			//创建传入数据集
			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryTemp");
			InputDataSet.Tables.Add(QueryCondition);
			DataSet OutputDataSet;
			if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
			{
				DataTable dTable=OutputDataSet.Tables["ReturnTable"];
				return dTable;
			}
			else
			{
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return null;
			}

		}
	
		/// <summary>
		/// 取自动转帐的执行结果
		/// </summary>
		/// <param name="OperationNo">操作号</param>
		private DataTable GetExecuteResult(int OperationNo)
		{
			// Same shape for Cwzz_Voucher_QueryExecuteResult. VoucherBill_Closing counts the
			// returned rows by VouchId.
			DataTable QueryCondition=new DataTable("QueryCondition");
			
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			//查询的条件是操作号
			DataRow dr=QueryCondition.NewRow();
			dr["Name"]="OperationNo";
			dr["Value"]=OperationNo;
			QueryCondition.Rows.Add(dr);
			//创建传入数据集
			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryExecuteResult");
			InputDataSet.Tables.Add(QueryCondition);
			DataSet OutputDataSet;
			if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
			{
				DataTable dTable=OutputDataSet.Tables["ReturnTable"];
			
				return dTable;
			}
			else
			{
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);

				return null;
			}

		}
		#region 事件
		/// <summary>
		/// 输入框变化时进行的操作
		/// </summary>
		private void VoucherBill_InputTextTextChangedLeave(object sender, System.EventArgs e)
		{
            // Only the header text boxes are handled here.
            if (sender.GetType() == typeof(MyInputText))
			{			
				// Kept in the static field so the next voucher entering add state starts with this
				// class.
				if(((MyInputText)sender).Name=="VouchClassCode")
					sClassCode=this.FindControl("VouchClassCode").Text;

				// A new class or date reloads the settings and, with AutoFillSeep on, asks the
				// server for a voucher code. The auto-transfer window skips both, so its codes
				// stay as loaded.
				if(((MyInputText)sender).Name=="VouchClassCode" || ((MyInputText)sender).Name=="VoucherDate")
				{
					if (_AutoTransFlag==1) return;

					GetAcc();
                    if (Cwzz_AutoFillSeep.Trim() == "1")
						this.QueryCheckBreakVoucherCode();
				}
			}
		}

        private void Memo_DoubleClick(object sender, System.EventArgs e)
        {
            // Double-clicking Memo opens the assistant for the current row with AddNew 0. The
            // dialog is prefilled from the row, and cancelling keeps the row apart from the Flag
            // 2, 3 and 4 items written before the dialog opens.
            GridInput InputGrid = (GridInput)this.FindControl(GridInputName);

            string sCompanyID = ((InputComboBox)this.FindControl("CompanyID")).Value.Trim();
            ShowAssistWindow(InputGrid.Row, 0, 0, sCompanyID);
        }

		/// <summary>
		/// 在插入新列之前先进行的判断
		/// </summary>
		private void VoucherBill_InputGridBeforeInsertRow(object sender, GridInput.RowChangeEventArgs e)
		{
			// Refuses an insert when a bank-reconciled entry lies at or below the insert point.
			// Rows whose flag is null are passed over, so every row below is checked.
			GridInput InputGrid=(GridInput)sender;
			int CurrentRow=e.Row;
			// The bound AvailabilityDataRows + 1 includes the last data row. "TRUE" is compared in
			// upper case, so any casing counts as reconciled.
			for(int i=CurrentRow;i<InputGrid.AvailabilityDataRows+1;i++)
			{
				if(InputGrid[i,"BankAuditFlag"]==null)
					continue;
				if(InputGrid[i,"BankAuditFlag"]!=null && InputGrid[i,"BankAuditFlag"].ToString().Trim().ToUpper()=="TRUE")
				{
					MessageWindow.Show("其后存在已经参与银行对帐的分录,不能插入！",
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					e.Cancel=true;
					break;
				}
			}
		}

		/// <summary>
		/// 删除分录前进行校验
		/// </summary>
		private void VoucherBill_InputGridBeforeDeleteRow(object sender, GridInput.RowChangeEventArgs e)
		{
			GridInput InputGrid=(GridInput)sender;
			// An entry with no summary, no account and no amounts is removed without any check or
			// prompt.
			if(InputGrid[e.Row,"Digest"]==null || InputGrid[e.Row,"Digest"].ToString().Trim()=="")
				if(InputGrid[e.Row,"AccCode"]==null || InputGrid[e.Row,"AccCode"].ToString().Trim()=="")
					if(InputGrid[e.Row,"MoneyDR"]==null && InputGrid[e.Row,"MoneyCR"]==null)
						return;

			// A row without a bank flag only needs the confirmation, and only when the Delete
			// option is on.
			if(InputGrid[e.Row,"BankAuditFlag"]==null)
			{
				if(OptionTable.Rows[0]["Delete"].ToString().Trim()=="1")
					if(MessageWindow.Show("确实要删除该分录吗？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes)
						e.Cancel=true;	
			}
			else if(InputGrid[e.Row,"BankAuditFlag"].ToString().Trim().ToUpper()=="TRUE")
			{
				// A reconciled row cannot be deleted.
				e.Cancel=true;
				MessageWindow.Show("该分录已经参与银行对帐,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				// A row whose flag is present but not true is refused when any row from it
				// downward is reconciled; otherwise it is confirmed like the first case.
				int CurrentRow=e.Row;
				for(int i=CurrentRow;i<InputGrid.AvailabilityDataRows+1;i++)
				{
					if(InputGrid[i,"BankAuditFlag"]!=null && InputGrid[i,"BankAuditFlag"].ToString().Trim().ToUpper()=="TRUE")
					{
						MessageWindow.Show("其后存在已经参与银行对帐的分录,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
						e.Cancel=true;
						return;
					}
				}
				if(OptionTable.Rows[0]["Delete"].ToString().Trim()=="1")
					if(MessageWindow.Show("确实要删除该分录吗？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes)
						e.Cancel=true;
			}
		}



		/// <summary>
		/// 单元格编辑前片段，对编辑器设置
		/// </summary>
		private void InputGrid_BeforeEdit(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
		{
			GridInput InputGrid=(GridInput)sender;
			// Reconciled rows cannot be edited. Otherwise, for the account column, the current
			// code is stored in AccCodeBeforeEdit, or "" when the cell is empty.
			if(InputGrid[e.Row,"BankAuditFlag"]==null)
			{
				if(InputGrid.Cols[e.Col].Name == "AccCode")
					if(InputGrid[e.Row,e.Col]!=null)
						AccCodeBeforeEdit=InputGrid[e.Row,e.Col].ToString().Trim();
					else
						AccCodeBeforeEdit="";
			}
			else if(InputGrid[e.Row,"BankAuditFlag"].ToString().Trim().ToUpper()=="TRUE")
			{
				e.Cancel=true;
			}
			else
			{
				if(InputGrid.Cols[e.Col].Name == "AccCode")
					if(InputGrid[e.Row,e.Col]!=null)
						AccCodeBeforeEdit=InputGrid[e.Row,e.Col].ToString().Trim();
					else
						AccCodeBeforeEdit="";
			}

		}

		/// <summary>
		/// 选中新的行的时候弹出辅助核算窗口
		/// </summary>
		private void InputGrid_RowChange(object sender, GridInput.RowChangeEventArgs e)
		{
			// Row 0 is the header row and has no entry.
			if(e.Row==0)
				return;

			DisplayAssistInformation(e.Row);
			GridInput InputGrid=(GridInput)sender;
			// Runs the balance check for the newly selected row. A refusal sets the grid row back
			// to it.
			JudgeGridRowCol(InputGrid,e.Row);
		}
		/// <summary>
		/// 检查借贷是否平衡
		/// </summary>
		/// <returns></returns>
		private bool BalanceOperation(decimal MoneyDr,decimal MoneyCr,string AccCode,string sRowNote)
		{
            // Sends debit, credit and account to Cwzz_Voucher_BalanceOperation. A failure shows
            // the row note plus the server message as a Yes/No question, and Yes accepts the row
            // anyway.
            if (!IsBalance) return true;

			//创建操作条件参数表
			DataTable QueryCondition=new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			DataRow dRow=QueryCondition.NewRow();
			dRow["Name"]="MoneyDr";
			dRow["Value"]=MoneyDr;
			QueryCondition.Rows.Add(dRow);

			dRow=QueryCondition.NewRow();
			dRow["Name"]="MoneyCr";
			dRow["Value"]=MoneyCr;
			QueryCondition.Rows.Add(dRow);

			dRow=QueryCondition.NewRow();
			dRow["Name"]="AccCode";
			dRow["Value"]=AccCode;
			QueryCondition.Rows.Add(dRow);
			
			//创建传入数据集
			DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_BalanceOperation");
			InputDataSet.Tables.Add(QueryCondition);
			
			//创建传出参数
			DataSet OutputDataSet;
			//连接ErpServer服务器
			if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
			{
				return true;
			}
			else
			{
				string Message=sRowNote.Trim()+OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString();
				if(MessageWindow.Show(Message,StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Error)==DialogResult.Yes)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

		}
		/// <summary>
		/// 关闭窗体的时提示
		/// </summary>
		private void VoucherBill_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//如果是结转的情况下退出前进行判断
			if(_AutoTransFlag == 1)
			{
                
                // Only the auto-transfer window asks before closing. Rows with VouchId > 0 were
                // generated and rows with VouchId 0 were not; if any are left, No cancels the
                // close. A null or empty result closes without asking.
                int ResultCount = 0;
				int ResultCount1 = 0;
				//取得执行结果
				DataTable ResultTable=GetExecuteResult(_OperationNumber);
				
				if(ResultTable!=null && ResultTable.Rows.Count>0)
				{
					ResultCount=ResultTable.Select("VouchId>0").Length;
					ResultCount1=ResultTable.Select("VouchId=0").Length;
				}

				//如果没有结转完成则出于提示阶段
                if (ResultCount1 > 0)
                {
                    if (MessageWindow.Show("已结转 " + ResultCount + " 张,未结转 " + ResultCount1 + " 张,请确认是否退出？", StaticVariable.MessageBoxTitle,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        e.Cancel = true;
                }
			}
		}

		/// <summary>
		/// 工具栏状态变化
		/// </summary>
		private void ToolState()
		{
			// Enables buttons per state. The auto-transfer block after the switch runs last and
			// overrides it.
			switch(this.OperationState)
			{
				case 0:		//增加
					this.PrinButton.Enabled=false;
					this.PrivButton.Enabled=false;
					this.AddButton.Enabled=false;
					this.UpdateButton.Enabled=false;
					this.DelButton.Enabled=false;
					this.SaveButton.Enabled=true;
					this.QuitButton.Enabled=true;
					this.HeadRowButton.Enabled=false;
					this.TopRowButton.Enabled=false;
					this.DownRowButton.Enabled=false;
					this.EndRowButton.Enabled=false;
					this.CheckButton.Enabled=false;
					this.AbandonCheckButton.Enabled=false;
					this.CashButton.Enabled=false;
					this.CashierButton.Enabled=false;
					this.ErrorButton.Enabled=false;
					this.FindControl("ErrorFlag").Visible=false;
					this.BillButton.Enabled=false;
					this.DetailButton.Enabled=false;
					this.CommonVoucherButton.Enabled=true;
					this.BalanceButton.Enabled=true;
					// Prefills the class remembered from any voucher form, as long as one has been
					// entered.
					if(sClassCode!=null)
					this.FindControl("VouchClassCode").Text=sClassCode;
					DisplayAssistColumn();						//增加时补充日期及类别

					break;

				case 1:		//修改
					this.PrinButton.Enabled=false;
					this.PrivButton.Enabled=false;
					this.AddButton.Enabled=false;
					this.UpdateButton.Enabled=false;
					this.DelButton.Enabled=false;
					this.SaveButton.Enabled=true;
					this.QuitButton.Enabled=true;
					this.CheckButton.Enabled=false;
					this.AbandonCheckButton.Enabled=false;
					this.CashButton.Enabled=false;
					//出纳签字均可以
					this.CashierButton.Enabled=true;
					this.ErrorButton.Enabled=false;
					
					this.HeadRowButton.Enabled=false;
					this.TopRowButton.Enabled=false;
					this.DownRowButton.Enabled=false;
					this.EndRowButton.Enabled=false;
					this.BillButton.Enabled=true;
					this.DetailButton.Enabled=false;
					this.CommonVoucherButton.Enabled=false;
					this.BalanceButton.Enabled=true;
					DisplayAssistColumn();
					break;
				
				case 2:		//浏览
					this.AddButton.Enabled=true;
					this.UpdateButton.Enabled=true;
					this.DelButton.Enabled=true;
					this.SaveButton.Enabled=false;
					this.QuitButton.Enabled=false;
					this.HeadRowButton.Enabled=true;
					this.TopRowButton.Enabled=true;
					this.DownRowButton.Enabled=true;
					this.EndRowButton.Enabled=true;
					this.CheckButton.Enabled=true;
					this.AbandonCheckButton.Enabled=true;
					this.CashButton.Enabled=true;
					this.CashierButton.Enabled=true;
					this.ErrorButton.Enabled=true;
					this.PrinButton.Enabled=true;
					this.PrivButton.Enabled=true;
					this.BillButton.Enabled=true;
					this.DetailButton.Enabled=true;
					this.CommonVoucherButton.Enabled=true;
					this.BalanceButton.Enabled=true;
					DisplayAssistColumn();
					break;

			}


			//自动转帐窗口的工具栏状态变化
			if(this._AutoTransFlag==1)
			{
				// The auto-transfer window hides the add, edit, delete, check, uncheck, quit,
				// cash, cashier, error and option buttons. It keeps save and paging enabled
				// whatever the state.
				this.AddButton.Enabled=false;
				this.AddButton.Visible=false;
				this.UpdateButton.Enabled=false;
				this.UpdateButton.Visible=false;
				this.DelButton.Enabled=false;
				this.DelButton.Visible=false;
				this.CheckButton.Enabled=false;
				this.CheckButton.Visible=false;
				this.QuitButton.Enabled=false;
				this.QuitButton.Visible=false;
				this.AbandonCheckButton.Enabled=false;
				this.AbandonCheckButton.Visible=false;
				this.CashButton.Enabled=false;
				this.CashButton.Visible=false;
				this.CashierButton.Enabled=false;
				this.CashierButton.Visible=false;
				this.ErrorButton.Enabled=false;
				this.ErrorButton.Visible=false;
				this.OptionButton.Enabled=false;
				this.OptionButton.Visible=false;
				this.toolBarButton1.Visible=false;
				this.toolBarButton3.Visible=false;
				this.toolBarButton5.Visible=false;
				this.toolBarButton7.Visible=false;
				this.BillButton.Visible=true;
				this.SaveButton.Enabled=true;
				this.HeadRowButton.Enabled=true;
				this.TopRowButton.Enabled=true;
				this.DownRowButton.Enabled=true;
				this.EndRowButton.Enabled=true;

				//只有在数据显示出来后才可以预览，浏览状态
				if (this.OperationState==2)
				{
					// Print and preview are enabled only in browse state, when a voucher is shown.
					this.PrinButton.Enabled=true;
					this.PrivButton.Enabled=true;
				}
				else
				{
					this.PrinButton.Enabled=false;
					this.PrivButton.Enabled=false;
				}


				//加入凭证时补完缺失数据
				this.DisplayAssistColumn();
			}


		}
		/// <summary>
		/// 按条件设置工具栏状态
		/// </summary>
		private void ToolStateData()
		{
			//如审核标记有记录，则禁用审核按钮，有效审核弃审按钮
			if(this.FindControl(CheckObjectCode).Text.Trim()!="" && this.FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				// A checked voucher can be unchecked but not checked again, and an unchecked one
				// the other way round.
				CheckButton.Enabled=false;
				AbandonCheckButton.Enabled=true;
			}
			else
			{
				CheckButton.Enabled=true;
				AbandonCheckButton.Enabled=false;
			}
		}
		/// <summary>
		/// 窗体状态改变的时操作
		/// </summary>
		private void BrowseOperation()
		{
			// Reloads the current voucher with the current query procedure and refreshes
			// everything derived from it. It runs after load, save, delete, quit and every page
			// move.
			this.FindControl("PrintModel").Enabled=true;
            DataSet OutputDataSet;
            if (base.QueryOperation(this.ServerQueryOperationObjectCode, out OutputDataSet))
            {
                // BillBrowseData fills the header and the grid from the output.
                base.BillBrowseData(OutputDataSet, false);

                GridInput InputGrid = (GridInput)this.FindControl(GridInputName);
                // The debit total written out in Chinese goes into the AccName and Memo total
                // cells, so a total of 100 shows "壹佰元整".
                decimal SumDr = decimal.Parse(InputGrid.GetSumColmnValue("MoneyDR") == null ? "0" : InputGrid.GetSumColmnValue("MoneyDR").ToString());
                string ChineseValue = ChangeMoneyToChinese(SumDr);
                InputGrid.SetSumColmnValue("AccName", ChineseValue);
                InputGrid.SetSumColmnValue("Memo", ChineseValue);

                DisplayAssistColumn();

                if (_AutoTransFlag == 1)
                {
                    // A temporary voucher whose code is empty or "0" gets an id and a code from
                    // GetBillIdCode for its company, date and class. With no company selected the
                    // method returns here, before the state is set at the end.
                    if (this.FindControl(BillCodeObjectCode).Text.Trim() == "" || this.FindControl(BillCodeObjectCode).Text.Trim() == "0")
                    {
                        InputComboBox sCompany = (InputComboBox)this.FindControl("CompanyID");
                        if (sCompany.SelectedValue == null) return;
                        string sMainID, sBillCode;
                        if (base.GetBillIdCode(sCompany.SelectedValue.ToString(), base.BillIdNumberCode, base.FindControl(base.GetKyYearPeriodDateObjectCode).Text, this.FindControl("VouchClassCode").Text, false, out sMainID, out sBillCode))
                        {
                            TmpVoucherMainID = sMainID;
                            this.FindControl(BillCodeObjectCode).Text = sBillCode;
                        }
                    }

                    // In the auto-transfer window the maker is always the current user.
                    this.FindControl("Maker").Text = StaticVariable.OperationUserCode;
                    this.FindControl("MakerName").Text = StaticVariable.OperationUserName;

                    // VouchId > 0 means this temporary voucher has already been generated, which
                    // shows the Created label.
                    if (int.Parse(OutputDataSet.Tables["BillMainDataTable"].Rows[0]["VouchId"].ToString().Trim()) > 0)
                        this.FindControl("Created").Visible = true;
                    else
                        this.FindControl("Created").Visible = false;
                }
                else
                {
                    // Outside auto-transfer, the ErrorFlag label follows the stored flag; case is
                    // ignored.
                    if (OutputDataSet.Tables["BillMainDataTable"].Rows[0]["ErrorFlag"].ToString().Trim().ToUpper() == "TRUE")
                        this.FindControl("ErrorFlag").Visible = true;
                    else
                        this.FindControl("ErrorFlag").Visible = false;
                }

                // During a copy the check buttons keep their current state.
                if (!Copy)
                    ToolStateData();
            }
            else
            {
                // In browse state a failed load clears the inputs. The message shows only when an
                // output set came back.
                if (OperationState == 2)
                    base.BillInputControlResume();

                if (OutputDataSet != null)
                    MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

            // A generated voucher goes to browse state and an ungenerated temporary voucher to
            // edit state; ordinary vouchers keep their state.
            if (this.FindControl("Created").Visible)
                base.OperationState = 2;
            else if (_AutoTransFlag == 1)
                base.OperationState = 1;

		}
		/// <summary>
		/// 保存按钮的操作
		/// </summary>
		private void SaveButtonOperation()
		{
			// Fresh account settings are loaded before any check.
			StaticVariable.RefreshAccInformation();
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			//自动转帐窗口保存时判断修改标记
			if (_AutoTransFlag==1 && this.FindControl("Created").Visible)
			{
				// A temporary voucher that was already generated cannot be generated again.
				MessageWindow.Show("不能重复生成凭证！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}


            // Base validation runs without the server balance check; the rows are checked one at a
            // time below instead.
            IsBalance = false;

            //分析金额，检查输入是否有效
            if (!base.BillDataValidity()) { IsBalance = true; return; }
            IsBalance = true;

			decimal SumDr,SumCr;   
			SumDr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyDR")==null?"0":InputGrid.GetSumColmnValue("MoneyDR").ToString());
			SumCr=decimal.Parse(InputGrid.GetSumColmnValue("MoneyCR")==null?"0":InputGrid.GetSumColmnValue("MoneyCR").ToString());
		
			//明细科目检查余额是否为负数
			for(int i=InputGrid.Rows.Fixed;i<InputGrid.AvailabilityDataRows+InputGrid.Rows.Fixed;i++)
			{
                // Each data row is checked against its account balance, and the first refusal ends
                // the save.
                if (!JudgeGridRowCol(InputGrid, i)) return;
			}	
			
			//如果表格中的行数小于2，则抛出异常
			if(InputGrid.AvailabilityDataRows<2)
			{
				// A voucher needs at least two entries.
				MessageWindow.Show("凭证分录数不能小于2！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			//如果凭证借贷不平则抛出异常，否则显示金额大写
			if(SumDr==SumCr)
			{
				// Only equal totals are saved. The amount in words goes into the AccName total
				// cell.
				string ChineseValue=ChangeMoneyToChinese(SumDr);
				InputGrid.SetSumColmnValue("AccName",ChineseValue);
			}
			else
			{
				MessageWindow.Show("凭证借贷不平衡！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			//显示辅助核算窗口
			for(int i=1;i<InputGrid.AvailabilityDataRows+1;i++)
			{
				// Validation pass with Check 1, so no dialog opens. A -1 at the first row missing
				// a required item ends the save.
				string sCompanyID=((InputComboBox)this.FindControl("CompanyID")).Value.Trim();
				if(this.ShowAssistWindow(i,1,0,sCompanyID)==-1)
					return;
			}
			//如果是非原币核算科目凭证录入，所有分录的原币信息都为null
			for(int i=1;i<InputGrid.AvailabilityDataRows+1;i++)
			{
				// Rows whose ForeignFlag is not true lose their foreign data: FMoney becomes "0",
				// the currency null and the rate "0".
				if(InputGrid[i,"ForeignFlag"]==null || (bool.Parse(InputGrid[i,"ForeignFlag"].ToString())==false))
				{
					InputGrid[i,"FMoney"]="0";
					InputGrid[i,"ForeignCurrCode"]=null;
					InputGrid[i,"AccRate"]="0";
				}
			}

			//科目币别验证
			if(_AutoTransFlag == 1)
			{
				// In auto-transfer, each row whose account carries a currency must use that
				// currency. Otherwise the row number and both codes are shown and the save ends.
				string sKeyPreSubjectForeignCurrCode="";
				string sKeyForeignCurrCode="";
				string sResult="";
				
				//发现科目币别和分录币别不一致则返回
				for (int i=1;i<InputGrid.AvailabilityDataRows+1;i++)
				{
					if(InputGrid[i,"AccForeignCurrCode"]!=null 
						&& InputGrid[i,"AccForeignCurrCode"].ToString().Trim()!="")
					{
						sKeyPreSubjectForeignCurrCode=InputGrid[i,"AccForeignCurrCode"].ToString().Trim();
						sKeyForeignCurrCode=InputGrid[i,"ForeignCurrCode"].ToString().Trim();
						if(sKeyPreSubjectForeignCurrCode != sKeyForeignCurrCode)
						{
							sResult="第" + i+ "行分录币别["+sKeyForeignCurrCode + "]"+
								     "与科目币别[" + sKeyPreSubjectForeignCurrCode+ "]"+
								     "不一致！";
							MessageWindow.Show(sResult,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
							
							return;
						}
					}
				}
			}
			

            // base.GetBillData is what is sent; the VoucherParameter table is added to it.
            DataSet SendDataSet = base.GetBillData;
            DataTable paraTable = new DataTable("VoucherParameter");

            paraTable.Columns.Add("AutoTransFlag");
            paraTable.Columns.Add("MessFlag");
            paraTable.Columns.Add("AutoFillSeep");
            paraTable.Columns.Add("HandInsertCode");

            // MessFlag is "1" in both modes. AutoFillSeep and HandInsertCode are read fresh from
            // the settings rather than from the cached fields.
            DataRow dr = paraTable.NewRow();
            if (_AutoTransFlag == 1)
            {
                dr["AutoTransFlag"] = "1";//自动转帐标志
                dr["MessFlag"] = "1";	//自动转帐无提示信息
            }
            else
            {
                dr["AutoTransFlag"] = "0";//自动转帐标志
                dr["MessFlag"] = "1";	//普通录入提示信息

            }
            //自动补数的情况
            dr["AutoFillSeep"] = StaticVariable.GetAccInformation("Cwzz_AutoFillSeep").Trim();
            dr["HandInsertCode"] = StaticVariable.GetAccInformation("Cwzz_HandInsertCode").Trim();
            paraTable.Rows.Add(dr);
            SendDataSet.Tables.Add(paraTable);

            switch (this.OperationState)
            {
                // Add state inserts and goes to browse on success. A failure shows the message and
                // returns, skipping cash flow and reload.
                case 0:
                    DataSet InsertOutput;
                    if (base.SaveOperation(this.ServerInsertOperationObjectCode, SendDataSet, out InsertOutput))
                        base.OperationState = 2;
                    else
                    {
                        MessageWindow.Show(InsertOutput.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    break;

                // The auto-transfer window uses the insert procedure even in edit state. On
                // success the Created label shows, the form moves to the next temporary voucher,
                // and the returned MainId is kept for the cash-flow step.
                case 1:
                    //判断是否是转帐的窗口，则不判断插入和更新
                    if (_AutoTransFlag == 1)
                    {
                        //保存凭证成功则凭证生成标记为否
                        if (base.SaveOperation(this.ServerInsertOperationObjectCode, SendDataSet, out InsertOutput))
                        {
                            this.FindControl("Created").Visible = true;

                            //生成后自动笔头上翻一页
                            this.DownRowButtonOperation();

                            //生成临时主键号以便现金流量分配
                            this.CashFlowVoucherMainID = InsertOutput.Tables["BillIdCode"].Rows[0]["MainId"].ToString();

                            // After the page move, Created, and therefore the state, describes the
                            // voucher the move loaded. If no move happened, it still describes the
                            // one just saved.
                            if (this.FindControl("Created").Visible)
                                base.OperationState = 2;
                            else if (_AutoTransFlag == 1)
                                base.OperationState = 1;
                        }
                        else
                        {
                            MessageWindow.Show(InsertOutput.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        // An ordinary edit saves with the update procedure and records the current
                        // user as modifier.
                        DataSet UpdateOutput;
                        if (base.SaveOperation(this.ServerUpdateOperationObjectCode, SendDataSet, out UpdateOutput))
                        {
                            base.OperationState = 2;
                            this.FindControl("Modifier").Text = StaticVariable.OperationUserCode.Trim();
                            this.FindControl("ModifierName").Text = StaticVariable.OperationUserName.Trim();
                        }
                        else
                        {
                            MessageWindow.Show(UpdateOutput.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }

                    break;
            }

            // With CashFlueImmediately on, allocation opens for the saved voucher. In
            // auto-transfer that voucher is the one in CashFlowVoucherMainID.
            if (Cwzz_CashFlueImmediately.Trim() == "1")
                DistributeCashFlow();

            this.FindControl("PrintModel").Enabled = true;

            // Reloads so the screen shows what the server stored.
            BrowseOperation();
        }

		/// <summary>
		/// 删除按钮操作
		/// </summary>
		private void DelButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				// Deletion is refused, in this order, when nothing is loaded, the voucher is
				// checked, its maker is not the current user, or it is marked wrong.
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			//判断该单据是否已经审核，如已审核，不可删除
			else if(this.FindControl(CheckObjectCode).Text.Trim()!="" && this.FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				MessageWindow.Show("该单据已审核,不能删除！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else if(this.FindControl("Maker")!=null && this.FindControl("Maker").Text.Trim()!=StaticVariable.OperationUserCode.Trim())
			{
				MessageWindow.Show("非本人凭证,不能删除！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else if(this.FindControl("ErrorFlag").Visible)
			{
				MessageWindow.Show("该单据已标错,不能删除！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else 
			{
                // Without a base condition there is nothing to delete.
                if (QueryCondition == null) return;

				if(MessageWindow.Show("请确认是否删除该单据？",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.No)
					return;

				DataSet OutputDataSet;
				// On success the inputs are cleared and, if a condition is still set, the form
				// reloads.
				if(base.DeleteOperation(this.ServerDelOperationObjectCode,out OutputDataSet))
				{
					base.BillInputControlResume();
					if (QueryCondition != null)
						this.BrowseOperation();
				}
				else
					MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// 修改按钮的操作
		/// </summary>
		private void UpdateButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				// Editing is refused when nothing is loaded or the voucher is marked wrong,
				// checked or signed by the cashier; otherwise the form enters edit state.
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else if(this.FindControl("ErrorFlag").Visible)
			{
				MessageWindow.Show("该单据已标错,不能修改！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			//判断该单据是否已经审核，如已审核，不可修改
			else if(this.FindControl(CheckObjectCode).Text.Trim()!="" && this.FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				MessageWindow.Show("该单据已审核,不能修改！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			//判断出纳是否已经签字
			else if(this.FindControl("Casher").Text.Trim()!="" && this.FindControl("Casher").Text.Trim()!="null")
			{
				MessageWindow.Show("该凭证出纳已签字,不能修改！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				base.OperationState=1;												//修改的时候工具栏也已经改变
			}
		
	
		}
		/// <summary>
		/// 放弃操作
		/// </summary>
		private void QuitButtonOperation()
		{
			//恢复浏览状态
			base.OperationState=2;

			// Edits are discarded by clearing the inputs and reloading the stored voucher.
			base.BillInputControlResume();	
			if (QueryCondition!=null)		
				BrowseOperation();
		}
		/// <summary>
		/// 弃审按钮的操作
		/// </summary>
		private void AbandonCheckButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else if(this.FindControl("Checker")!=null && this.FindControl("Checker").Text.Trim()!=StaticVariable.OperationUserCode.Trim())
			{
				// Only the user who checked a voucher may uncheck it. Without a Checker control
				// this test is skipped.
				MessageWindow.Show("非本人审核凭证,不能弃审！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				// A copy of the base condition is sent.
				DataTable QueryCondition=this.QueryCondition.Copy();
				//按照传过來的参数执行ERP操作
				DataSet OutputDataSet;
				// On success the checker fields are blanked and the check buttons swap back.
				if(base.CheckOperation(this.ServerAbandonCheckOperationObjectCode,QueryCondition,out OutputDataSet))
				{
					this.FindControl("CheckerName").Text="";
					this.FindControl(base.CheckObjectCode).Text="";
					this.ToolStateData();
				}
				else
					MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
	
	
		}

        /// <summary>
        /// 显示单据
        /// </summary>
        private void DisplayBillWindow()
        {
            // Opens the business documents behind the voucher. The auto-transfer window first
            // needs the voucher generated, and maps its temporary id to the real one through
            // Cwzz_Voucher_RealVoucherMainID.
            DisplayBill Bill = new DisplayBill();
            if (_AutoTransFlag == 0)
            {
                Bill.VoucherMainID = this.FindControl(base.BillIDObjectCode).Text;
            }
            else
            {
                DataTable queryConditionTable = new DataTable("dtMainID");
                queryConditionTable.Columns.Add("MainID");

                DataRow dr = queryConditionTable.NewRow();

                if (!this.FindControl("Created").Visible)
                {
                    MessageWindow.Show("该凭证尚为生成,无法关联！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                }

                dr["MainID"] = this.FindControl(base.BillIDObjectCode).Text;
                queryConditionTable.Rows.Add(dr);

                DataSet OutputDataSet;

                if (base.PublicServerOperation("Cwzz_Voucher_RealVoucherMainID", queryConditionTable, out OutputDataSet))
                {
                    Bill.VoucherMainID = OutputDataSet.Tables["MainID"].Rows[0]["RealVoucherMainID"].ToString();
                }
                else
                {
                    MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            }

            Bill.ShowDialog();

        }

		/// <summary>
		/// 审核按钮的操作
		/// </summary>
		private void CheckButtonOperation()
		{
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			//判断能否自己审核自己
			else if(Cwzz_MakerNotChecker.Trim()=="1" && ((MyInputText)FindControl("Maker")).TextBoxText.Trim()==StaticVariable.OperationUserCode)
			{
				// With MakerNotChecker on, a maker cannot check their own voucher.
				MessageWindow.Show("制单审核不能为同一人！",StaticVariable.MessageBoxTitle,
					MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			else
			{
				
				// Rows are added to a copy, so base.QueryCondition keeps only the voucher id while
				// the checker and the check time go to the server with it.
				DataTable QueryCondition=this.QueryCondition.Copy();

				DataRow dRow=QueryCondition.NewRow();
				dRow["Name"]="Checker";
				dRow["Value"]=StaticVariable.OperationUserCode;
				QueryCondition.Rows.Add(dRow);
			
				dRow=QueryCondition.NewRow();
				dRow["Name"]="CheckDate";
				dRow["Value"]=StaticVariable.NewDateTime.ToString();
				QueryCondition.Rows.Add(dRow);
				//对取得的数据进行操作
				DataSet OutputDataSet;
				if(base.CheckOperation(this.ServerCheckOperationObjectCode,QueryCondition,out OutputDataSet))
				{
					//显示审核人名字
					this.FindControl(base.CheckObjectCode).Text=StaticVariable.OperationUserCode;
					this.FindControl("CheckerName").Text=StaticVariable.OperationUserName;
					//弃审和审核按钮换位置。

					this.ToolStateData();
					// With the Check option on, the form moves to the next voucher after checking.
					if(OptionTable.Rows[0]["Check"].ToString().Trim()=="1")
						this.DownRowButtonOperation();
				}
				else
					MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// 笔头操作
		/// </summary>
		private void HeadRowButtonOperation()
		{
			// In auto-transfer, an ungenerated voucher is written back to the temporary tables
			// after the page move but before BrowseOperation reloads the controls, so GetBillData
			// reads the screen being left. The other paging methods follow the same order.
			if(base.HeadPage())
			{
                if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
				BrowseOperation();
			}
               

		}
		/// <summary>
		/// 笔尾操作
		/// </summary>
		private void EndRowButtonOperation()
		{
			if(base.EndPage())
			{
                if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
				BrowseOperation();
			}

		}
		/// <summary>
		/// 上翻一页的操作
		/// </summary>
		private void TopRowButtonOperation()
		{
			// At the first voucher TopPage fails and the form falls back to HeadPage.
			if(base.TopPage())
			{
                if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
				BrowseOperation();
			}
			else
			{
				if(base.HeadPage())
				{
                    if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
					BrowseOperation();
				}
			}

		}
		/// <summary>
		/// 下翻一页的操作
		/// </summary>
		private void DownRowButtonOperation()
		{
			// At the last voucher DownPage fails and the form falls back to EndPage.
			// SaveButtonOperation also calls this after generating a voucher.
			if(base.DownPage())
			{
				//生成时是自动转帐窗口的，则备份
				if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
				BrowseOperation();
			}
			else
			{
				if(base.EndPage())
				{
					//生成时是自动转帐窗口的，则备份
					if (_AutoTransFlag == 1 && !this.FindControl("Created").Visible) SaveVoucherTempOperation();
					BrowseOperation();
				}
			}
		}
		/// <summary>
		/// 操作状态发生变化时的操作
		/// </summary>
		private void VoucherBill_OperationStateChange(object sender, System.EventArgs e)
		{
			// Buttons are reset for the new state; in browse state the check buttons then follow
			// the loaded voucher.
			this.ToolState();
		
			if(this.OperationState==2)                        //浏览状态
				this.ToolStateData();

		

		}
		/// <summary>
		/// 单击工具栏按钮
		/// </summary>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
            // Buttons without a Tag, such as separators, are ignored. The permission check runs
            // before any action.
            if (e.Button.Tag == null) return;
            if (!SecurityOperation(sender, e.Button.Tag.ToString())) return;

            switch (e.Button.Tag.ToString())
            {
                // Actions that depend on the settings call GetAcc first.
                case "AddButton":				//增加
                    this.OperationState = 0;
                    // Add moves focus to the Doc control.
                    this.FindControl("Doc").Focus();
                    GetAcc();
                    break;
                case "UpdateButton":			//修改
                    GetAcc();
                    this.UpdateButtonOperation();
                    break;
                case "QuitButton":				//放弃
                    this.QuitButtonOperation();
                    DisplayAssistColumn();
                    break;
                case "SaveButton":				//保存
                    GetAcc();
                    this.SaveButtonOperation();
                    break;
                case "DelButton":				//删除
                    this.DelButtonOperation();
                    break;
                case "CheckButton":				//审核
                    GetAcc();
                    this.CheckButtonOperation();
                    break;
                case "AbandonCheckButton":		//弃审
                    GetAcc();
                    this.AbandonCheckButtonOperation();
                    break;
                case "ErrorButton":				//标错
                    this.ErrorButtonOperation();
                    break;
                case "CashButton":				//分配现金流量
                    this.DistributeCashFlow();
                    break;
                case "CashierButton":			//出纳签字
                    this.CashierButtonOperation();
                    break;
                case "OptionButton":			//凭证选项
                    this.ShowOptionWindow();
                    break;
                case "BillButton":				//单据
                    DisplayBillWindow();
                    break;
                case "HeadRowButton":			//首行
                    this.HeadRowButtonOperation();
                    break;
                case "EndRowButton":			//末行
                    this.EndRowButtonOperation();
                    break;
                case "TopRowButton":			//上张
                    this.TopRowButtonOperation();
                    break;
                case "DownRowButton":			//下张
                    this.DownRowButtonOperation();
                    break;
                case "SysHelpButton":			//系统帮助
                    // Help is raised as an F1 key press on the form.
                    this.OnKeyDown(new KeyEventArgs(Keys.F1));
                    break;
                case "ExitButton":				//退出
                    this.Close();
                    break;
                case "PrivButton":				//打印预览
                    this.PrinButtonOperation(true);
                    break;
                case "PrinButton":				//打印
                    this.PrinButtonOperation(false);
                    break;
                case "BalanceButton":
                    ShowBalanceWindow();
                    break;
                case "DetailButton":
                    DetailQueryButtonOperation();
                    break;
                case "CommonVoucherButton":		//常用凭证
                    CommonVoucherButtonOperation();
                    break;
            }
		}

		/// <summary>
		/// 当前窗体加载后的动作
		/// </summary>
		private void VoucherBill_Load(object sender, System.EventArgs e)
		{
			//判断是否有可用的临时凭证

			if(_AutoTransFlag==1 && VoucherTempCount<=0)
			{
				// An auto-transfer window with no temporary data shows a message and disposes
				// itself during load.
				MessageWindow.Show("没有临时凭证数据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				this.Dispose();
				return;
			}


			// Null when the default constructor was used.
			this.FindControl("VoucherTranMainID").Text=VoucherTranMainID;


			// New vouchers default to the current date from StaticVariable.NewDateTime.
			this.FindControl("VoucherDate").Text=StaticVariable.NewDateTime.ToString();


			// Memo becomes multiline without scroll bars and opens the assistant on double click.
			MyInputText Memo=(MyInputText)this.FindControl("Memo");
			Memo.myTextBox1.baseTextBox1.Multiline = true;
			Memo.myTextBox1.baseTextBox1.ScrollBars=ScrollBars.None;
			Memo.myTextBox1.baseTextBox1.DoubleClick += new EventHandler(Memo_DoubleClick);

			MyInputText VoucherDate=(MyInputText)this.FindControl("VoucherDate");

			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);

			// The grid is found by name at run time, so its handlers are attached here.
			InputGrid.BeforeEdit += new C1.Win.C1FlexGrid.RowColEventHandler(InputGrid_BeforeEdit);
			InputGrid.RowChange +=new GridInput.RowChangeEventHandler(InputGrid_RowChange);
			InputGrid.KeyDown += new KeyEventHandler(Grid_KeyDown);
	
			//字段初始化
			Label ErrorFlag = (Label)this.FindControl("ErrorFlag");
			// The ErrorFlag and Created labels start hidden; BrowseOperation shows them when they
			// apply.
			ErrorFlag.BorderStyle = BorderStyle.FixedSingle;
			ErrorFlag.ForeColor = Color.Red;						
			ErrorFlag.TextAlign = ContentAlignment.MiddleCenter ;
			ErrorFlag.BackColor=Color.LightYellow;
			ErrorFlag.Visible=false;
			
			Label GeneFlag = (Label)this.FindControl("Created");
			GeneFlag.BorderStyle = BorderStyle.FixedSingle;
			GeneFlag.ForeColor = Color.Red;						
			GeneFlag.TextAlign = ContentAlignment.MiddleCenter ;
			GeneFlag.BackColor=Color.LightYellow;
			GeneFlag.Visible=false;

			// Settings and toolbar come first; then the voucher is loaded in edit, browse or copy
			// state.
			GetAcc();
			this.ToolState();
			if (this.OperationState==2 || this.Copy || this.OperationState==1)
				BrowseOperation();
			if(_AutoTransFlag==1)
			{
				this.Text="自动转帐---凭证录入";
				((MyInputText)this.FindControl("VouchClassCode")).ReadOnly = false ;
			}
			
			// Copy is cleared after the first load, so later loads set the check buttons again.
			if (this.OperationState==2 || this.Copy || this.OperationState==1)
				if (this.Copy)
					this.Copy=false;
		}
        /// <summary>
		/// 获得账套信息
		/// </summary>
        private void GetAcc()
        {
            // Reloads the account information and rereads the four settings into their fields.
            StaticVariable.RefreshAccInformation();
            Cwzz_AutoFillSeep = StaticVariable.GetAccInformation("Cwzz_AutoFillSeep");
            Cwzz_CashFlueImmediately = StaticVariable.GetAccInformation("Cwzz_CashFlueImmediately");
            Cwzz_MakerNotChecker = StaticVariable.GetAccInformation("Cwzz_MakerNotChecker");
            Cwzz_ProjectNotNull = StaticVariable.GetAccInformation("Cwzz_ProjectNotNull");
        }

		/// <summary>
		/// 单元格编辑数值改变后的操作，外币科目的操作
		/// </summary>
		private void VoucherBill_InputGridCellEditChange(object sender, GridInput.RowChangeEventArgs e)
		{
			GridInput InputGrid=(GridInput)sender;
			// Entering one side of an amount clears the other.
			if(e.ColumnName == "MoneyDR" && InputGrid[e.Row,"MoneyDR"] != null)
				InputGrid[e.Row,"MoneyCR"] = null;

			if(e.ColumnName == "MoneyCR" && InputGrid[e.Row,"MoneyCR"] != null)
				InputGrid[e.Row,"MoneyDR"] = null;


			//编辑的辅助核算窗口的时候因为编辑时人为操作。所以不需判断是否可以弹出
			if(e.ColumnName=="AccCode" && InputGrid[e.Row,"AccCode"]!=null)
			{
				// A new, non-empty account opens the assistant with AddNew 1, unless one is
				// already open. An unchanged or empty account sets Quantity to "0".
				string sValue=InputGrid[e.Row,"AccCode"].ToString().Trim();
				if(sValue!=AccCodeBeforeEdit && sValue!="")
				{
				    if(!bIsPoping ) 
                    {
                        bIsPoping = true;
                        string sCompanyID=((InputComboBox)this.FindControl("CompanyID")).Value.Trim();
                        this.ShowAssistWindow(e.Row, 0, 1,sCompanyID); 
                    }
				}
				else
				{
					InputGrid[e.Row,"Quantity"]="0";
				}
			}
			//判断是否是原币科目的情况
			if(InputGrid[e.Row,"ForeignFlag"]!=null 
				&& bool.Parse(InputGrid[e.Row,"ForeignFlag"].ToString().Trim()))
			{
				// Only foreign-currency rows take this branch. The rate starts from the row's
				// AccRate, or 0 when that is empty.
				decimal ChangeRate = decimal.Parse(InputGrid[e.Row,"AccRate"]==null?"0":InputGrid[e.Row,"AccRate"].ToString().Trim());
				if(e.ColumnName == "MoneyDR" || e.ColumnName == "MoneyCR")
				{
					//如果汇率为0
					if(e.ColumnName == "MoneyDR" && InputGrid[e.Row,"MoneyDR"] != null)
						if(InputGrid[e.Row,"FMoney"] != null && (!System.DBNull.Value.Equals(InputGrid[e.Row,"FMoney"])))
					
						{
						    // With a foreign amount present, the rate is derived: AccRate = amount
						    // / FMoney, so 650 / 100 gives 6.5. An empty FMoney gives rate 0.
						    if (InputGrid[e.Row, "FMoney"].ToString().Trim() == "")
						        ChangeRate = 0;
                            else

					        ChangeRate = decimal.Parse(InputGrid[e.Row,"MoneyDR"].ToString().Trim()=="" ? "0": InputGrid[e.Row,"MoneyDR"].ToString().Trim()) /
						        decimal.Parse(InputGrid[e.Row,"FMoney"].ToString().Trim());
						    }
						else
						{
							// Without one, FMoney = amount / rate, so 650 / 6.5 gives 100. A rate
							// of 0 leaves FMoney null.
							if(ChangeRate != 0)
								InputGrid[e.Row,"FMoney"]=decimal.Parse(InputGrid[e.Row,"MoneyDR"].ToString().Trim()=="" ? "0": InputGrid[e.Row,"MoneyDR"].ToString().Trim()) / ChangeRate ;
							else
								InputGrid[e.Row,"FMoney"]=null;
						}
					else if( e.ColumnName == "MoneyCR" && InputGrid[e.Row,"MoneyCR"] != null)
						if(InputGrid[e.Row,"FMoney"] != null && (!System.DBNull.Value.Equals(InputGrid[e.Row,"FMoney"])))
						{
						    if (InputGrid[e.Row, "FMoney"].ToString().Trim() == "")
						        ChangeRate = 0;
						    else
						
							    ChangeRate = decimal.Parse(InputGrid[e.Row,"MoneyCR"].ToString().Trim()=="" ? "0": InputGrid[e.Row,"MoneyCR"].ToString().Trim()) /
							        decimal.Parse(InputGrid[e.Row,"FMoney"].ToString().Trim());
						}
						else
						{
							if(ChangeRate != 0)
								InputGrid[e.Row,"FMoney"] = decimal.Parse(InputGrid[e.Row,"MoneyCR"].ToString().Trim()=="" ? "0": InputGrid[e.Row,"MoneyCR"].ToString().Trim()) / ChangeRate;
							else
								InputGrid[e.Row,"FMoney"]=null;

						}
						
					// After each amount change the rate is rewritten with eight decimals, for
					// example "6.50000000".
					InputGrid[e.Row,"AccRate"] = ChangeRate.ToString("#0.00000000");
				}
			}
		}
		/// <summary>
		/// 窗体中快捷键的设置
		/// </summary>
		private void VoucherBill_KeyDown(object sender, KeyEventArgs e)
		{

			// Shortcuts mirror the toolbar and act only when the matching button is enabled. F5,
			// F3 and F4 run the same permission checks as their buttons.
			switch(e.KeyCode)
			{
				case Keys.F5://新增
					if(this.AddButton.Enabled)
					{
						if(!SecurityOperation(sender,this.AddButton.Tag.ToString()))
							return;
						this.OperationState=0;							//变为新增操作状态
					}
					break;
				case Keys.F3://修改
					if(this.UpdateButton.Enabled)
					{
						if(!SecurityOperation(sender,this.UpdateButton.Tag.ToString()))
							return;
						this.UpdateButtonOperation();
					}
					break;
				case Keys.F6://保存
					if(this.SaveButton.Enabled)
						this.SaveButtonOperation();
					break;												
				// The paging keys act only with Ctrl held.
				case Keys.PageDown://下翻一行
					if((Control.ModifierKeys & Keys.Control)==Keys.Control)
					{
						if(this.DownRowButton.Enabled)
							this.DownRowButtonOperation();
					}
					break;
				case Keys.PageUp ://上翻一行
					if((Control.ModifierKeys & Keys.Control)==Keys.Control)
					{
						if(this.TopRowButton.Enabled)
							this.TopRowButtonOperation();
					}
					break;
				case Keys.Home ://第一行
					if((Control.ModifierKeys & Keys.Control)==Keys.Control)
					{
						if(this.HeadRowButton.Enabled)
							this.HeadRowButtonOperation();
					}
					break;
				case Keys.End://末行
					if((Control.ModifierKeys & Keys.Control)==Keys.Control)
					{
						if(this.EndRowButton.Enabled)
							this.EndRowButtonOperation();
					}
					break;
				case Keys.F4://审核
					if(this.CheckButton.Enabled)
					{
						if(!SecurityOperation(sender,this.CheckButton.Tag.ToString()))
							return;
						GetAcc();
						this.CheckButtonOperation();
					}
					break;

				// Enter copies the summary down. Grid_KeyDown does the same for keys the grid
				// itself receives.
				case Keys.Enter ://回车复制摘要
					GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
					this.ChangeNextDigest(InputGrid.Row);
					break;
				case Keys.F9 :
					this.ChangeCurrentDigest();
					break;
				// Space and the plus key balance the current amount.
				case Keys.Space ://借贷平衡
				case Keys.Oemplus :
					this.EqualMoney();
					break;
				// ProcessKey runs both the summary copy and the balance.
				case Keys.ProcessKey:
					this.ChangeCurrentDigest();
					this.EqualMoney();
					break;	
				case Keys.F10 :
					this.Close();	
					break;

			}
		}
		/// <summary>
		/// 操作安全性验证
		/// </summary>
		private bool SecurityOperation(object sender,string KeyString)
		{
			// Empty keys and unlisted buttons pass. The rest map to three rights: edit for add,
			// update and cashier; delete for delete; check for check, uncheck, error and cash.
			if(KeyString.Trim()=="")
				return true;

			string Add=				"Cwzz_VoucherBill_Edit";
			string Del=				"Cwzz_VoucherBill_Delete";
			string Check=			"Cwzz_VoucherBill_Check";

			switch(KeyString)
			{
				case "AddButton":				//增加
					return CommonFunction.Security(Add);
				case "UpdateButton"://修改
					return CommonFunction.Security(Add);

				case "DelButton"://删除
					return CommonFunction.Security(Del);
				case "CashierButton"://出纳签字
					return CommonFunction.Security(Add);
				case "CheckButton"://审核
					return CommonFunction.Security(Check);
				case "AbandonCheckButton"://弃审
					return CommonFunction.Security(Check);
				case "ErrorButton"://凭证标错
					return CommonFunction.Security(Check);
				case "CashButton"://凭证现金标记
					return CommonFunction.Security(Check);
			}

			return true;
		}
        /// <summary>
        /// 联查明细帐
        /// </summary>
        private void DetailQueryButtonOperation()
        {
            // Opens the ledger detail for the selected row's account over the voucher's own
            // period. The selected row must have an account.
            GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
            if(InputGrid.Rows[InputGrid.RowSel]["AccCode"]==null || InputGrid.Rows[InputGrid.RowSel]["AccCode"].ToString().Trim()=="")
                return;

            string AccCode=InputGrid.Rows[InputGrid.RowSel]["AccCode"].ToString().Trim();
            string sMainID;
            // The auto-transfer window needs the voucher generated and maps its id to the real one
            // first.
            if(_AutoTransFlag==0)
            {
                sMainID=this.FindControl(base.BillIDObjectCode).Text;
            }
            else
            {
                DataTable queryConditionTable = new DataTable("dtMainID");
                queryConditionTable.Columns.Add("MainID");

                DataRow dr = queryConditionTable.NewRow();

                if(!this.FindControl("Created").Visible)
                {
                    MessageWindow.Show("该凭证尚为生成,无法关联！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
                    return;
                }
			
                dr["MainID"]=this.FindControl(base.BillIDObjectCode).Text;
                queryConditionTable.Rows.Add(dr);

                DataSet OutputDataSet;

                if(base.PublicServerOperation("Cwzz_Voucher_RealVoucherMainID",queryConditionTable,out OutputDataSet))
                {
                    sMainID=OutputDataSet.Tables["MainID"].Rows[0]["RealVoucherMainID"].ToString();
                }
                else
                {
                    MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
                    return;
                }

            }
            InputComboBox Company=(InputComboBox)this.FindControl("CompanyID");
           
            DataSet ds=new DataSet();
            DataTable dt;
            // The year and period come from the stored voucher, first row of BillMainDataTable.
            this.GetCurrVoucherPeriod(sMainID,out dt);
            

            int KjYear=int.Parse(dt.Rows[0]["KjYear"].ToString().Trim());
            int Period=int.Parse(dt.Rows[0]["Period"].ToString().Trim());

            // Using the same year and period for both ends, and the same account for both ends,
            // limits the detail list to this account and period.
            DataTable QueryCondition=new CreatorQueryConditionTable().Creator();
			
            DataRow dr1;

            dr1=QueryCondition.NewRow();
            dr1["Name"]="KjYearBegin";
            dr1["Value"]=KjYear.ToString().Trim();
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="PeriodBegin";
            dr1["Value"]=Period.ToString().Trim();
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="KjYearEnd";
            dr1["Value"]=KjYear;
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="PeriodEnd";
            dr1["Value"]=Period;
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="CompanyID";
            dr1["Value"]=Company.SelectedValue;
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="AccCodeBegin";
            dr1["Value"]=AccCode;
            QueryCondition.Rows.Add(dr1);


            dr1=QueryCondition.NewRow();
            dr1["Name"]="AccCodeEnd";
            dr1["Value"]=AccCode;
            QueryCondition.Rows.Add(dr1);


            // Fixed settings for the detail list, including 30 rows per page and unbooked vouchers
            // included.
            dr1=QueryCondition.NewRow();
            dr1["Name"]="IsPrecedeFollow";
            dr1["Value"]="0";
            QueryCondition.Rows.Add(dr1);


            dr1=QueryCondition.NewRow();
            dr1["Name"]="RowEveryPage";
            dr1["Value"]="30";
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="IsPreBalanceZeroNotShow";
            dr1["Value"]="0";
            QueryCondition.Rows.Add(dr1);

            dr1=QueryCondition.NewRow();
            dr1["Name"]="IsIncludeNotBook";
            dr1["Value"]="1";
            QueryCondition.Rows.Add(dr1);

            ds.Tables.Add(QueryCondition);

            // The detail list lives in another assembly in the program folder and is created
            // through reflection.
            Assembly asmb=Assembly.LoadFrom( Application.StartupPath+"\\ZENLEREX.Client.Cwzz.AccDetail.dll");
            Type objType=asmb.GetType("ZENLEREX.Client.Cwzz.Cwzz_AccDetailList",true,true); 
            object objTemp=objType.InvokeMember(null,   BindingFlags.DeclaredOnly |   
                BindingFlags.Public   |   BindingFlags.NonPublic   |   BindingFlags.Instance   |   
                BindingFlags.CreateInstance,null,null,null);  

            objType.InvokeMember("AssQueryFlag",
                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty,null,
                objTemp,new object[]{true});

            // QueryCondition is a field on the list's direct base type, set to the DataSet.
            objType.BaseType.InvokeMember("QueryCondition",   BindingFlags.Public   |   BindingFlags.NonPublic   |   
                BindingFlags.DeclaredOnly   |   BindingFlags.Instance   |   
                BindingFlags.SetField,null,objTemp,new object[]{ds});  

            objType.InvokeMember("CompanyID",
                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty,null,
                objTemp,new object[]{Company.Text});

            // MdiParent is set through the type four levels up, so the list opens inside this
            // form's MDI parent.
            objType.BaseType.BaseType.BaseType.BaseType.InvokeMember("MdiParent",BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.SetProperty,null,
                objTemp,new object[]{this.MdiParent});

            // Show is taken from the base type and called with no arguments, so the list opens
            // modeless.
            MethodInfo m=objType.BaseType.GetMethod("Show", new   Type[]   {   });   
            m.Invoke(objTemp,  null);  

        }

        private void GetCurrVoucherPeriod(string sVoucherMainID,out DataTable dtPeriodTable)
        {
            // Loads the voucher with Cwzz_Voucher_QueryOne and returns its BillMainDataTable. On
            // failure it returns an empty table after showing the message.
            DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryOne");

            DataTable queryConditionTable = new DataTable("QueryCondition");
            queryConditionTable.Columns.Add("Name");
            queryConditionTable.Columns.Add("Value");

            DataRow dr = queryConditionTable.NewRow();
            dr["Name"] = "VoucherMainID";
            dr["Value"] = sVoucherMainID;
            queryConditionTable.Rows.Add(dr);
            InputDataSet.Tables.Add(queryConditionTable);
            DataSet OutputDataSet;
            //连接ErpServer服务器
            if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
            {
                dtPeriodTable=OutputDataSet.Tables["BillMainDataTable"];
            }
            else
            {
                dtPeriodTable=new DataTable();
                MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                    StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }
		/// <summary>
		/// 取当前窗口的常用凭证
		/// </summary>
		private void CommonVoucherButtonOperation()
		{
			// In add state, outside copy, this picks a template from the common-voucher list,
			// loaded by reflection, and fills the form from it. In browse state it instead saves
			// the current voucher as a template.
			if(this.OperationState==0 && !this.Copy)
			{
				Assembly asmb=Assembly.LoadFrom( Application.StartupPath+"\\ZENLEREX.Client.Cwzz.CommonVoucher.dll");
				Type objType=asmb.GetType("ZENLEREX.Client.Cwzz.Cwzz_CommonVoucherList",true,true); 
				object objTemp=objType.InvokeMember(null,   BindingFlags.DeclaredOnly |   
					BindingFlags.Public   |   BindingFlags.NonPublic   |   BindingFlags.Instance   |   
					BindingFlags.CreateInstance,null,null,null);  

				objType.InvokeMember("QueryState",
					BindingFlags.Public   |   BindingFlags.NonPublic   |   BindingFlags.DeclaredOnly   |   BindingFlags.Instance   |   
					BindingFlags.SetProperty,null,objTemp,new object[]{1});

				MethodInfo m=objType.BaseType.GetMethod("ShowDialog", new   Type[]   {   });
				object objReturnValue=m.Invoke(objTemp,  null);
				// The picked id is read only when the dialog returns Cancel.
				if((DialogResult)objReturnValue==DialogResult.Cancel)
				{
					object objMainID=objType.InvokeMember("CommonVoucherMainID",   BindingFlags.DeclaredOnly | BindingFlags.Public   | BindingFlags.NonPublic | BindingFlags.Instance   |   
							BindingFlags.GetProperty,null,objTemp,null);
					if(objMainID!=null)
						CommonVoucherMainID=(int)objMainID;
				}
				// A nonzero id clears the inputs and loads the template with today's date through
				// Cwzz_Voucher_QueryCommonVoucherOperation.
				if(CommonVoucherMainID!=0)
				{
					this.BillInputControlResume();
					DataTable QueryCondition=new CreatorQueryConditionTable().Creator();

					DataRow dRow=QueryCondition.NewRow();
					dRow["Name"]="CommonVoucherMainID";
					dRow["Value"]=CommonVoucherMainID;
			
					QueryCondition.Rows.Add(dRow);

					dRow=QueryCondition.NewRow();
					dRow["Name"]="VoucherDate";
					dRow["Value"]=StaticVariable.NewDateTime;
					QueryCondition.Rows.Add(dRow);

					
					DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryCommonVoucherOperation");
					InputDataSet.Tables.Add(QueryCondition);
					DataSet OutputDataSet;
					//连接ErpServer服务器
					if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
					{
						if(OutputDataSet.Tables.Count!=0)
						{
							this.BillBrowseData(OutputDataSet,false);
							GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
							// After BillBrowseData, the grid source is set to the output's
							// BillSubDataTable.
							InputGrid.GridDataSource = OutputDataSet.Tables["BillSubDataTable"];
						}
					}
					else
					{
						MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
							StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
			}
			//修改增加常用模板
			if(this.OperationState==2)
			{
				// Opens the template editor for the shown voucher.
				Cwzz_CommonVoucherEdit MasterForm=new Cwzz_CommonVoucherEdit();
				MasterForm.VoucherMainID=this.FindControl("VoucherMainID").Text.Trim();
				MasterForm.ShowDialog();
			}

		}
		/// <summary>
		/// 显示余额窗口
		/// </summary>
		private void ShowBalanceWindow()
		{
			// Opens the balance window for the selected row's account. The account must first be
			// confirmed on the server and the row must pass the required-item check.
			GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
			if(InputGrid[InputGrid.RowSel,"AccCode"]!=null && InputGrid[InputGrid.RowSel,"AccCode"].ToString().Trim()!="")
			{
				if(!CheckAccCodeExists(InputGrid[InputGrid.RowSel,"AccCode"].ToString().Trim()))
					return;

				string sCompanyID=((InputComboBox)this.FindControl("CompanyID")).Value.Trim();
				if(this.ShowAssistWindow(InputGrid.RowSel,1,0,sCompanyID)==-1)
					return;

				VoucherBalance voucherBalance=new VoucherBalance();
				voucherBalance.CompanyID=((InputComboBox)this.FindControl("CompanyID")).SelectedValue.ToString();
				voucherBalance.CompanyName=((InputComboBox)this.FindControl("CompanyID")).Text;
				voucherBalance.AccCode=InputGrid[InputGrid.RowSel,"AccCode"].ToString();
				voucherBalance.VoucherDate=this.FindControl("VoucherDate").Text;
				//显示当前选中的分录的余额
				if(InputGrid[InputGrid.RowSel,"CusCode"]==null)
					voucherBalance.CusCode="";
				else
				{
					voucherBalance.CusCode=InputGrid[InputGrid.RowSel,"CusCode"].ToString().Trim();
					voucherBalance.CusName=InputGrid[InputGrid.RowSel,"CusName"].ToString().Trim();
				}

				if(InputGrid[InputGrid.RowSel,"SupplierCode"]==null)
					voucherBalance.SupplierCode="";
				else
				{
					voucherBalance.SupplierCode=InputGrid[InputGrid.RowSel,"SupplierCode"].ToString().Trim();
					voucherBalance.SupplierName=InputGrid[InputGrid.RowSel,"SupplierName"].ToString().Trim();
				}
				if(InputGrid[InputGrid.RowSel,"DeptCode"]==null)
					voucherBalance.DeptCode="";
				else
				{
					voucherBalance.DeptCode=InputGrid[InputGrid.RowSel,"DeptCode"].ToString().Trim();
					voucherBalance.DeptName=InputGrid[InputGrid.RowSel,"DeptName"].ToString().Trim();
				}

				if(InputGrid[InputGrid.RowSel,"PersonCode"]==null)
					voucherBalance.PersonCode="";
				else
				{
					voucherBalance.PersonCode=InputGrid[InputGrid.RowSel,"PersonCode"].ToString().Trim();
					voucherBalance.PersonName=InputGrid[InputGrid.RowSel,"PersonName"].ToString().Trim();
				}

				if(InputGrid[InputGrid.RowSel,"ProjectCode"]==null)
					voucherBalance.ProjectCode="";
				else
				{
					voucherBalance.ProjectCode=InputGrid[InputGrid.RowSel,"ProjectCode"].ToString().Trim();
					voucherBalance.ProjectName=InputGrid[InputGrid.RowSel,"ProjectName"].ToString().Trim();
				}
				// A null code sends "" and leaves the name unset. ItemCode also treats "" as
				// absent.
				if(InputGrid[InputGrid.RowSel,"ItemCode"]==null || InputGrid[InputGrid.RowSel,"ItemCode"].ToString()=="")
					voucherBalance.ItemCode="";
				else
				{
					voucherBalance.ItemCode=InputGrid[InputGrid.RowSel,"ItemCode"].ToString().Trim();
					voucherBalance.ItemName=InputGrid[InputGrid.RowSel,"ItemName"].ToString().Trim();
				}
				// Modal; nothing is read back.
				voucherBalance.ShowDialog();
			}
		}
		/// <summary>
		/// 检查科目是否存在)
		/// </summary>
		private bool CheckAccCodeExists(string sAccCode)
		{
			// Exceptions become a message and false, as does a server refusal.
			try
			{
				DataTable QueryCondition=new DataTable("QueryCondition");
				QueryCondition.Columns.Add("Name");
				QueryCondition.Columns.Add("Value");

				DataRow dRow=QueryCondition.NewRow();
				dRow["Name"]="AccCode";
				dRow["Value"]=sAccCode.Trim();
				QueryCondition.Rows.Add(dRow);
			
				DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_CheckAccCodeExists");
				InputDataSet.Tables.Add(QueryCondition);

				DataSet OutputDataSet;
				//连接ErpServer服务器
				if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
					return true;
				else
				{
					MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					return false;
				}
			}
			catch(Exception MyException)
			{
				MessageWindow.Show(MyException.Message,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
		}
		/// <summary>
		/// 单击或取消头上的超链接都需要生成当前的凭证字号
		/// </summary>
		private void VoucherBill_InputCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			InputCheckBox inputCheckBox=(InputCheckBox)this.FindControl("ChangeBillCode");

			// The auto-transfer window keeps its codes. Ticking ChangeBillCode asks for a code;
			// unticking does nothing.
			if (_AutoTransFlag==1) return;

			if(inputCheckBox.Checked)
				this.QueryCheckBreakVoucherCode();
			

		}
		/// <summary>
		/// 查询断凭证字数据
		/// </summary>
		private void QueryCheckBreakVoucherCode()
		{
			// Class and code must both be filled and not "null" before asking.
			if(this.FindControl("VouchClassCode")==null || this.FindControl("VouchClassCode").Text.Trim()=="null"||this.FindControl("VouchClassCode").Text.Trim()=="")
				return;
			if(this.FindControl("VoucherCode")==null||this.FindControl("VoucherCode").Text.Trim()=="null"||this.FindControl("VoucherCode").Text.Trim()=="")
				return;

			// Class, date and company go to Cwzz_Voucher_QueryCheckBreakVoucherCode, and the first
			// returned VoucherCode replaces the shown code.
			DataTable QueryCondition=new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");
			
			DataRow dRow=QueryCondition.NewRow();
			dRow["Name"]="VouchClassCode";
			dRow["Value"]=this.FindControl("VouchClassCode").Text.Trim();
			QueryCondition.Rows.Add(dRow);
			dRow=QueryCondition.NewRow();
			dRow["Name"]="VoucherDate";
			dRow["Value"]=this.FindControl("VoucherDate").Text.Trim();
			QueryCondition.Rows.Add(dRow);

			InputComboBox Company=(InputComboBox)this.FindControl("CompanyID");
			dRow=QueryCondition.NewRow();
			dRow["Name"]="CompanyID";
			dRow["Value"]=Company.SelectedValue;
			QueryCondition.Rows.Add(dRow);
			DataSet OutputDataSet;
			//连接ErpServer服务器
			if(base.PublicServerOperation("Cwzz_Voucher_QueryCheckBreakVoucherCode",QueryCondition,out OutputDataSet))
			{
				if(OutputDataSet!=null && OutputDataSet.Tables["ReturnTable"].Rows.Count>0)
					this.FindControl("VoucherCode").Text=OutputDataSet.Tables["ReturnTable"].Rows[0]["VoucherCode"].ToString().Trim();
			}
			else
				MessageWindow.Show(OutputDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		#endregion

		#region 分录余额检查
        /// <summary>
        /// Balance check for one row. Browse state and rows with no account or zero amounts pass;
        /// otherwise BalanceOperation decides, and a refusal puts the grid cursor back on the row.
        /// </summary>
        private bool JudgeGridRowCol(GridInput _GridInput,int iRow)
		{
            // Message prefix, for example "第(3)行," for row 3.
            string RowMessage = "第(" + iRow.ToString() + ")行,";//用来保存并输出错误消息

			//如果是浏览状态，则不进行判断
			if(this.OperationState==2)
				return true;
			iRowBeforeChange = iRow;

			//明细科目检查余额是否为负数
			
			decimal MoneyDr=0;
            // Empty or null amounts count as 0.
            if (_GridInput[iRowBeforeChange, "MoneyDR"] == null || _GridInput[iRowBeforeChange, "MoneyDR"].ToString() == "")
                MoneyDr = 0;
            else
			    MoneyDr=decimal.Parse(_GridInput[iRowBeforeChange,"MoneyDR"].ToString());

			decimal MoneyCr=0;
            if (_GridInput[iRowBeforeChange, "MoneyCR"] == null || _GridInput[iRowBeforeChange, "MoneyCR"].ToString() == "")
                MoneyCr = 0;
            else
			    MoneyCr=decimal.Parse(_GridInput[iRowBeforeChange,"MoneyCR"].ToString());

			string AccCode;
            if (_GridInput[iRowBeforeChange, "AccCode"] == null || _GridInput[iRowBeforeChange, "AccCode"].ToString() == "")
                AccCode = "";
            else
			    AccCode=_GridInput[iRowBeforeChange,"AccCode"].ToString().Trim();
			//判断借贷金额为零的情况，借贷金额都为零则不用查余额，零方向是允许的。
			if((MoneyDr!=0 || MoneyCr!=0) && (AccCode != "" && AccCode != null))
			{
				if(!this.BalanceOperation(MoneyDr,MoneyCr,AccCode,RowMessage))
				{
                    _GridInput.Row=iRowBeforeChange;
					return false;
				}
			}


            return true;
		}

		#endregion
		#region 打印
		private void PrinButtonOperation(bool PrintView)
		{
			// With the Total option on, this prints the server's summary instead of the grid rows.
			// It then prints with the template chosen in PrintModel, or does nothing when no
			// template is chosen.
			CommonProcess Proc=new CommonProcess();
			

			//判断时候需要汇总打印
			if(OptionTable.Rows[0]["Total"].ToString().Trim()=="1")
			{
				//Tables[0]:TotalPrintData;Tables[1]:ReturnDataSource
				DataSet OldDataSet=TotalPrintOperation();						
				if(OldDataSet==null)
					return;
				// Memo of summary row i is its account name followed by "-" and the customer,
				// department, project and person names that have codes in grid data row i. For
				// example, "Bank" with a customer becomes "Bank-ClientA".
				OldDataSet.Tables["TotalPrintData"].Columns.Add("Memo");		//增加新的备注列
				GridInput InputGrid=(GridInput)this.FindControl(GridInputName);	//取得当前分录

						string CurrentAccName="";								//当前科目名称
						if(OldDataSet.Tables["TotalPrintData"].Rows.Count>0)	//判断有记录
						{
							for(int i=0;i<OldDataSet.Tables["TotalPrintData"].Rows.Count;i++)
							{
								//取得当前科目
								CurrentAccName=OldDataSet.Tables["TotalPrintData"].Rows[i]["AccName"].ToString().Trim();
								//科目串起所有辅助核算信息
								if(InputGrid.GridDataSource.Rows[i]["CusCode"]!=null && InputGrid.GridDataSource.Rows[i]["CusCode"].ToString().Trim()!="null"
									&&InputGrid.GridDataSource.Rows[i]["CusCode"].ToString().Trim()!="")
									CurrentAccName=CurrentAccName+"-"+InputGrid.GridDataSource.Rows[i]["CusName"].ToString().Trim();
								if(InputGrid.GridDataSource.Rows[i]["DeptCode"]!=null && InputGrid.GridDataSource.Rows[i]["DeptCode"].ToString().Trim()!="null"&&InputGrid.GridDataSource.Rows[i]["DeptCode"].ToString().Trim()!="")
									CurrentAccName=CurrentAccName+"-"+InputGrid.GridDataSource.Rows[i]["DeptName"].ToString().Trim();
								if(InputGrid.GridDataSource.Rows[i]["ProjectCode"]!=null && InputGrid.GridDataSource.Rows[i]["ProjectCode"].ToString().Trim()!="null"&&InputGrid.GridDataSource.Rows[i]["ProjectCode"].ToString().Trim()!="")
									CurrentAccName=CurrentAccName+"-"+InputGrid.GridDataSource.Rows[i]["ProjectName"].ToString().Trim();
								if(InputGrid.GridDataSource.Rows[i]["PersonCode"]!=null && InputGrid.GridDataSource.Rows[i]["PersonCode"].ToString().Trim()!="null"&&InputGrid.GridDataSource.Rows[i]["PersonCode"].ToString().Trim()!="")
									CurrentAccName=CurrentAccName+"-"+InputGrid.GridDataSource.Rows[i]["PersonName"].ToString().Trim();
								//备注栏的处理
								OldDataSet.Tables["TotalPrintData"].Rows[i]["Memo"]=CurrentAccName;
							}
						}

				// Tables are renamed to the names the print layout reads.
				DataTable dt=OldDataSet.Tables["TotalPrintData"];
				DataTable pageTable=OldDataSet.Tables["ReturnDataSource"];

                dt.TableName = "BillSubDataTable";
                pageTable.TableName = "PageHeaderDataSource";
				
				//取得主表数据
				DataSet pageDataSet=Proc.GetData(this,"PageHeaderDataSource");

                // The page header gets the title "记帐凭证", and its grid table is swapped for the
                // summary rows.
                pageDataSet.Tables["PageHeaderDataSource"].Columns.Add("LabTitle");
                pageDataSet.Tables["PageHeaderDataSource"].Rows[0]["LabTitle"]="记帐凭证";
				pageDataSet.Tables.Remove("BillSubDataTable");
                pageDataSet.Tables.Add(dt.Copy());

				// A copy becomes the print source.
				Proc.PrintDataSource = pageDataSet.Copy();
			}

            InputComboBox meModel = (InputComboBox)this.FindControl("PrintModel");
			string strTitle = meModel.Value.Trim();
			if(strTitle != "")
				Proc.ShowPrint(strTitle,this,FindControl(GridInputName),PrintView,true);
		}

        /// <summary>
        /// 辐辏打印中科目明细过长，把过长的分割
        /// </summary>
        /// <param name="SubTable"></param>
        /// <param name="dt"></param>
        private void WrapLongText(DataTable SubTable, out DataTable dt)
        {
            // Wraps AccName every 10 characters and Digest every 18 with "\n"; a 25-character name
            // becomes lines of 10, 10 and 5. Any exception stops the loop, and the table is still
            // copied out.
            try
            {
                int i;

                string sValue = "";
                string strDisplay = "";
                string sValue1 = "";
                string strDisplay1 = "";

                for (i = 0; i < SubTable.Rows.Count; i++)
                {
                    if (SubTable.Rows[i]["AccName"] != null)
                        sValue = SubTable.Rows[i]["AccName"].ToString().Trim();

                    // A name of exactly 10 characters stays on one line.
                    if (sValue.Length > 10)
                    {
                        while (sValue.Length > 10)
                        {
                            if (strDisplay != "")
                            {
                                strDisplay = strDisplay + "\n" + sValue.Substring(0, 10);
                                sValue = sValue.Substring(10, sValue.Length - 10);
                            }
                            else
                            {
                                strDisplay = sValue.Substring(0, 10);
                                sValue = sValue.Substring(10, sValue.Length - 10);
                            }
                        }
                        strDisplay = strDisplay + "\n" + sValue;
                    }
                    else
                        strDisplay = sValue;


                    if (SubTable.Rows[i]["Digest"] != null)
                        sValue1 = SubTable.Rows[i]["Digest"].ToString().Trim();

                    if (sValue1.Length > 18)
                    {
                        while (sValue1.Length > 18)
                        {
                            if (strDisplay1 != "")
                            {
                                strDisplay1 = strDisplay1 + "\n" + sValue1.Substring(0, 18);
                                sValue1 = sValue1.Substring(18, sValue1.Length - 18);
                            }
                            else
                            {
                                strDisplay1 = sValue1.Substring(0, 18);
                                sValue1 = sValue1.Substring(18, sValue1.Length - 18);
                            }
                        }
                        strDisplay1 = strDisplay1 + "\n" + sValue1;
                    }
                    else
                        strDisplay1 = sValue1;


                    SubTable.Rows[i]["AccName"] = strDisplay;
                    strDisplay = "";
                    SubTable.Rows[i]["Digest"] = strDisplay1;
                    strDisplay1 = "";
                }
            }
            catch (Exception)
            {
            }

            dt = SubTable.Copy();
        }
		/// <summary>
		/// 取得凭证汇总打印的数据
		/// </summary>
		/// <returns></returns>
		private DataSet TotalPrintOperation()
		{
	
			//首先判断有无可操作的单据
			if(this.FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				// Summary printing needs a saved voucher.
				MessageWindow.Show("请先保存单据,再进行汇总打印！",
					StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return null;
			}
			else
			{
				//创建操作条件参数表
				DataTable QueryCondition=new DataTable("QueryCondition");
				QueryCondition.Columns.Add("Name");
				QueryCondition.Columns.Add("Value");

				DataRow dRow=QueryCondition.NewRow();
				dRow["Name"]="VoucherMainID";
				dRow["Value"]=this.FindControl(base.BillIDObjectCode).Text;
				QueryCondition.Rows.Add(dRow);
			
				//创建传入数据集
				DataSet InputDataSet=new AccessDataSet().CreatInDataSet("Cwzz_Voucher_TotalPrint");
				// Returns the whole output of Cwzz_Voucher_TotalPrint, with its TotalPrintData and
				// ReturnDataSource tables, or null after a message.
				InputDataSet.Tables.Add(QueryCondition);
				
				DataSet OutputDataSet;
				//连接ErpServer服务器
				if(StaticVariable.sZENLEREXWebService.Execute(InputDataSet,out OutputDataSet))
				{
					InputDataSet.Dispose();
					return OutputDataSet;
				}
				else
				{
					InputDataSet.Dispose();
					MessageWindow.Show(OutputDataSet.Tables[0].Rows[0]["Message"].ToString(),
						StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					return null;
				}
			}
		}
		#endregion

		
		private void Grid_KeyDown(object sender,KeyEventArgs e)
		{
			// Key handler attached to the grid in VoucherBill_Load.
			switch(e.KeyCode)
			{
				case Keys.Enter ://回车复制摘要
					GridInput InputGrid=(GridInput)this.FindControl(GridInputName);
					this.ChangeNextDigest(InputGrid.Row);
					break;
			}		
		}
		#endregion
	}
}
