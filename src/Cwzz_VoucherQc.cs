/*
 * Query-condition dialog for the voucher list. Default restores the input controls, and OK closes
 * only when CreateQueryConditionString succeeds. The caller then reads QueryCondition and
 * TitleCondition.
 */
#region
using System;
using System.Windows.Forms;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using ZENLEREX.Win.Common;

#endregion

namespace ZENLEREX.Client.Cwzz
{
	public class Cwzz_VoucherQc : ZENLEREX.Win.Frm.FrmQueryConditionInput
	{
		private System.ComponentModel.Container components = null;
		
		public Cwzz_VoucherQc()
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
		private void InitializeComponent()
		{
			// 
			// OkButton
			// 
			this.OkButton.Name = "OkButton";
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// DefaultButton
			// 
			this.DefaultButton.Name = "DefaultButton";
			this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
			// 
			// Cwzz_VoucherQc
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.InputControlsStylesCode = "Cwzz_VoucherQc";
			this.ClientSize = new System.Drawing.Size(346, 229);
			this.Name = "Cwzz_VoucherQc";
			this.StateExplain = false;
		}
		#region 窗体控件的操作

		private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			InputControlResume();
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			if(CreateQueryConditionString()) this.Close();
		}

		#endregion
	}
}
