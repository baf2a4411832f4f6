using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.CSharp;
using Xunit;

namespace DraviVexSuite.Tests.Branding
{
	/// <summary>
	/// BrandingManager scans beside the entry assembly (VideoWall.Server's exe), or, where there is none (ASP.NET, VideoWall.Web.Quorum),
	/// beside Galvoza.Branding.dll itself. Each test runs a small program in its own process, its parts
	/// taken from out/: Mono keeps the first-loaded copy of an assembly for every AppDomain of a process,
	/// and a recursing BrandException overflows the stack and leaves Mono hung, so the run is bounded.
	/// </summary>
	public class BrandingManagerTests
	{
		const string ProgramSource = @"
using System;
using Galvoza.Branding;
public class Probe : MarshalByRefObject
{
	public string Read()
	{
		Brand b = BrandingManager.GetManager().CurrentBrand;
		return b.GetType().Assembly.Location + ""\n"" + b.GetString(""WallLayouts"") + ""\n""
			+ b.GetImage(""WebWallHeader"").Size + ""\n"" + b.GetIcon(""WallAppIcon"").Size;
	}
}
public static class Program
{
	// With a folder: read the brand in an AppDomain based there, as ASP.NET hosts VideoWall.Web.Quorum; else as an exe.
	public static void Main(string[] args)
	{
		Probe p = args.Length == 0 ? new Probe() : (Probe)AppDomain.CreateDomain(""site"", null,
			new AppDomainSetup { ApplicationBase = args[0] }).CreateInstanceFromAndUnwrap(typeof(Probe).Assembly.Location, ""Probe"");
		Console.WriteLine(p.Read());
	}
}";

		static string OutDir([CallerFilePath] string source = "")
		{
			// tests/DraviVexSuite.Tests/bin -> ../../../out; a scratch build elsewhere goes by the source path.
			string bin = Path.GetDirectoryName(typeof(BrandingManagerTests).Assembly.Location);
			string dir = Path.GetFullPath(Path.Combine(bin, "../../../out"));
			if (!File.Exists(Path.Combine(dir, "Galvoza.Branding.dll")))
				dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../out"));
			return dir;
		}

		/// <summary>Builds the program alone in a temporary folder and runs it there; returns all it printed.</summary>
		static string RunProgram(string args)
		{
			string dir = Path.Combine(Path.GetTempPath(), "brandprobe-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string exe = Path.Combine(dir, "BrandProbe.exe");
				CompilerParameters cp = new CompilerParameters(
					new[] { Path.Combine(OutDir(), "Galvoza.Branding.dll"), "System.Drawing.dll" }, exe);
				cp.GenerateExecutable = true;
				Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(cp, ProgramSource).Errors.HasErrors);

				ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
				{ UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, WorkingDirectory = dir };
				psi.EnvironmentVariables["MONO_PATH"] = OutDir();
				using (Process p = Process.Start(psi))
				{
					Task<string> stdout = p.StandardOutput.ReadToEndAsync();
					Task<string> stderr = p.StandardError.ReadToEndAsync();
					bool exited = p.WaitForExit(30000);
					if (!exited)
						p.Kill();
					Assert.True(exited, "the program did not end");
					return stdout.Result + stderr.Result;
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void Manager_FindsPrivazaInDeploymentFolder_AndServesStringAndImage()
		{
			string output = RunProgram("\"" + OutDir() + "\"");

			Assert.Contains(Path.Combine(OutDir(), "Galvoza.Branding.Privaza.dll") + "\n<ArrayOfMPDLayout>", output);
			Assert.Contains("{Width=16, Height=16}\n{Width=16, Height=16}", output);
		}

		[Fact]
		public void NoBrandBesideProgram_CurrentBrandThrowsBrandException_WithoutRecursing()
		{
			string output = RunProgram("");

			Assert.Contains("BrandException: Current brand is not set!", output);
		}
	}
}
