using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace CrystalReportsUpdater.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// A run that changes nothing leaves MelteRex.exe.config equal to this text. Tests compare
        /// against it to show the config was not touched.
        /// </summary>
        static readonly string StubConfig = File.ReadAllText(Path.Combine(UpdaterRun.Top, "stubs", "MelteRex.exe.config"));

        static string[] InstallerCommands(UpdaterRun run) =>
            Regex.Matches(run.Output, "Windows Installer stand-in: (msiexec .*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        static string InstallCommand(UpdaterRun run) => $"msiexec /i {run.App}/CR13SP32MSI32_0-80007712.MSI /qn";

        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        [Fact]
        public void AWorkstationOnTheLatestVersionIsLeftAsItIs()
        {
            using (var run = new UpdaterRun())
            {
                // 13.0.32 is the version the updater treats as latest.
                run.SetRegistry(UpdaterRun.Key32, "CRRuntime32Version", "13.0.32");
                run.Start();
                run.WaitUntilComplete();

                // In the regex "." does not match a newline, so each ".*" stays on one log line.
                // The three lines must therefore appear in this order.
                Assert.Matches("32 bit version found: 13.0.32\n.*Workstation is already on the latest version\n.*Crystal reports update completed", run.Log);
                Assert.Empty(InstallerCommands(run));
                Assert.Equal(StubConfig, File.ReadAllText(run.MelteRexConfig));
            }
        }

        [Fact]
        public void WithNoRuntimeItInstallsAndAddsTheBindingRedirects()
        {
            using (var run = new UpdaterRun())
            {
                // With no version values seeded, nothing is uninstalled and only the install runs.
                run.Start();
                run.WaitUntilComplete();

                Assert.Equal(new[] { InstallCommand(run) }, InstallerCommands(run));
                Assert.Contains("Config file updated", run.Log);
                XNamespace asm = "urn:schemas-microsoft-com:asm.v1";
                // runtime has no namespace, while assemblyBinding and its children are in the
                // asm.v1 namespace.
                var assemblies = XDocument.Load(run.MelteRexConfig).Root.Element("runtime").Element(asm + "assemblyBinding").Elements(asm + "dependentAssembly").ToList();
                // Assert.Equal compares the sequences, so all sixteen names must appear in exactly
                // this order.
                Assert.Equal(new[]
                {
                    "CrystalReports.Engine", "ReportSource", "Shared", "Web", "Windows.Forms", "ReportAppServer.ClientDoc",
                    "ReportAppServer.CommonControls", "ReportAppServer.CommonObjectModel", "ReportAppServer.Controllers",
                    "ReportAppServer.CubeDefModel", "ReportAppServer.DataDefModel", "ReportAppServer.DataSetConversion",
                    "ReportAppServer.ObjectFactory", "ReportAppServer.Prompting", "ReportAppServer.ReportDefModel", "ReportAppServer.XmlSerialize"
                }.Select(name => "CrystalDecisions." + name), assemblies.Select(a => (string)a.Element(asm + "assemblyIdentity").Attribute("name")));
                foreach (var assembly in assemblies)
                {
                    Assert.Equal("692fbea5521e1304", (string)assembly.Element(asm + "assemblyIdentity").Attribute("publicKeyToken"));
                    Assert.Equal("neutral", (string)assembly.Element(asm + "assemblyIdentity").Attribute("culture"));
                    // oldVersion is one exact version, not a range, and it is redirected to
                    // 13.0.4000.0.
                    Assert.Equal("13.0.2000.0", (string)assembly.Element(asm + "bindingRedirect").Attribute("oldVersion"));
                    Assert.Equal("13.0.4000.0", (string)assembly.Element(asm + "bindingRedirect").Attribute("newVersion"));
                }
            }
        }

        /// <summary>
        /// Row one seeds 32-bit 13.0.26 and 64-bit 13.0.10 and expects two uninstalls in this
        /// order. Row two has no 64-bit version value, only a DisplayVersion under the product's
        /// Uninstall key.
        /// </summary>
        [Theory]
        [InlineData("13.0.26", "13.0.10", null, "{007E6B4F-6276-470C-9799-E572E9A8C984} {9EFF1F10-990C-4DE8-A4C7-7EEE1952F159}")]
        [InlineData("13.0.5", null, "13.0.0.99", "{0441D301-5C34-4DC6-B7C8-0727344AA220}")]
        public void KnownOldRuntimesAreUninstalledBeforeTheInstall(string version32, string version64, string displayVersion64, string productCodes)
        {
            string[] codes = productCodes.Split(' ');
            using (var run = new UpdaterRun())
            {
                foreach (string code in codes)
                {
                    run.SetRegistry(Uninstall + code, "DisplayName", "Crystal Reports runtime");
                }
                run.SetRegistry(UpdaterRun.Key32, "CRRuntime32Version", version32);
                if (version64 != null) run.SetRegistry(UpdaterRun.Key64, "CRRuntime64Version", version64);
                // SetRegistry rewrites values.xml whole, so in row two the DisplayName written
                // above for this code is replaced by DisplayVersion.
                if (displayVersion64 != null) run.SetRegistry(Uninstall + "{0441D301-5C34-4DC6-B7C8-0727344AA220}", "DisplayVersion", displayVersion64);
                run.Start();
                run.WaitUntilComplete();

                Assert.Equal(codes.Select(code => $"msiexec /x {code} /qn")
                    .Concat(new[] { InstallCommand(run) }), InstallerCommands(run));
                Assert.All(codes, code => Assert.False(Directory.Exists(run.RegistryFolder(Uninstall + code))));
                Assert.Contains("Config file updated", run.Log);
            }
        }

        [Fact]
        public void AnUninstallOfAProductThatIsNotInstalledDoesNotHoldUpTheInstall()
        {
            using (var run = new UpdaterRun())
            {
                run.SetRegistry(UpdaterRun.Key32, "CRRuntime32Version", "13.0.26");
                run.Start();
                // The wait for an installer that never starts ends after 60 polls.
                run.WaitUntilComplete(120);

                Assert.Equal(new[] { "msiexec /x {007E6B4F-6276-470C-9799-E572E9A8C984} /qn", InstallCommand(run) }, InstallerCommands(run));
                Assert.Contains("Config file updated", run.Log);
            }
        }

        [Fact]
        public void AConfigThatAlreadyBindsAssembliesStaysAsItWas()
        {
            using (var run = new UpdaterRun())
            {
                // The empty assemblyBinding element is enough for the updater to skip its edit.
                // The file must then stay byte for byte the same.
                string config = StubConfig.Replace("</configuration>",
                    "  <runtime>\n    <assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\" />\n  </runtime>\n</configuration>");
                Directory.CreateDirectory(Path.GetDirectoryName(run.MelteRexConfig));
                // The config is written before Start, so the updater reads this text instead of
                // the stub config.
                File.WriteAllText(run.MelteRexConfig, config);
                run.Start();
                run.WaitUntilComplete();

                Assert.Contains("Config file already contains assembly binding", run.Log);
                Assert.Equal(config, File.ReadAllText(run.MelteRexConfig));
            }
        }

        [Fact]
        public void AConfigThatCannotBeReadIsReportedAsAFailure()
        {
            using (var run = new UpdaterRun())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(run.MelteRexConfig));
                // Text that is not XML makes loading throw XmlException, which the updater reports
                // as a failure.
                File.WriteAllText(run.MelteRexConfig, "not xml");
                run.Start();
                run.WaitUntilReported();

                Assert.Contains("Exception: System.Xml.XmlException", run.Log);
            }
        }

        [Fact]
        public void AnInstallThatBringsNoNewRuntimeFailsAndLeavesTheConfig()
        {
            using (var run = new UpdaterRun())
            {
                run.Start(without: "CR13SP32MSI32_0-80007712.MSI");
                run.WaitUntilReported();

                Assert.Single(InstallerCommands(run));
                Assert.Contains("Exception: System.Exception: Crystal reports 13.0.32 was not found after the install", run.Log);
                // No "Config file" text at all shows the config step was never reached.
                Assert.DoesNotContain("Config file", run.Log);
                Assert.Equal(StubConfig, File.ReadAllText(run.MelteRexConfig));
                // Once the message box is closed, the window tells of the failure.
                run.WaitFor(() => run.Click("OK") && run.Log.Contains("Crystal reports update failed"));
                Assert.DoesNotContain("Crystal reports update completed", run.Log);
            }
        }

        [Fact]
        public void TheButtonStartsMelteRexAndClosesTheUpdater()
        {
            using (var run = new UpdaterRun())
            {
                run.SetRegistry(UpdaterRun.Key32, "CRRuntime32Version", "13.0.32");
                run.Start();
                run.WaitUntilComplete();

                // The button is enabled just after the last log line, so the click is repeated until it takes.
                run.WaitFor(() => run.Click("Start MelteRex") && run.HasExited);
                Assert.Contains($"MelteRex stand-in started: {run.App}/", run.Output);
            }
        }
    }
}
