using System;
using System.ComponentModel;
using System.IO;
using Galvoza.Shared;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Export;
using JaldeMex.CCTV.Utility;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// RCDvrExporter: JaldeMex.CCTV.Client RCDeviceClient exports a DVR recording through the Galvoza.SDKs.NMAccessSDK export client, which
	/// the unlicensed access router refuses.
	/// </summary>
	public class DvrExporterTests
	{
		private static RCDevRecExportRequest Request(string type)
		{
			RCDevRecExportRequest req = new RCDevRecExportRequest("rec1", type);
			req.SetExportRange(DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow.AddMinutes(-5));
			return req;
		}

		[Fact]
		public void Export_ReachesTheRouter_WhichRefusesIt()
		{
			string dir = Path.Combine(Path.GetTempPath(), "dvr-export-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			RCParam[] ps = {
				new RCParam("PelviVel.Export.Param.ExportPath.String", dir),
				new RCParam("PelviVel.Export.Param.ExportName.String", "clip"),
				new RCParam("PelviVel.Export.Param.ExportTarget.String", "/test/dvr/10.0.0.1/recording/1"),
			};
			RCProgressHandler progress = (s, e) => { };
			try
			{
				IRCRecordingExport exp = (IRCRecordingExport)Activator.CreateInstance(typeof(RCDvrExporter), "token", null);

				// MP4 and native files are written by a sink the router hands out.
				Assert.Throws<LicenseException>(() =>
					exp.ExportRecordingClip(Request(RCDevRecExportRequest.ExportTypeMP4), null, progress, null, ps));

				// The raw file is written locally; the router refuses the connect to the recording.
				RCExportException ex = Assert.Throws<RCExportException>(() =>
					exp.ExportRecordingClip(Request(RCDevRecExportRequest.ExportTypeRaw), null, progress, null, ps));
				Assert.Equal(ExportStatus.ExportError, ex.Status);
				Assert.IsType<LicenseException>(ex.InnerException);

				Assert.Throws<ArgumentException>(() =>
					exp.ExportRecordingClip(Request("ExportTypeOther"), null, progress, null, ps));
				Assert.Throws<ArgumentException>(() =>
					exp.ExportRecordingClip(Request(RCDevRecExportRequest.ExportTypeRaw), null, progress, null, null));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
