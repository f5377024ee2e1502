using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZENLEREX.Tests
{
	// Test helper: a fresh copy of the seed for each test, toolbar presses, and answers to modal windows from a timer.
	public static class Ui
	{
		public static List<string> Messages = new List<string>();
		private static Queue<Func<Form, bool>> Steps = new Queue<Func<Form, bool>>();
		private static List<Form> Seen = new List<Form>();
		private static Timer Timer;
		private static string Data;

		// The forms load modules from Application.StartupPath, the start's folder; under the test host it
		// names the host's folder, so the process's first argument is pointed at the start (Mono's embedding API).
		[DllImport("__Internal")]
		private static extern int mono_runtime_set_main_args(int argc, string[] argv);

		// Options: account-set options to turn on, e.g. "Cwzz_AutoFillSeep".
		public static void Start(string User = "admin", params string[] Options)
		{
			if (Data != null) File.Delete(Data);
			Data = Path.Combine(Path.GetTempPath(), "erp" + Guid.NewGuid().ToString("N") + ".xml");
			string Seed = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(StaticVariable).Assembly.Location), "ErpData.xml"));
			foreach (string o in Options) Seed = Seed.Replace("Name=\"" + o + "\" Value=\"0\"", "Name=\"" + o + "\" Value=\"1\"");
			File.WriteAllText(Data, Seed);
			StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(Data) { UserCode = User, CompanyID = "01" };
			StaticVariable.OperationUserCode = User;
			StaticVariable.OperationUserName = User == "admin" ? "系统管理员" : User;
			StaticVariable.OperationCompanyID = "01";
			StaticVariable.OperationCompanyName = "总公司";
			StaticVariable.NewDateTime = "2026-12-14";
			StaticVariable.ForeignCurrCode = "RMB";
			StaticVariable.RefreshAccInformation();
			Messages.Clear();
			Steps.Clear();
			// forms an earlier test left open are closed, so a test sees only the forms it opens
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
			if (Timer == null)
			{
				mono_runtime_set_main_args(1, new[] { Path.Combine(Path.GetDirectoryName(typeof(StaticVariable).Assembly.Location), "ZENLEREX.Client.exe") });
				// the last test's copy of the seed goes when the tests end
				AppDomain.CurrentDomain.DomainUnload += delegate { File.Delete(Data); };
				Timer = new Timer { Interval = 100 };
				Timer.Tick += Tick;
				Timer.Start();
			}
		}

		// Queue answers: a button text ("Yes", "OK", "No") for a message box, or an action on the next modal form.
		public static void Answer(params object[] Answers)
		{
			foreach (object a in Answers)
				Steps.Enqueue(a as Func<Form, bool> ?? (f => Click(f, (string)a)));
		}

		private static void Tick(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (Seen.Contains(f) || !f.Modal || !f.Visible) continue;
				Seen.Add(f);
				FieldInfo Text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (Text != null) Messages.Add((string)Text.GetValue(f));
				// answered from the form's own message loop: a timer does not tick again while its handler runs
				Func<Form, bool> Step = Steps.Count > 0 ? Steps.Dequeue() : null;
				f.BeginInvoke((MethodInvoker)delegate
				{
					if (Step != null && Step(f)) return;
					Messages.Add("unanswered: " + f.Text);
					f.DialogResult = DialogResult.Cancel;
				});
				return;
			}
		}

		public static bool Click(Control Parent, string Text)
		{
			foreach (Control c in Parent.Controls)
			{
				if (c is Button && (c.Text == Text || c.Name == Text)) { ((Button)c).PerformClick(); return true; }
				if (Click(c, Text)) return true;
			}
			return false;
		}

		// Press a toolbar button by its Tag, as a click would (a disabled button does nothing).
		public static void Press(FrmBase Form, string Tag)
		{
			ToolBar Bar = (ToolBar)typeof(FrmBase).GetField("toolBarBase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
			foreach (ToolBarButton b in Bar.Buttons)
				if ((string)b.Tag == Tag && b.Enabled)
					typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Bar, new object[] { new ToolBarButtonClickEventArgs(b) });
			Pump();
		}

		public static void Set(FrmBase Form, string Name, object Value)
		{
			Control c = Form.FindControl(Name);
			if (c is InputComboBox) ((InputComboBox)c).SelectedValue = Value;
			else if (c is CheckBox) ((CheckBox)c).Checked = (bool)Value;
			else c.Text = (string)Value;
		}

		// Type into a text input as a person does: enter it, type, leave it.
		public static void Type(FrmBase Form, string Name, string Text)
		{
			TextBox Box = ((MyInputText)Form.FindControl(Name)).myTextBox1.baseTextBox1;
			Raise(Box, "OnEnter");
			Box.Text = Text;
			Raise(Box, "OnLeave");
		}

		// Type into a grid cell through its editor.
		public static void Type(GridInput Grid, int Row, string Column, string Text)
		{
			Grid.Row = Row;
			Grid.Col = Grid.Cols[Column].Index;
			Grid.StartEditing(Row, Grid.Col);
			foreach (Control c in Grid.Controls)
				if (c is TextBox && c.Visible) c.Text = Text;
			Grid.FinishEditing(false);
			Pump();
		}

		public static void Raise(Control c, string Method, object Args = null)
		{
			typeof(Control).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { Args ?? EventArgs.Empty });
		}

		// Pages in a print preview window, or PNG pages the printer stand-in writes by the action.
		public static int Pages(Control Preview)
		{
			int n = Preview is PictureBox ? 1 : 0;
			foreach (Control c in Preview.Controls) n += Pages(c);
			return n;
		}

		// the printed pages in print order, each as a hash of its PNG
		public static List<string> Printed(Action Print)
		{
			string Folder = Path.Combine(Application.StartupPath, "print");
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			Print();
			if (!Directory.Exists(Folder)) return new List<string>();
			return Directory.GetFiles(Folder, "*.png").OrderBy(f => f).Select(f => Convert.ToBase64String(MD5.Create().ComputeHash(File.ReadAllBytes(f)))).ToList();
		}

		public static void Pump()
		{
			for (int i = 0; i < 5; i++) Application.DoEvents();
		}

		public static T Show<T>(T Form) where T : Form
		{
			Form.Show();
			Pump();
			return Form;
		}

		public static object Field(object Target, string Name)
		{
			for (Type t = Target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (f != null) return f.GetValue(Target);
			}
			return null;
		}

		// Server call as the forms make it.
		public static DataSet Call(string Code, params string[] NameValues)
		{
			DataTable Condition = new CreatorQueryConditionTable().Creator();
			for (int i = 0; i < NameValues.Length; i += 2) Condition.Rows.Add(NameValues[i], NameValues[i + 1]);
			DataSet Input = new AccessDataSet().CreatInDataSet(Code);
			Input.Tables.Add(Condition);
			DataSet Output;
			StaticVariable.sZENLEREXWebService.Execute(Input, out Output);
			return Output;
		}
	}
}
