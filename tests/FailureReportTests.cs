using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CrystalReportsUpdater.Tests
{
    /// <summary>
    /// An update fails when the installer cannot be started: no cmd.exe, with a runtime to uninstall.
    /// </summary>
    public class FailureReportTests
    {
        /// <summary>
        /// WITHOUT becomes "cmd.exe " plus the extra name, for example "cmd.exe teams". With
        /// 13.0.26 present the updater must run an uninstall, which it cannot start without
        /// cmd.exe.
        /// </summary>
        static void StartFailing(UpdaterRun run, string without)
        {
            run.SetRegistry(UpdaterRun.Key32, "CRRuntime32Version", "13.0.26");
            run.Start("cmd.exe " + without);
        }

        [Fact]
        public void AFailedUpdateIsReportedToTheWebhook()
        {
            using (var run = new UpdaterRun())
            {
                StartFailing(run, "");
                run.WaitUntilReported();

                Assert.Contains("Exception:", run.Log);
                // WaitUntilReported has already seen "(end of card)", so the card's first line is
                // in the output and IndexOf does not return -1.
                string card = run.Output.Substring(run.Output.IndexOf("Teams stand-in received a card"));
                string databaseTime = Regex.Match(run.Output, @"SELECT GETDATE\(\) -> \[\('(.*)',\)\]").Groups[1].Value;
                Assert.StartsWith("Teams stand-in received a card: CrystalReportsUpdater (Error)\n", card);
                Assert.Contains("\nStore: Harbour Street Store\n", card);
                Assert.Contains($"\nDate: {databaseTime}\n", card);
                Assert.Contains($"\nLogs: {run.Log}", card);
            }
        }

        [Fact]
        public void WithTheDatabaseDownTheStoreIsNa()
        {
            using (var run = new UpdaterRun())
            {
                StartFailing(run, "sqlserver");
                // Each of the two queries waits out the connection timeout of 15 seconds.
                run.WaitUntilReported(90);

                Assert.Contains("\nStore: na\n", run.Output);
            }
        }

        [Fact]
        public void WithTheWebhookUnreachableSerilogsErrorIsKeptAndOldOnesPruned()
        {
            using (var run = new UpdaterRun())
            {
                string errors = Path.Combine(run.App, "SerilogErrors");
                // The old file is both named and stamped 31 days back, so pruning can match it by
                // either.
                string old = Path.Combine(errors, $"SeriLog - {DateTime.Now.AddDays(-31):dd.MM.yyyy}.log");
                Directory.CreateDirectory(errors);
                File.WriteAllText(old, "");
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-31));
                StartFailing(run, "teams");

                // ReadIfThere returns "" for a missing file, so a missing error file fails
                // Contains instead of throwing.
                run.WaitFor(() => !File.Exists(old));
                Assert.Contains("Caught exception while emitting to sink", UpdaterRun.ReadIfThere(Path.Combine(errors, $"SeriLog - {DateTime.Now:dd.MM.yyyy}.log")));
            }
        }
    }
}
