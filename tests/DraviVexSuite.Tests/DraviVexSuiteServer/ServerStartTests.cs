using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.Server;
using JaldeMex.CCTV.Activation;
using Xunit;

namespace DraviVexSuite.Tests.DraviVexSuiteServer
{
    /// <summary>
    /// The three starts of the DraviVex server, from out/ as a user runs them: with no licence
    /// each takes its refusal branch.
    /// </summary>
    public class ServerStartTests
    {
        private static string OutDir([CallerFilePath] string source = "")
        {
            // tests/DraviVexSuite.Tests/bin -> ../../../out; a scratch build elsewhere goes by the source path.
            string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out"));
            if (!File.Exists(Path.Combine(dir, "JALRINEX.DraviVexSuite.Server.dll")))
                dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../out"));
            return dir;
        }

        private static string Run(string program, string args, string dir, string stdin, out int exitCode, string eventLog = null)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, args);
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            if (eventLog != null)
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLog;
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(stdin);
                p.StandardInput.Close();
                System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
                System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException(program + " " + args + " did not end");
                }
                exitCode = p.ExitCode;
                return output.Result + err.Result;
            }
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dravivex-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Console_PrintsTheLicenceRefusalAndWaitsForEnter()
        {
            Assert.False(DraviVexServer.IsLicensed());

            string dir = NewDir();
            try
            {
                int exitCode;
                string output = Run("mono", "\"" + Path.Combine(OutDir(), "JALRINEX.DraviVexSuite.ServerConsole.exe") + "\"", dir, "\n", out exitCode);
                Assert.Contains("System.ComponentModel.LicenseException", output);
                Assert.Contains("Press Enter to exit", output);
                Assert.DoesNotContain("DraviVex Server Console is running", output);
                Assert.Equal(0, exitCode);
                // Refused before the server opened any store in the start folder.
                Assert.Empty(Directory.GetFiles(dir, "*.xml"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Service_LogsTheRefusalAndEndsItself()
        {
            string dir = NewDir();
            try
            {
                string eventLog = Path.Combine(dir, "eventlog");
                int exitCode;
                Run("mono-service", "--no-daemon -d:\"" + dir + "\" -l:\"" + Path.Combine(dir, "service.lock") + "\" \"" +
                    Path.Combine(OutDir(), "JALRINEX.DraviVexSuite.Service.exe") + "\"", dir, "", out exitCode, eventLog);

                // The service copies its first-run data to its working folder, then kills itself.
                string work = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PRIVAZA", "DraviVexService");
                string log = string.Concat(Directory.GetFiles(eventLog, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("Working Directory set to: " + work, log);
                Assert.Contains("No valid license was found", log);
                Assert.Contains("<PermName>PelviVel.Permission.Administration</PermName>", File.ReadAllText(Path.Combine(work, "users.xml")));
                Assert.NotEqual(0, exitCode);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Runs in the checker's domain: records the first form shown and closes it.</summary>
        public sealed class CheckerDomain : MarshalByRefObject
        {
            public string Shown { get; private set; }

            public void CloseFirstForm()
            {
                Application.Idle += delegate
                {
                    if (Shown == null && Application.OpenForms.Count > 0)
                    {
                        Form form = Application.OpenForms[0];
                        Shown = form.GetType().FullName + ": " + form.Text;
                        form.Close();
                    }
                };
            }
        }

        [Fact]
        public void LicenceChecker_OpensTheActivationForm()
        {
            string exe = Path.Combine(OutDir(), "JALRINEX.DraviVexSuite.ServerLicenseChecker.exe");
            AppDomain domain = AppDomain.CreateDomain("licence-checker", null,
                new AppDomainSetup { ApplicationBase = OutDir(), ConfigurationFile = exe + ".config" });
            try
            {
                CheckerDomain checker = (CheckerDomain)domain.CreateInstanceFromAndUnwrap(typeof(CheckerDomain).Assembly.Location, typeof(CheckerDomain).FullName);
                Exception error = null;
                // With the installer's switch a licensed server would end silently; here the form opens.
                Thread ui = new Thread(() =>
                {
                    try
                    {
                        checker.CloseFirstForm();
                        domain.ExecuteAssembly(exe, new string[] { "/show-invalid-only" });
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Assert.True(ui.Join(60000), "the licence checker did not end");
                Assert.Null(error);
                Assert.Equal(typeof(RCBrandableLicenseForm).FullName + ": DraviVexSuite Activate Your License", checker.Shown);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
