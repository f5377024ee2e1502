// 打印机替身(stand-in for a printer)：本机没有安装打印机时代替打印机使用。
// 每页画到一张位图上；指定了目录就把每页存成 PNG(文件名按打印顺序排列)，否则只留在 Pages 里供预览。
// 没有打印机时 PrintDocument.Print() 读纸张设置就出错，所以由 Print(document) 自己走一遍打印过程。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ZENLEREX.Win.Common
{
	public class PngPrintController : PrintController
	{
		private static DateTime LastJob;
		private string Folder, Stamp;
		private Bitmap Page;
		public readonly List<Bitmap> Pages = new List<Bitmap>();
		//纸张(百分之一英寸)：A4 横放；位图按 Zoom 倍放大
		public Size PaperSize = new Size(1169, 827);
		public int Zoom = 2;

		//Folder 为 null：只生成页面，不存文件
		public PngPrintController(string Folder)
		{
			this.Folder = Folder;
		}

		public override void OnStartPrint(PrintDocument Document, PrintEventArgs e)
		{
			DateTime Now = DateTime.Now;
			LastJob = Now > LastJob ? Now : LastJob.AddMilliseconds(1);
			Stamp = LastJob.ToString("yyyyMMddHHmmssfff");
			Pages.Clear();
			if (Folder != null) Directory.CreateDirectory(Folder);
		}

		public override Graphics OnStartPage(PrintDocument Document, PrintPageEventArgs e)
		{
			Page = new Bitmap(PaperSize.Width * Zoom, PaperSize.Height * Zoom);
			Page.SetResolution(100, 100);
			Graphics g = Graphics.FromImage(Page);
			g.Clear(Color.White);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.ScaleTransform(Zoom, Zoom);
			return g;
		}

		public override void OnEndPage(PrintDocument Document, PrintPageEventArgs e)
		{
			Pages.Add(Page);
			if (Folder != null)
				Page.Save(Path.Combine(Folder, Stamp + "_page" + Pages.Count.ToString("000") + ".png"), ImageFormat.Png);
		}

		//打印：引发文档的 BeginPrint、PrintPage(直到没有下一页)、EndPrint
		public void Print(PrintDocument Document)
		{
			// Page and margin bounds here are always PaperSize with a 50-unit margin, whatever the
			// document's page settings say, and no QueryPageSettings event is raised; a real print
			// run takes bounds from each page's settings and raises QueryPageSettings before every
			// page.
			Rectangle Bounds = new Rectangle(Point.Empty, PaperSize);
			Rectangle Margin = Rectangle.Inflate(Bounds, -50, -50);
			PrintEventArgs Args = new PrintEventArgs();
			Raise(Document, "OnBeginPrint", Args);
			if (Args.Cancel) return;
			OnStartPrint(Document, Args);
			PrintPageEventArgs e;
			do
			{
				Graphics g = OnStartPage(Document, new PrintPageEventArgs(null, Margin, Bounds, Document.DefaultPageSettings));
				e = new PrintPageEventArgs(g, Margin, Bounds, Document.DefaultPageSettings);
				Raise(Document, "OnPrintPage", e);
				g.Dispose();
				OnEndPage(Document, e);
			} while (e.HasMorePages && !e.Cancel);
			Raise(Document, "OnEndPrint", Args);
			OnEndPrint(Document, Args);
		}

		private static void Raise(PrintDocument Document, string Method, EventArgs e)
		{
			try
			{
				typeof(PrintDocument).GetMethod(Method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Document, new object[] { e });
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
		}
	}
}
