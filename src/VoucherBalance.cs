/*
 * Shows in a grid with a select column the bill rows that the service returns for one company,
 * year, period, date, account and set of auxiliary codes. The caller fills the string properties
 * before the form loads. The Load handler turns eleven of them into Name/Value condition rows and
 * sends them under Cwzz_Voucher_Balance. It binds BillMainDataTable to the grid and fills the
 * header labels from ReturnNameTable and the first bill row. ShowAssistType builds the auxiliary
 * caption from the names whose codes are set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;



namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// VoucherBalance 的摘要说明。
	/// </summary>
	public class VoucherBalance :FrmBillDataSourceConsult 
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Every field starts empty. An empty code is still sent as a condition but leaves its item
		/// out of the caption.
		/// </summary>
		private string sKjYear="";
		private string sCompanyID="";		
		private string sCompanyName="";
		private string sPeriod="";
		private string sVoucherDate="";
		private string sAccCode="";
		/// <summary>
		/// Each code/name pair works together: the code goes to the service, and when it is
		/// non-empty ShowAssistType shows the matching name.
		/// </summary>
		private string sCusCode="";
		private string sCusName="";
		private string sSupplierCode="";
		private string sSupplierName="";
		private string sDeptCode="";
		private string sDeptName="";
		private string sPersonCode="";
		private string sPersonName="";
		private string sProjectCode="";
		private string sProjectName="";
		private string sItemCode="";
		private string sItemName="";

		public VoucherBalance()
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
			this.AllSelectButton.Name = "AllSelectButton";
			this.AllClearButton.Name = "AllClearButton";
			this.OkButton.Location = new System.Drawing.Point(400, 296);
			this.OkButton.Name = "OkButton";
			this.CancelOperationButton.Name = "CancelOperationButton";
			this.QueryButton.Name = "QueryButton";
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(592, 325);
			this.InputTextStylesCode = "Cwzz_VoucherBalance";
			this.Name = "VoucherBalance";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Cwzz_VoucherBalance";
			this.Load += new System.EventHandler(this.VoucherBalance_Load);

		}
		#endregion

		#region 属性设置

		/// <summary>
		/// Sent as the CompanyID condition. The company label, however, is filled from
		/// StaticVariable.OperationCompanyName.
		/// </summary>
		public string CompanyID
		{
			get
			{
				return sCompanyID;
			}
			set
			{
				sCompanyID = value;
			}
		}

		public string CompanyName
		{
			get
			{
				return sCompanyName;
			}
			set
			{
				sCompanyName = value;
			}
		}

		/// <summary>
		/// Sent as a plain string. The format is whatever the caller and the server operation agree
		/// on.
		/// </summary>
		public string KjYear
		{
			get
			{
				return sKjYear;
			}
			set
			{
				sKjYear = value;
			}
		}

		public string Period
		{
			get
			{
				return sPeriod;
			}
			set
			{
				sPeriod = value;
			}
		}

		public string VoucherDate
		{
			get
			{
				return sVoucherDate;
			}
			set
			{
				sVoucherDate = value;
			}
		}

		public string AccCode
		{
			get
			{
				return sAccCode;
			}
			set
			{
				sAccCode = value;
			}
		}

		public string CusCode
		{
			get
			{
				return sCusCode;
			}
			set
			{
				sCusCode = value;
			}
		}

		public string CusName
		{
			get
			{
				return sCusName ;
			}
			set
			{
				sCusName = value ;
			}
		}

		public string SupplierCode
		{
			get
			{
				return sSupplierCode;
			}
			set
			{
				sSupplierCode = value;
			}
		}

		public string SupplierName
		{
			get
			{
				return sSupplierName;
			}
			set
			{
				 sSupplierName = value;
			}
		}

		public string DeptCode
		{
			get
			{
				return sDeptCode;
			}
			set
			{
				sDeptCode = value;
			}
		}

		public string DeptName
		{
			get
			{
				return sDeptName;
			}
			set
			{
				sDeptName = value;
			}
		}

		public string PersonCode
		{
			get
			{
				return sPersonCode;
			}
			set
			{
				sPersonCode = value;
			}
		}

		public string PersonName
		{
			get
			{
				return sPersonName;
			}
			set
			{
				sPersonName = value;
			}
		}

		public string ProjectCode
		{
			get
			{
				return sProjectCode;
			}
			set
			{
				sProjectCode = value;
			}
		}

		public string ProjectName
		{
			get
			{
				return sProjectName;
			}
			set
			{
				sProjectName = value;
			}
		}


		public string ItemCode
		{
			get
			{
				return sItemCode;
			}
			set
			{
				sItemCode = value;
			}
		}

		public string ItemName
		{
			get
			{
				return sItemName;
			}
			set
			{
				sItemName = value;
			}
		}

		#endregion		

		private void VoucherBalance_Load(object sender, System.EventArgs e)
		{
			// Must be set before FindControl(GridName) below looks up the grid.
			this.GridName = "Grid";
			
			// The inherited condition panel is hidden; the conditions come only from the
			// properties.
			FindControl("QueryConditionGroupBox").Visible = false;


			//设置查询条件
			DataTable QueryCondition = new DataTable("QueryCondition");
			// Rows are added in a fixed order, one per condition, and each value is sent as a
			// string even when it is empty.
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");

			DataRow NewRow;
			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "CompanyID";
			NewRow["Value"] = CompanyID;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "KjYear";
			NewRow["Value"] = KjYear;			
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "Period";
			NewRow["Value"] = Period;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "VoucherDate";
			NewRow["Value"] = VoucherDate;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "AccCode";
			NewRow["Value"] = AccCode;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "CusCode";
			NewRow["Value"] = CusCode;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "SupplierCode";
			NewRow["Value"] = SupplierCode;
			QueryCondition.Rows.Add(NewRow);
			
			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "DeptCode";
			NewRow["Value"] = DeptCode;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "PersonCode";
			NewRow["Value"] = PersonCode;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "ProjectCode";
			NewRow["Value"] = ProjectCode;
			QueryCondition.Rows.Add(NewRow);

			NewRow = QueryCondition.NewRow();
			NewRow["Name"] = "ItemCode";
			NewRow["Value"] = ItemCode;
			QueryCondition.Rows.Add(NewRow);
			DataSet MySet;
			// The operation name selects the server query. The condition table travels in the same
			// set.
			MySet = new  AccessDataSet().CreatInDataSet("Cwzz_Voucher_Balance");
			MySet.Tables.Add(QueryCondition);

			DataSet ReturnDataSet;
			if (StaticVariable.sZENLEREXWebService.Execute(MySet, out ReturnDataSet))			
			{
				GridInput DataGrid = (GridInput)FindControl(GridName);
				DataGrid.ShowSelectColumn = true;
                // The select column uses the name held by the base class.
                DataGrid.SelectColumnName = SelectColumnName;
                DataGrid.GridDataSource = ReturnDataSet.Tables["BillMainDataTable"];

				FindControl("lblCompany").Text= StaticVariable.OperationCompanyName;
				// The first row of ReturnNameTable supplies the account name, unit and currency
				// labels.
				FindControl("lblAccCode").Text = AccCode + " -- " + ReturnDataSet.Tables["ReturnNameTable"].Rows[0]["AccName"].ToString().Trim();
				FindControl("lblAccUnit").Text = ReturnDataSet.Tables["ReturnNameTable"].Rows[0]["UnitName"].ToString().Trim();
				FindControl("lblCurrName").Text = ReturnDataSet.Tables["ReturnNameTable"].Rows[0]["ForeignCurrName"].ToString().Trim();
				// The period label joins the first bill row's year and period with a dot.
				FindControl("lblKjQj").Text = ReturnDataSet.Tables["BillMainDataTable"].Rows[0]["KjYear"].ToString().Trim() + "." + 
					ReturnDataSet.Tables["BillMainDataTable"].Rows[0]["Period"].ToString().Trim();
				// The caption lists only the auxiliary items whose codes are set.
				FindControl("lblAssist").Text = ShowAssistType();
			}
			else
			{
                // On failure, the message is read from the first row of the Exception table.
                MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Appends "label：name || " for each non-empty code in a fixed order, then cuts the
		/// trailing " || ". For example, only CusCode and DeptCode set gives "客户：A || 部门：B".
		/// </summary>
		private string ShowAssistType()
		{
			string Temp = "";
			if(CusCode!="")
			{
				Temp = Temp + "客户：" + CusName + " || ";
			}

			if(SupplierCode!="")
			{
				Temp = Temp + "供应商：" + SupplierName + " || ";
			}

			if(DeptCode!="")
			{
				Temp = Temp + "部门：" + DeptName + " || ";
			}

			if(PersonCode!="")
			{
				Temp = Temp + "个人：" + PersonName + " || ";
			}

			if(ProjectCode!="")
			{
				Temp = Temp + "工程项目：" + ProjectName + " || ";
			}

			if(ItemCode!="")
			{
				Temp = Temp + "专项核算项目：" + ItemName + " || ";
			}

			// Returning early with no codes set avoids Substring with a negative length below.
			if(Temp=="")
				return "";
			
			// Removes exactly the four characters of the last separator.
			Temp = Temp.Substring(0,Temp.Length-4);
			return Temp;
		}
	}
}
