using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.ClientUI;
using Xunit;

namespace DraviVexSuite.Tests.ClientUI
{
	/// <summary>
	/// Every control of the client UI library: those that no licence gates open with their
	/// resources; the viewer and the time line, which hold licensed controls, refuse to construct.
	/// </summary>
	public class ControlsTests
	{
		private static Control Create(Type type)
		{
			if (type == typeof(PlaybackToolbar))
				return new PlaybackToolbar(null);
			if (type == typeof(PlaybackTimeLine))
				return new PlaybackTimeLine(null);
			if (type == typeof(TextQueryForm))
				return new TextQueryForm("Caption", "Prompt");
			try
			{
				return (Control)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		[Fact]
		public void Controls_OpenWithTheirResources_AndLicensedOnesRefuse()
		{
			Type[] types = typeof(DraviVexViewer).Assembly.GetExportedTypes()
				.Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
			List<string> opened = new List<string>();
			foreach (Type type in types)
			{
				if (type == typeof(DraviVexViewer) || type == typeof(PlaybackTimeLine))
				{
					Assert.Throws<LicenseException>(() => Create(type));
					continue;
				}
				using (Control control = Create(type))
				using (Form host = control as Form ?? new Form())
				{
					if (control != host)
						host.Controls.Add(control);
					host.Show();
					Application.DoEvents();
					host.Close();
				}
				opened.Add(type.Name);
			}
			Assert.Equal(new[] { "GMSHoverButton", "PlaybackToolbar", "PtzPanel", "RCHoverButton", "RecMenu", "TextQueryForm" },
				opened.OrderBy(n => n).ToArray());
		}

		[Fact]
		public void HoverButton_PointerEntersBeforeItsHoverPicture_AndTheMiddleFillsTheWidth()
		{
			using (GMSHoverButton button = new GMSHoverButton())
			using (Bitmap picture = new Bitmap(12, 10))
			{
				using (Graphics g = Graphics.FromImage(picture))
					g.Clear(Color.Red);
				button.Size = new Size(60, 10);
				button.ImageNormal = picture;
				Control inner = button.Controls[0];
				// No hover picture is set yet: the pointer entering must not throw.
				typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(inner, new object[] { EventArgs.Empty });
				Bitmap drawn = (Bitmap)inner.BackgroundImage;
				for (int x = 0; x < 60; x++)
					Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(x, 5).ToArgb());
			}
		}

		[Fact]
		public void Viewer_ReadsItsDemoOverlay_ByTheNameItAsksFor()
		{
			// DraviVexViewer's demo timeout overlays this image on every view.
			using (Stream stream = typeof(DraviVexViewer).Assembly.GetManifestResourceStream("JALRINEX.DraviVexSuite.ClientUI.invalid.png"))
			using (Bitmap image = new Bitmap(stream))
				Assert.True(image.Width > 0 && image.Height > 0);
		}
	}
}
