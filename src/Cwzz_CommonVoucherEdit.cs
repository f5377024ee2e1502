/*
 * Edits a common voucher record tied to the caller-supplied VoucherMainID. On load the ID is shown
 * in its input control. On save the inputs are checked, then packed into an insert dataset when
 * OperationState is 0 or an update dataset when it is 1, and sent to the web service. Save closes
 * the form only on success, and state 2 disables the Save button.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Cwzz
{
	/// <summary>
	/// 凭证编辑界面
	/// </summary>
	public class Cwzz_CommonVoucherEdit : FrmCommonlyInput
	{
        /// <summary>
        /// The caller sets this before the form loads; both the load handler and the save path copy
        /// it into the voucher data.
        /// </summary>
        public string VoucherMainID;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public Cwzz_CommonVoucherEdit()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            // 
            // CancelOperationButton
            // 
            this.CancelOperationButton.Location = new System.Drawing.Point(312, 14);
            this.CancelOperationButton.Name = "CancelOperationButton";
            this.CancelOperationButton.Click += new System.EventHandler(this.CancelOperationButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new System.Drawing.Point(230, 14);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // FrmCommonlyInput
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(410, 271);
            this.InputControlsStylesCode = "Cwzz_CommonVoucherEdit";
            this.Name = "Cwzz_CommonVoucherEdit";
            this.QueryConditionObjectCode = "CommonVoucherCode";
            this.ServerInsertOperationObjectCode = "Cwzz_Voucher_CommonVoucherInsert";
            this.Text = "FrmCommonlyInput---新增";
            this.OperationStateChange += new System.EventHandler(this.Cwzz_CommonVoucherEdit_OperationStateChange);
            this.Load += new System.EventHandler(this.Cwzz_CommonVoucherEdit_Load);

        }
        #region 保存操作
        private bool SaveOperation()
        {
            bool Success = false;
            DataSet ds = null;
            DataSet refds = new DataSet();
            // If validation fails, no dataset is built and the server is not called.
            if (!CommonlyInputDataValidity()) return false;
            AccessDataSet accessDataSet = new AccessDataSet();
            if (this.OperationState == 0)
            {
                ds = accessDataSet.CreatInDataSet(ServerInsertOperationObjectCode);
                CommonlyInputGetData(ds);
                // This relies on CommonlyInputGetData having added the first CommonVoucher row;
                // the ID is written after the inputs are copied.
                ds.Tables["CommonVoucher"].Rows[0]["VoucherMainID"] = VoucherMainID;
            }
            else if(this.OperationState == 1) //编辑的时候
            {
               
                ds = accessDataSet.CreatInDataSet("Cwzz_Voucher_CommonVoucher_Update");
                // For an update, the row and the control both get the ID before
                // CommonlyInputGetData reads the inputs.
                DataRow MainRow = ds.Tables["CommonVoucher"].NewRow();
                MainRow["VoucherMainID"]=VoucherMainID;
                this.FindControl("VoucherMainID").Text = VoucherMainID;
                ds.Tables["CommonVoucher"].Rows.Add(MainRow);
                CommonlyInputGetData(ds);
                
            
            }

            if (StaticVariable.sZENLEREXWebService.Execute(ds, ref refds))
            {
                Success = true;
                MessageWindow.Show("保存完毕！", StaticVariable.MessageBoxTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
                MessageWindow.Show(refds.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return Success;
        }
        #endregion

        private void Cwzz_CommonVoucherEdit_Load(object sender, System.EventArgs e)
        {
            this.FindControl("VoucherMainID").Text = VoucherMainID;
        }
        #region 凭证明细表事件
        private void SaveButton_Click(object sender, System.EventArgs e)
        {
            // On failure the form stays open so the inputs can be corrected.
            if (SaveOperation())
                this.Close();
        }

        private void CancelOperationButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        #endregion

        private void Cwzz_CommonVoucherEdit_OperationStateChange(object sender, System.EventArgs e)
        {
            // Other states leave the Save button's enabled state unchanged.
            if (OperationState == 2)
            {
                this.SaveButton.Enabled=false;
            }
        }
	}
}
