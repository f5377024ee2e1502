/*
 * A fixed-size input dialog with Save and Cancel buttons. OperationState 2 makes the inputs
 * read-only, and every change of OperationState raises OperationStateChange. CommonlyInputGetData
 * copies the form's inputs for the style's main table into row 0 of a DataSet the caller provides,
 * so one DataSet can collect several forms' data.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 一般录入对话框：保存、取消按钮，按样式主表取数据。
	/// </summary>
	public class FrmCommonlyInput : FrmBase
	{
		protected Button SaveButton = new Button();
		protected Button CancelOperationButton = new Button();
		/// <summary>
		/// The default is 0. Here only the value 2 has a meaning, which is read-only.
		/// </summary>
		private int _OperationState = 0;
		private string _ServerInsertOperationObjectCode = "";
		private string _QueryConditionObjectCode = "";

		public event EventHandler OperationStateChange;

		public FrmCommonlyInput()
		{
			toolBarBase.Visible = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			SaveButton.Name = "SaveButton";
			SaveButton.Text = "保存(&S)";
			SaveButton.SetBounds(230, 14, 70, 25);
			CancelOperationButton.Name = "CancelOperationButton";
			CancelOperationButton.Text = "取消(&C)";
			CancelOperationButton.SetBounds(312, 14, 70, 25);
			Controls.Add(SaveButton);
			Controls.Add(CancelOperationButton);
		}

		public int OperationState
		{
			get { return _OperationState; }
			set
			{
				_OperationState = value;
				// Any value other than 2 makes the inputs editable again. The event fires on every
				// set, even when the value is unchanged.
				SetReadOnly(value == 2);
				if (OperationStateChange != null) OperationStateChange(this, EventArgs.Empty);
			}
		}

		public string ServerInsertOperationObjectCode
		{
			get { return _ServerInsertOperationObjectCode; }
			set { _ServerInsertOperationObjectCode = value; }
		}

		public string QueryConditionObjectCode
		{
			get { return _QueryConditionObjectCode; }
			set { _QueryConditionObjectCode = value; }
		}

		public string MainTableName
		{
			// This is read from the style on each access, so it follows the current
			// InputControlsStylesCode.
			get { return Styles.FormValue(InputControlsStylesCode, "MainTableName"); }
		}

		public bool CommonlyInputDataValidity()
		{
			return InputDataValidity();
		}

		//输入数据写入主表第一行(缺少的表、行、列自动添加)
		public void CommonlyInputGetData(DataSet InputDataSet)
		{
			// An existing table with this name is reused; otherwise an empty table is added.
			DataTable Table = InputDataSet.Tables.Contains(MainTableName) ? InputDataSet.Tables[MainTableName] : InputDataSet.Tables.Add(MainTableName);
			if (Table.Rows.Count == 0) Table.Rows.Add(Table.NewRow());
			DataTable Input = InputDataTable(MainTableName);
			foreach (DataColumn dc in Input.Columns)
			{
				// Missing columns are added with DataColumnCollection.Add(string), which makes
				// string columns. Only row 0 of the input table is read. It overwrites the
				// matching cells, and other columns of the target row are left as they were.
				if (!Table.Columns.Contains(dc.ColumnName)) Table.Columns.Add(dc.ColumnName);
				Table.Rows[0][dc.ColumnName] = Input.Rows[0][dc];
			}
		}
	}
}
