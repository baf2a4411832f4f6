using System;
using System.Drawing;
using JaldeMex.CCTV.Layout;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// Viewer layouts (JaldeMex.CCTV.UIControls, VideoWall.Interface, VideoWall.Server video wall) and their thumbnails.
	/// </summary>
	public class LayoutTests
	{
		[Fact]
		public void Layout_ParsesAndWritesItsSerialForm()
		{
			RCLayout quad = RCLayout.FromString("Quad;1@0:0:1:1\n1:0:1:1\n0:1:1:1\n1:1:1:1");

			Assert.Equal("Quad", quad.DisplayName);
			Assert.Equal(4, quad.Count);
			Assert.Equal(new Size(2, 2), quad.Size);
			Assert.Equal(new Rectangle(1, 0, 1, 1), quad.Regions[1]);
			Assert.True(RCLayout.AreSame(quad, RCLayouts.TwoByTwo));

			RCLayout back = RCLayout.FromString(RCLayouts.OnePlusFive.Serialise());
			Assert.True(RCLayout.AreSame(RCLayouts.OnePlusFive, back));
			Assert.Null(back.DisplayName);
			Assert.Equal("Quad", RCLayout.FromString(quad.Serialise(true)).DisplayName);

			// Overlapping regions, gaps and malformed lines are refused.
			Assert.Throws<ArgumentException>(() => RCLayout.FromString("0:0:2:2\n1:1:1:1"));
			Assert.Throws<ArgumentException>(() => RCLayout.FromString("0:0:1:1\n1:1:1:1"));
			Assert.Throws<ArgumentException>(() => RCLayout.FromString("0:0:1"));
		}

		[Fact]
		public void UniformLayouts_AreRowMajorGrids()
		{
			RCLayout grid = RCLayouts.GetUniformLayout(3, 2);

			Assert.Equal(6, grid.Count);
			Assert.Equal(new Size(3, 2), grid.Size);
			Assert.Equal(new Rectangle(2, 1, 1, 1), grid.Regions[5]);
			Assert.True(RCLayout.AreSame(RCLayouts.ThreeByThree, RCLayouts.GetUniformLayout(new Size(3, 3))));
			Assert.Throws<ArgumentException>(() => RCLayouts.GetUniformLayout(0, 2));
		}

		[Fact]
		public void ImageCreator_DrawsTheRegionsScaledToTheThumbnail()
		{
			using (Bitmap img = (Bitmap)RCLayoutImageCreator.GetImage(RCLayouts.OnePlusFive, new Size(60, 60),
				Color.Blue, Color.White, 1))
			{
				Assert.Equal(new Size(60, 60), img.Size);
				// The big tile spans 40 x 40 pixels; its outline and the next tile's meet at x = 40.
				Assert.Equal(Color.White.ToArgb(), img.GetPixel(40, 10).ToArgb());
				Assert.Equal(Color.White.ToArgb(), img.GetPixel(10, 40).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(20, 20).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(50, 10).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(30, 50).ToArgb());
			}
		}
	}
}
