/*
 * Lists vouchers in gridQuery1 and routes toolbar clicks and shortcut keys through
 * SecurityOperation into per-action methods. Browse, copy and add open a VoucherBill form. Browse
 * and copy pass it a one-row Name/Value condition keyed by VoucherMainID, and add passes
 * BrowseRowQueryCondition. All three pass the current QueryReturnTable. Query opens
 * Cwzz_VoucherQc, keeps its condition in QueryCondition and reruns QueryOperation. Delete,
 * check-all and abandon-all send DataSets through StaticVariable.sZENLEREXWebService.Execute and
 * requery on success. Continuous preview and print build VoucherMainID lists from grid rows, fetch
 * main/sub data, wrap long text and print through CommonProcess.
 */
#region
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using ZENLEREX.Win.Common;
#endregion

namespace ZENLEREX.Client.Cwzz
{
	public class Cwzz_VoucherList : ZENLEREX.Win.Frm.FrmList
	{
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton CopyButton;
		private System.Windows.Forms.ToolBarButton RefreshButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		/// <summary>
		/// toolBarButton5, 4, 1 and 2 have no Tag and are styled as separators, so
		/// toolBarBase_ButtonClick returns before dispatching them.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton BrowseButton;
		private System.Windows.Forms.ToolBarButton QueryButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton CheckAllButton;
		private System.Windows.Forms.ToolBarButton AbandonAllButton;
		private System.Windows.Forms.ToolBarButton ConPrintButton;
		private System.Windows.Forms.ToolBarButton ConPrintViewButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.ComponentModel.IContainer components = null;
		
		public Cwzz_VoucherList()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Each button's Tag string is the key used by toolBarBase_ButtonClick and
		/// SecurityOperation, so Tags must match those switch cases; DelButton's Tag is
		/// "DeleteButton", not its field name.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager
				resources = new System.Resources.ResourceManager
				(typeof(Cwzz_VoucherList));
			this.CopyButton = new System.Windows.Forms.ToolBarButton();
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.RefreshButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.BrowseButton = new System.Windows.Forms.ToolBarButton();
			this.QueryButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.DelButton = new System.Windows.Forms.ToolBarButton();
			this.CheckAllButton = new System.Windows.Forms.ToolBarButton();
			this.AbandonAllButton = new System.Windows.Forms.ToolBarButton();
			this.ConPrintButton = new System.Windows.Forms.ToolBarButton();
			this.ConPrintViewButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).BeginInit();
			// 
			// gridQuery1
			// 
			this.gridQuery1.Location = new System.Drawing.Point(0, 90);
			this.gridQuery1.Name = "gridQuery1";
			this.gridQuery1.Rows.Count = 1;
			this.gridQuery1.Rows.DefaultSize = 18;
			this.gridQuery1.Size = new System.Drawing.Size(536, 219);
			this.gridQuery1.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.None;
			this.gridQuery1.DoubleClick += new System.EventHandler(this.gridQuery1_DoubleClick);
			// 
			// toolBarBase
			// 
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																											this.ConPrintViewButton,
																											this.ConPrintButton,
																											this.toolBarButton2,
																											this.CopyButton,
																											this.AddButton,
																											this.BrowseButton,
																											this.DelButton,
																											this.toolBarButton5,
																											this.CheckAllButton,
																											this.AbandonAllButton,
																											this.toolBarButton1,
																											this.QueryButton,
																											this.RefreshButton,
																											this.toolBarButton4,
																											this.SysHelpButton,
																											this.ExitButton});
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(896, 43);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			// 
			// imageListBase
			// 
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			// 
			// TitleBar
			// 
			this.TitleBar.Name = "TitleBar";
			this.TitleBar.Size = new System.Drawing.Size(536, 48);
			// 
			// CopyButton
			// 
			this.CopyButton.ImageIndex = 7;
			this.CopyButton.Tag = "CopyButton";
			this.CopyButton.Text = "复制";
			this.CopyButton.ToolTipText = "通过复制当前单据内容来新增一张单据(Ctrl+C)";
			// 
			// AddButton
			// 
			this.AddButton.ImageIndex = 3;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.Pushed = true;
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// RefreshButton
			// 
			this.RefreshButton.ImageIndex = 8;
			this.RefreshButton.Tag = "RefreshButton";
			this.RefreshButton.Text = "刷新";
			this.RefreshButton.ToolTipText = "刷新当前表格内容";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// SysHelpButton
			// 
			this.SysHelpButton.ImageIndex = 9;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			// 
			// ExitButton
			// 
			this.ExitButton.ImageIndex = 10;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";
			// 
			// BrowseButton
			// 
			this.BrowseButton.ImageIndex = 6;
			this.BrowseButton.Tag = "BrowseButton";
			this.BrowseButton.Text = "浏览";
			this.BrowseButton.ToolTipText = "浏览当前单据详细内容";
			// 
			// QueryButton
			// 
			this.QueryButton.ImageIndex = 11;
			this.QueryButton.Tag = "QueryButton";
			this.QueryButton.Text = "查询";
			this.QueryButton.ToolTipText = "查询(Ctrl+F)";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// DelButton
			// 
			this.DelButton.ImageIndex = 5;
			this.DelButton.Tag = "DeleteButton";
			this.DelButton.Text = "删除";
			// 
			// CheckAllButton
			// 
			this.CheckAllButton.ImageIndex = 14;
			this.CheckAllButton.Tag = "CheckAllButton";
			this.CheckAllButton.Text = "全审";
			// 
			// AbandonAllButton
			// 
			this.AbandonAllButton.ImageIndex = 15;
			this.AbandonAllButton.Tag = "AbandonAllButton";
			this.AbandonAllButton.Text = "全弃";
			// 
			// ConPrintButton
			// 
			this.ConPrintButton.ImageIndex = 12;
			this.ConPrintButton.Tag = "ConPrintButton";
			this.ConPrintButton.Text = "连打";
			// 
			// ConPrintViewButton
			// 
			this.ConPrintViewButton.ImageIndex = 2;
			this.ConPrintViewButton.Tag = "ConPrintViewButton";
			this.ConPrintViewButton.Text = "连预";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// Cwzz_VoucherList
			// 

			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BrowseQueryConditionColmnsCode = "VoucherMainID";
			this.ClientSize = new System.Drawing.Size(536, 309);
			this.InputControlsStylesCode = "Cwzz_VoucherList";
			this.Name = "Cwzz_VoucherList";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Cwzz_VoucherQc_Query";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Cwzz_VoucherList_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).EndInit();

		}
		#region
		/// <summary>
		/// A new voucher starts from BrowseRowQueryCondition rather than from a selected row. Under
		/// an MDI parent the bill form is shown as a non-modal child; otherwise ShowDialog blocks
		/// until it closes.
		/// </summary>
		private void AddRowOperation()
		{
			VoucherBill frmVoucherBill = new VoucherBill();
			frmVoucherBill.QueryCondition = BrowseRowQueryCondition;
			frmVoucherBill.QueryData = QueryReturnTable;
			frmVoucherBill.OperationState  = (int)Operation.AddRow;
			if(base.MdiParent != null)
			{
				frmVoucherBill.MdiParent = base.MdiParent;
				frmVoucherBill.Show();
			}
			else
			{
				frmVoucherBill.ShowDialog();
			}
		}
		// 浏览复制
		private void BrowseRowOperation(int OperationState, bool Copy)
		{
			// A current row below Rows.Fixed is a header row or no selection (Row is -1), so there
			// is nothing to open.
			if (gridQuery1.Row < gridQuery1.Rows.Fixed) return;
			int Row = gridQuery1.Row;

			// Only copying is limited to the operating company's vouchers; browsing another
			// company's voucher is still allowed.
			if(gridQuery1.Rows[Row]["CompanyID"].ToString().Trim() != StaticVariable.OperationCompanyID && OperationState == (int)Operation.CopyRow)
			{
				MessageWindow.Show("非本公司凭证不允许复制！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			if (gridQuery1.Rows[Row]["VoucherMainID"].ToString().Trim() == "") return;
			// The bill form receives a Name/Value table holding a single VoucherMainID pair, not
			// the list's full query condition.
			DataTable QueryConditionDataTable = new DataTable("QueryCondition");
			QueryConditionDataTable.Columns.Add("Name");
			QueryConditionDataTable.Columns.Add("Value");
			DataRow dr = QueryConditionDataTable.NewRow();
			dr["Name"] = "VoucherMainID";
			dr["Value"] = gridQuery1.Rows[Row]["VoucherMainID"].ToString();
			QueryConditionDataTable.Rows.Add(dr);
			UpdateBrowseRowQueryCondition();

			VoucherBill frmVoucherBill = new VoucherBill();
			frmVoucherBill.Copy = Copy;
			frmVoucherBill.QueryCondition = QueryConditionDataTable;
			frmVoucherBill.OperationState  = OperationState;
			frmVoucherBill.QueryData = QueryReturnTable;
			if(base.MdiParent != null)
			{
				frmVoucherBill.MdiParent = base.MdiParent;
				frmVoucherBill.Show();
			}
			else
			{
				frmVoucherBill.ShowDialog();
			}
		}
		/// <summary>
		/// With bShowDialog true the condition dialog is shown. The query runs only when the dialog
		/// leaves a non-null QueryCondition, and its TitleCondition is first passed to the
		/// TitleBar. With false (Refresh) the last stored condition is rerun, and nothing happens
		/// before any query has been made.
		/// </summary>
		private void QueryButtonOperation(bool bShowDialog)
		{
			if(bShowDialog)
			{
				Cwzz_VoucherQc frmVoucherQc = new Cwzz_VoucherQc();
				frmVoucherQc.ShowDialog();
				if(frmVoucherQc.QueryCondition != null)
				{
					QueryCondition = frmVoucherQc.QueryCondition;
					CommonProcess pub = new CommonProcess();
					pub.BrowseData(TitleBar,"QueryCondition",frmVoucherQc.TitleCondition);
					QueryOperation();
				}
			}
			else
			{
				if(QueryCondition != null) QueryOperation();
			}
		}
		private void gridQueryPagination1_DoubleClick(object sender, System.EventArgs e)
		{
			BrowseRowOperation((int)Operation.BrowseRow,false);
		}
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Separators carry no Tag and end here. Any Tag that SecurityOperation rejects also
			// stops the action before the switch.
			if(e.Button.Tag == null) return;
			if(!(SecurityOperation(sender,e.Button.Tag.ToString()))) return;
			switch (e.Button.Tag.ToString())
			{
				case "CopyButton":    //复制选中的单据
					BrowseRowOperation((int)Operation.CopyRow,true);
					break;
				case "AddButton":    //新增
					AddRowOperation();
					break;
				case "BrowseButton":   //浏览选中单据的具体信息
					BrowseRowOperation((int)Operation.BrowseRow,false);
					break;
				case "DeleteButton":   //删除选中的单据
					VoucherDeleteOperation();
					break;
				case "QueryButton":    //查询符合条件的单据
					QueryButtonOperation(true);
					break;
				case "RefreshButton"://刷新符合条件的单据
					QueryButtonOperation(false);
					break;
				case "CheckAllButton"://全审
					CheckAllOperation();
					break;
				case "AbandonAllButton"://全弃
					AbandonAllOperation();
					break;
				case "SysHelpButton":  //系统帮助
					// Help raises F1 on the form, whose F1 handler opens the help.
					this.OnKeyDown(new KeyEventArgs(Keys.F1));break;
				case "ExitButton":     //退出
					this.Close();
					break;
				case "ConPrintViewButton"://连续预览
					ConPrintViewOperation(true);
					break;
				case "ConPrintButton"://连续打印
					ConPrintViewOperation(false);
					break;
			}
		}
		/// <summary>
		/// Each shortcut first checks that its toolbar button is Enabled, so a disabled button
		/// cannot be bypassed from the keyboard. Add and copy also repeat the permission check the
		/// toolbar does.
		/// </summary>
		private void Cwzz_VoucherList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F5:
					if(!AddButton.Enabled) return;
					if(!(SecurityOperation(sender,AddButton.Tag.ToString()))) return;
					AddRowOperation();
					break;
				case Keys.F:
					// Control.ModifierKeys reads the live modifier state, so plain F or C without
					// Ctrl is ignored.
					if(((Control.ModifierKeys & Keys.Control) != Keys.Control) || (!QueryButton.Enabled)) return;
					QueryButtonOperation(true);
					break;
				case Keys.C:
					if(((Control.ModifierKeys & Keys.Control) != Keys.Control) || (!CopyButton.Enabled)) return;
					if(!(SecurityOperation(sender,CopyButton.Tag.ToString()))) return;
					BrowseRowOperation((int)Operation.CopyRow,true);
					break;
			}
		}
		/// <summary>
		/// Copy and add both need the edit permission, and delete needs the delete permission. An
		/// empty key and every other tag are allowed without a check.
		/// </summary>
		private bool SecurityOperation(object sender, string KeyString)
		{
			if(KeyString == "") return true;
			string SaveOperation = "Cwzz_VoucherBill_Edit";
			string DeleteOperation = "Cwzz_VoucherBill_Delete";

			switch(KeyString)
			{
				case "CopyButton":
					return(CommonFunction.Security(SaveOperation));
				case "AddButton":
					return(CommonFunction.Security(SaveOperation));
				case "DeleteButton":
					return(CommonFunction.Security(DeleteOperation));
				default:
					return true;
			}			
		}
		private void VoucherDeleteOperation()
		{
			// Returns when the grid has only fixed rows or when the last fixed (header) row is
			// current.
			if((gridQuery1.Rows.Count == gridQuery1.Rows.Fixed) || gridQuery1.Row == gridQuery1.Rows.Fixed -1) return;
			int Row = gridQuery1.Row;
			if(gridQuery1.Rows[Row]["VoucherMainID"].ToString().Trim() == "") return;			
			DataTable QueryConditionDataTable = new DataTable("QueryCondition");
			QueryConditionDataTable.Columns.Add("Name");
			QueryConditionDataTable.Columns.Add("Value");
			DataRow dr = QueryConditionDataTable.NewRow();
			dr["Name"] = "VoucherMainID";
			dr["Value"] = gridQuery1.Rows[Row]["VoucherMainID"].ToString();
			QueryConditionDataTable.Rows.Add(dr);

			//判断该凭证是否已经分配现金流量
			DataSet QueryDataSet = new AccessDataSet().CreatInDataSet("Cwzz_Voucher_HasCash");
			QueryDataSet.Tables.Add(QueryConditionDataTable);
			DataSet ReturnDataSet;
			// The first server call only checks for cash-flow allocation. If HasCashTable comes
			// back with rows, deleting continues only on an explicit Yes. Otherwise a plain
			// confirmation is shown that cancels only on No. On a failed call the first Exception
			// row's message is shown and nothing is deleted.
			if(StaticVariable.sZENLEREXWebService.Execute(QueryDataSet, out ReturnDataSet))
			{
				if (ReturnDataSet.Tables.Contains("HasCashTable") && (ReturnDataSet.Tables["HasCashTable"].Rows.Count > 0))
				{
					if(MessageWindow.Show("该凭证已分配现金流量,是否继续删除？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Information) != DialogResult.Yes) return;
				}
				else
				{
					if(MessageWindow.Show("请确定是否删除当前凭证？", StaticVariable.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
				}
			}
			else
			{
				MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim() ,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			QueryDataSet = new AccessDataSet().CreatInDataSet("Cwzz_Voucher_Delete");
			// A copy is added because the original table already belongs to the first DataSet, and
			// a DataTable can belong to only one DataSet.
			QueryDataSet.Tables.Add(QueryConditionDataTable.Copy());
			if (StaticVariable.sZENLEREXWebService.Execute(QueryDataSet, out ReturnDataSet))
			{
				// After a successful delete the list is requeried only if a query condition
				// exists.
				if(QueryCondition == null) return; 
				QueryOperation();
			}
			else
			{
				MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim() ,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// 全审核
		/// </summary>
		private void CheckAllOperation()
		{
			string optionName = "Cwzz_VoucherCheckAllorNot";
			if(gridQuery1.Rows.Count == gridQuery1.Rows.Fixed) return;
			// Sends the whole current query condition, not the selected row, so the server acts on
			// every voucher matching the last query. A copy is used so the stored QueryCondition
			// set keeps its own table.
			DataTable QueryConditionDataTable = QueryCondition.Tables["QueryCondition"].Copy();

			DataTable OptionTable = new DataTable("OptionTable");
			OptionTable.Columns.Add("Option");
			OptionTable.Columns.Add("Checker");
			DataRow dr = OptionTable.NewRow();

			// The Option code chooses the action on the shared Cwzz_VoucherCheckAllorNot service,
			// and Checker carries the trimmed user code.
			dr["Option"] = ((int)Operation.CheckAll).ToString();
			dr["Checker"] = StaticVariable.OperationUserCode.Trim();
			OptionTable.Rows.Add(dr);

			DataSet dsBase = new AccessDataSet().CreatInDataSet(optionName);
			dsBase.Tables.Add(QueryConditionDataTable);
			dsBase.Tables.Add(OptionTable);
			DataSet ds;

			if (StaticVariable.sZENLEREXWebService.Execute(dsBase, out ds))
			{
				// The copied condition table is detached from dsBase before dsBase is disposed.
				dsBase.Tables.Remove(QueryConditionDataTable);
				dsBase.Dispose();
				this.QueryOperation();
			}
			else
			{
				dsBase.Tables.Remove(QueryConditionDataTable);
				dsBase.Dispose();
				MessageWindow.Show(ds.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// 全弃核
		/// </summary>
		private void AbandonAllOperation()
		{
			string optionName = "Cwzz_VoucherCheckAllorNot";
			if(gridQuery1.Rows.Count == gridQuery1.Rows.Fixed) return;
			// Identical to CheckAllOperation except that Option carries Operation.AbandonAll. It
			// calls the same server object and sends the same user code.
			DataTable QueryConditionDataTable = QueryCondition.Tables["QueryCondition"].Copy();

			DataTable OptionTable = new DataTable("OptionTable");
			OptionTable.Columns.Add("Option");
			OptionTable.Columns.Add("Checker");
			DataRow dr = OptionTable.NewRow();

			dr["Option"] = ((int)Operation.AbandonAll).ToString();
			dr["Checker"] = StaticVariable.OperationUserCode.Trim();
			OptionTable.Rows.Add(dr);

			DataSet dsBase = new AccessDataSet().CreatInDataSet(optionName);
			dsBase.Tables.Add(QueryConditionDataTable);
			dsBase.Tables.Add(OptionTable);
			DataSet ds;

			if (StaticVariable.sZENLEREXWebService.Execute(dsBase, out ds))
			{
				dsBase.Tables.Remove(QueryConditionDataTable);
				dsBase.Dispose();
				this.QueryOperation();
			}
			else
			{
				dsBase.Tables.Remove(QueryConditionDataTable);
				dsBase.Dispose();
				MessageWindow.Show(ds.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		private void gridQuery1_DoubleClick(object sender, System.EventArgs e)
		{
			BrowseRowOperation((int)Operation.BrowseRow,false);
		}

		/// <summary>
		/// 连续预览和打印
		/// </summary>
		/// <param name="PrintView">true-预览，false-打印</param>
		private void ConPrintViewOperation(bool PrintView)
		{			
			string strCondition = "";
			// Preview joins every grid ID into one condition, runs one query and shows one
			// preview. Print instead loops over rows with a non-blank VoucherDate and runs one
			// query and one print per row. The whole loop stops at the first empty condition or
			// failed query.
			if(PrintView)
			{
				strCondition = ConPrintViewCondition();
				if(strCondition == "") return;
				DataSet print = ConPrintQuery(strCondition);
				if(print == null) return;
				DataTable print_tb = print.Tables["ReturnSubTable"].Copy();
				PrintData(print_tb,PrintView);
			}
			else
			{
				for(int i=gridQuery1.Rows.Fixed;i<gridQuery1.Rows.Count;i++)
				{
					if((gridQuery1.Rows[i]["VoucherDate"] != null) && (gridQuery1.Rows[i]["VoucherDate"].ToString().Trim() != ""))
					{
						strCondition = ConPrintCondition(i);
						if(strCondition == "") return;
						DataSet print = ConPrintQuery(strCondition);
						if(print == null) return;
						DataTable print_tb = print.Tables["ReturnSubTable"].Copy();
						PrintData(print_tb,PrintView);
					}
				}
			}
		}
		/// <summary>
		/// 获取连续预览/打印的条件
		/// </summary>
		/// <returns>条件字符串</returns>
		private string ConPrintViewCondition()
		{
			if(gridQuery1.Rows.Count < 1) return "";
			string strCondition = "";			
			// Builds a comma-joined list of IDs and skips an ID once it is already in the list as a
			// whole ID, e.g. rows 101, 101, 205, 1 give "101,205,1".
			for(int i=gridQuery1.Rows.Fixed;i<gridQuery1.Rows.Count;i++)
			{
				string VoucherMainID = gridQuery1.Rows[i]["VoucherMainID"].ToString().Trim();
				// Wrapping both sides in commas makes only whole-ID matches count. With "101"
				// already listed, an ID "1" searches ",1," in ",101," and is still added.
				if((","+strCondition+",").IndexOf(","+VoucherMainID+",") < 0)
					if(strCondition == "")
						strCondition = VoucherMainID;
					else
						strCondition = strCondition + "," + VoucherMainID;
			}
			return strCondition; 
		}

		/// <summary>
		/// strCondition starts empty, so the result is just row i's trimmed VoucherMainID. A blank
		/// ID gives IndexOf("") = 0 and returns "", which ends the print loop in
		/// ConPrintViewOperation.
		/// </summary>
		private string ConPrintCondition(int i)
		{
			if(gridQuery1.Rows.Count < 1) return "";
			string strCondition = "";			
			string VoucherMainID = gridQuery1.Rows[i]["VoucherMainID"].ToString().Trim();
			if(strCondition.IndexOf(VoucherMainID) < 0)
				if(strCondition == "")
					strCondition = VoucherMainID;
				else
					strCondition = strCondition + "," + VoucherMainID;
			return strCondition;
		}
		/// <summary>
		/// 连续预览和打印
		/// </summary>
		/// <param name="sCondition">条件</param>
		/// <returns>返回一个包含内容表和表尾表的数据集</returns>
		private DataSet ConPrintQuery(string sCondition)
		{
			DataTable QueryCondition = new CreatorQueryConditionTable().Creator();
			DataSet QueryDataSet = new AccessDataSet().CreatInDataSet("Cwzz_Voucher_QueryMainSub");
			DataRow dr = QueryCondition.NewRow();
			dr["Name"] = "Condition";
			dr["Value"] = sCondition;
			QueryCondition.Rows.Add(dr);
			// The "Total" row is always sent, as "1" when the form's Total check box is ticked and
			// "0" otherwise. The lookup assumes a control named Total exists and is an
			// InputCheckBox.
			InputCheckBox cb = (InputCheckBox)CommonFunction.FindControl(this,"Total");
			if(cb.Checked)
			{
				dr = QueryCondition.NewRow();
				dr["Name"] = "Total";
				dr["Value"] = "1";
				QueryCondition.Rows.Add(dr);
			}
			else
			{
				dr = QueryCondition.NewRow();
				dr["Name"] = "Total";
				dr["Value"] = "0";
				QueryCondition.Rows.Add(dr);
			}
			QueryDataSet.Tables.Add(QueryCondition);
			DataSet ds;
			// Returns the server DataSet on success. On failure it shows the first Exception
			// message and returns null, which callers test before reading ReturnSubTable.
			if(StaticVariable.sZENLEREXWebService.Execute(QueryDataSet, out ds)) //连接服务器取数据
			{
				return ds;
			}
			else
			{
				MessageWindow.Show(ds.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return null;
			}
		}
		/// <summary>
		/// 整理多余文字
		/// </summary>
		/// <param name="SubTable">往来单位和摘要截取多余文字后的数据</param>
		private void WrapLongText(DataTable SubTable, out DataTable dt)
		{
			try
			{
				int i;
				//摘要和往来单位
				string AccName = "";
				string RecAccName = "";
				string Digest = "";
				string RecDigest = "";
				// Breaks AccName into 19-character lines and Digest into 20-character lines joined
				// by "\n". For example, a 45-character AccName becomes 19, 19 and 7 characters on
				// three lines.
				for (i=0;i<SubTable.Rows.Count;i++)
				{
					//往来单位
					if(SubTable.Rows[i]["AccName"] != null) AccName = SubTable.Rows[i]["AccName"].ToString().Trim();
					if(AccName.Length > 19)
					{
						while (AccName.Length > 19)
						{
							if(RecAccName != "")
							{
								RecAccName = RecAccName + "\n" + AccName.Substring(0,19);
								AccName = AccName.Substring(19,AccName.Length - 19);
							}
							else
							{
								RecAccName = AccName.Substring(0,19);
								AccName = AccName.Substring(19,AccName.Length - 19);
							}
						}
						RecAccName = RecAccName + "\n" + AccName;
					}
					else
						RecAccName = AccName;
					//摘要
					if(SubTable.Rows[i]["Digest"] != null) Digest = SubTable.Rows[i]["Digest"].ToString().Trim();
					if(Digest.Length > 20)
					{
						while (Digest.Length > 20)
						{
							if(RecDigest != "")
							{
								RecDigest = RecDigest + "\n" + Digest.Substring(0,20);
								Digest = Digest.Substring(20, Digest.Length - 20);
							}
							else
							{
								RecDigest = Digest.Substring(0,20);
								Digest = Digest.Substring(20, Digest.Length - 20);
							}
						}
						RecDigest = RecDigest + "\n" + Digest;
					}
					else
						RecDigest = Digest;
					SubTable.Rows[i]["AccName"] = RecAccName;
					// The accumulators are reset after each row so wrapped text does not carry
					// into the next row.
					RecAccName = "";
					SubTable.Rows[i]["Digest"] = RecDigest;
					RecDigest = "";
				}
			}
			catch(Exception)
			{
			}
			// An exception stops the wrapping, but rows already processed keep their changes, and
			// the copy is still returned.
			dt = SubTable.Copy();
		}
		/// <summary>
		/// 打印
		/// </summary>
		/// <param name="SubTable">内容表，在凭证打印时可传完整的数据集</param>
		/// <param name="PrintView">是否预览：true-预览、false-直接打印</param>
		private void PrintData(DataTable SubTable,bool PrintView)
		{
			string FormatName;
			FormatName = "金额格式连打";
			CommonProcess pub = new CommonProcess();
			// The table is renamed before wrapping so the copy returned by WrapLongText carries
			// the name BillSubDataTable.
			SubTable.TableName = "BillSubDataTable";
			//处理往来单位和摘要过长的情况
			WrapLongText(SubTable, out SubTable);
			
			pub.Print = false;
			DataSet DataSource = pub.GetData(this, "PageHeaderDataSource");
			// Remove by name throws if GetData returns no BaseSetDataTable, so the page-header
			// data set must contain it.
			DataSource.Tables.Remove("BaseSetDataTable");
			DataSource.Tables.Add(SubTable);
			// The printer gets a copy of the assembled set. Afterwards SubTable is removed from
			// DataSource, leaving DataSource without the sub table once printing returns.
			pub.PrintDataSource = DataSource.Copy();
			//打印
			if(FormatName != "")
				pub.ShowPrint(FormatName,this,gridQuery1,PrintView,false);

			DataSource.Tables.Remove(SubTable);
		}
		#endregion
	}
}
