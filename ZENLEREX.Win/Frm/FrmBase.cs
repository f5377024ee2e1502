/*
 * Base form that builds its input controls from style rows. Setting InputControlsStylesCode
 * creates one control per Control style row, places and parents it, and then resets the values to
 * their defaults. Later members find those controls through StyleControls and move their values
 * between the controls and a one-row table for the server. The form also sizes the top toolbar to
 * its visible buttons on load and opens a help list of toolbar buttons on F1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 所有窗体的基类：工具栏、按样式生成输入控件、F1 帮助。
	/// </summary>
	public class FrmBase : Form
	{
		protected ToolBar toolBarBase;
		protected ImageList imageListBase;
		private IContainer components = new Container();
		/// <summary>
		/// Every generated control, in creation order. Lookups by name take the first non-label
		/// match, so a duplicate name hides the later controls.
		/// </summary>
		internal List<Control> StyleControls = new List<Control>();
		//样式中没有指定父控件的输入控件放在此处
		internal Control InputArea;
		private string _InputControlsStylesCode = "";

		public event EventHandler InputTextTextChangedLeave;
		public event EventHandler InputCheckBoxCheckedChanged;

		public FrmBase()
		{
			imageListBase = new ImageList(components);
			toolBarBase = new ToolBar();
			toolBarBase.Name = "toolBarBase";
			toolBarBase.Appearance = ToolBarAppearance.Flat;
			toolBarBase.ImageList = imageListBase;
			toolBarBase.ShowToolTips = true;
			toolBarBase.Dock = DockStyle.Top;
			Controls.Add(toolBarBase);
			// Defaults to the form itself; FrmBill replaces it with its scrolling panel.
			InputArea = this;
			// KeyPreview lets the form see F1 before the focused control does.
			KeyPreview = true;
			StartPosition = FormStartPosition.CenterScreen;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) components.Dispose();
			base.Dispose(disposing);
		}

		public string InputControlsStylesCode
		{
			get { return _InputControlsStylesCode; }
			set
			{
				_InputControlsStylesCode = value;
				// Each assignment immediately builds controls for the new code, adding to any
				// built before.
				BuildStyleControls();
			}
		}

		public string InputTextStylesCode
		{
			get { return InputControlsStylesCode; }
			set { InputControlsStylesCode = value; }
		}

		public Control FindControl(string Name)
		{
			return CommonFunction.FindControl(this, Name);
		}

		//按样式生成控件
		internal virtual void BuildStyleControls()
		{
			foreach (DataRow Style in Styles.Rows("Control", "Style", _InputControlsStylesCode))
			{
				Control c;
				string Caption = Styles.Value(Style, "Label");
				switch (Styles.Value(Style, "Type"))
				{
					case "MyInputText":
						MyInputText Text = new MyInputText();
						Text.Style = Style;
						Text.LabelText = Caption;
						Text.TextChangedLeave += delegate(object s, EventArgs e) { if (InputTextTextChangedLeave != null) InputTextTextChangedLeave(s, e); };
						// A height above 30 makes the text box multi-line.
						if (Styles.Number(Style, "H") > 30) Text.myTextBox1.baseTextBox1.Multiline = true;
						c = Text;
						break;
					case "InputComboBox":
						InputComboBox Combo = new InputComboBox();
						Combo.LabelText = Caption;
						Combo.LoadItems(Styles.Value(Style, "Reference"), Styles.Value(Style, "Items"));
						c = Combo;
						break;
					case "InputCheckBox":
						InputCheckBox Check = new InputCheckBox();
						Check.Text = Caption;
						Check.CheckedChanged += delegate(object s, EventArgs e) { if (InputCheckBoxCheckedChanged != null) InputCheckBoxCheckedChanged(s, e); };
						c = Check;
						break;
					case "GroupBox":
						c = new GroupBox();
						c.Text = Caption;
						break;
					case "GridInput":
						GridInput Grid = new GridInput();
						// The grid's columns are the GridColumn rows of the same style whose Grid
						// value equals this control's name.
						Grid.SetColumns(Styles.Rows("GridColumn", "Style", _InputControlsStylesCode, "Grid", Styles.Value(Style, "Name")));
						c = Grid;
						break;
					default:
						c = new Label();
						c.Text = Caption;
						break;
				}
				c.Name = Styles.Value(Style, "Name");
				c.Tag = Style;
				c.SetBounds(Styles.Number(Style, "X"), Styles.Number(Style, "Y"), Styles.Number(Style, "W"), Styles.Number(Style, "H"));
				c.Visible = Styles.Value(Style, "Visible") != "0";
				// A Parent name is looked up among controls already created, so a parent must come
				// before its children in the style file. An unknown or empty parent puts the
				// control in InputArea.
				Control Parent = Styles.Value(Style, "Parent") == "" ? null : FindControl(Styles.Value(Style, "Parent"));
				(Parent == null ? InputArea : Parent).Controls.Add(c);
				StyleControls.Add(c);
			}
			// The Form style's text is used only when no text was set before.
			if (Text == "") Text = Styles.FormValue(_InputControlsStylesCode, "Text");
			SetReadOnly(false);
			InputControlsResume();
		}

		//取样式控件(标签、分组框除外)
		internal Control StyleInput(string Name)
		{
			foreach (Control c in StyleControls)
				if (c.Name == Name && !(c is Label) && !(c is GroupBox)) return c;
			return null;
		}

		internal GridInput StyleGrid
		{
			get
			{
				foreach (Control c in StyleControls)
					if (c is GridInput) return (GridInput)c;
				return null;
			}
		}

		internal static string DefaultValue(DataRow Style)
		{
			// A default of @User, @UserName, @Company or @Date is replaced by the current
			// operator, operator name, company or business date. Any other value is used
			// literally.
			switch (Styles.Value(Style, "Default"))
			{
				case "@User": return StaticVariable.OperationUserCode;
				case "@UserName": return StaticVariable.OperationUserName;
				case "@Company": return StaticVariable.OperationCompanyID;
				case "@Date": return StaticVariable.NewDateTime;
				default: return Styles.Value(Style, "Default");
			}
		}

		internal static void SetValue(Control c, object Value)
		{
			// Null and DBNull become empty, and dates become year-month-day. Check boxes count 1
			// or true, in any case, as checked. Labels and other control kinds are left unchanged.
			string s = Value == null || Value == DBNull.Value ? "" : Value is DateTime ? ((DateTime)Value).ToString("yyyy-MM-dd") : Value.ToString();
			if (c is InputComboBox) ((InputComboBox)c).SelectedValue = s;
			else if (c is InputCheckBox) ((InputCheckBox)c).Checked = s == "1" || s.ToUpper() == "TRUE";
			else if (c is MyInputText) c.Text = s;
		}

		internal static string GetValue(Control c)
		{
			if (c is InputComboBox) return ((InputComboBox)c).Value;
			// Check boxes round-trip as 1 and 0, matching what SetValue accepts.
			if (c is InputCheckBox) return ((InputCheckBox)c).Checked ? "1" : "0";
			return c.Text;
		}

		//输入控件恢复为样式默认值，表格清空
		internal void InputControlsResume()
		{
			foreach (Control c in StyleControls)
				if (c is GridInput) ((GridInput)c).GridDataSource = null;
				else if (!(c is Label) && !(c is GroupBox)) SetValue(c, DefaultValue((DataRow)c.Tag));
		}

		//浏览时只读，编辑时按样式
		internal void SetReadOnly(bool Browse)
		{
			foreach (Control c in StyleControls)
			{
				// Browse makes all inputs read-only; otherwise only a style ReadOnly of 1 does.
				// Grids ignore the style flag and are editable whenever the form is not browsing.
				bool ReadOnly = Browse || Styles.Value((DataRow)c.Tag, "ReadOnly") == "1";
				if (c is MyInputText) ((MyInputText)c).ReadOnly = ReadOnly;
				else if (c is GridInput) ((GridInput)c).AllowEditing = !Browse;
				else if (c is InputComboBox || c is InputCheckBox) c.Enabled = !ReadOnly;
			}
		}

		//逐个校验输入控件
		internal bool InputDataValidity()
		{
			foreach (Control c in StyleControls)
				if (c is MyInputText && !((MyInputText)c).DataValidity()) return false;
			return true;
		}

		//输入控件的数据：一行，列名为控件名
		internal DataTable InputDataTable(string TableName)
		{
			DataTable Table = new DataTable(TableName);
			DataRow dr = Table.NewRow();
			Table.Rows.Add(dr);
			foreach (Control c in StyleControls)
				if (StyleInput(c.Name) == c && !(c is GridInput))
				{
					Table.Columns.Add(c.Name);
					dr[c.Name] = GetValue(c);
				}
			return Table;
		}

		//工具栏高度随按钮行数，没有按钮时不显示
		protected override void OnLoad(EventArgs e)
		{
			int Bottom = 0;
			foreach (ToolBarButton b in toolBarBase.Buttons)
				if (b.Visible) Bottom = Math.Max(Bottom, b.Rectangle.Bottom);
			if (Bottom == 0) toolBarBase.Visible = false;
			else toolBarBase.Height = Bottom + 4;
			base.OnLoad(e);
		}

		//F1：列出工具栏按钮及其说明
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode != Keys.F1) return;
			Form Help = new Form();
			Help.Text = Text + "--帮助";
			Help.ClientSize = new Size(420, 300);
			Help.StartPosition = FormStartPosition.CenterParent;
			ListView List = new ListView();
			List.Name = "HelpList";
			List.Dock = DockStyle.Fill;
			List.View = View.Details;
			List.Columns.Add("按钮", 100);
			List.Columns.Add("说明", 300);
			foreach (ToolBarButton b in toolBarBase.Buttons)
				if (b.Style != ToolBarButtonStyle.Separator && b.Visible)
					List.Items.Add(new ListViewItem(new string[] { b.Text, b.ToolTipText }));
			Help.Controls.Add(List);
			Help.ShowDialog(this);
			Help.Dispose();
		}
	}
}
