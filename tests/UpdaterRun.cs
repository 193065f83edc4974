using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The runs share the stand-ins' ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalReportsUpdater.Tests
{
    /// <summary>
    /// One start of the updater through the README's start, start.sh, in a new run folder. Dispose
    /// ends start.sh, which ends all that it started.
    /// </summary>
    sealed class UpdaterRun : IDisposable
    {
        public const string Key32 = @"SOFTWARE\WOW6432Node\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports";
        public const string Key64 = @"SOFTWARE\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports";
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "updater-run-" + Guid.NewGuid().ToString("N"));
        readonly StringBuilder output = new StringBuilder();
        Process process;

        public UpdaterRun()
        {
            Directory.CreateDirectory(Folder);
        }

        public string App => Path.Combine(Folder, "app");
        public string MelteRexConfig => Path.Combine(Folder, "C:", "Melterex", "MelteRex.exe.config");
        public string Log => ReadIfThere(Path.Combine(App, "crystal_report_update_log.txt"));
        public bool HasExited => process.HasExited;

        /// <summary>What start.sh and all it started printed.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public static string ReadIfThere(string path) => File.Exists(path) ? File.ReadAllText(path) : "";

        /// <summary>Where Mono's registry keeps a key under HKEY_LOCAL_MACHINE.</summary>
        public string RegistryFolder(string key) => Path.Combine(Folder, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));

        /// <summary>A string value under HKEY_LOCAL_MACHINE, in the files of Mono's registry.</summary>
        public void SetRegistry(string key, string name, string value)
        {
            string folder = RegistryFolder(key);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"), $"<values>\n<value name=\"{name}\"\ntype=\"string\">{value}</value>\n</values>\n");
        }

        public void Start(string without = "")
        {
            var start = new ProcessStartInfo("bash", $"\"{Top}/start.sh\" \"{Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["NO_BUILD"] = "1";
            start.EnvironmentVariables["WITHOUT"] = without;
            process = Process.Start(start);
            DataReceivedEventHandler keep = (sender, line) => { lock (output) output.AppendLine(line.Data); };
            process.OutputDataReceived += keep;
            process.ErrorDataReceived += keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Clicks the control that shows this text, if there is one, and returns true.</summary>
        public bool Click(string text)
        {
            Process.Start("xdotool", $"search --name \"^{text}$\" mousemove --window %1 5 5 click 1").WaitForExit();
            return true;
        }

        public void WaitFor(Func<bool> condition, int seconds = 60)
        {
            for (var clock = Stopwatch.StartNew(); !condition(); Thread.Sleep(500))
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out. The run printed:\n" + Output + "\nIts log:\n" + Log);
            }
        }

        public void WaitUntilComplete(int seconds = 60) => WaitFor(() => Log.Contains("Crystal reports update completed"), seconds);

        /// <summary>Waits until the Teams stand-in has printed a whole card.</summary>
        public void WaitUntilReported(int seconds = 60) => WaitFor(() => Output.Contains("(end of card)"), seconds);

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                process.WaitForExit(10000);
            }
            Directory.Delete(Folder, true);
        }
    }
}
