/*
 * Runs an unattended update of the 32-bit report runtime as soon as the form is shown, then lets
 * the user launch the main executable. RunCrystalUpdate reads the installed versions from the
 * registry and picks silent msiexec uninstall commands for known older versions. It then starts
 * the bundled installer through cmd and blocks in InstallWait after each command until Windows
 * Installer finishes. If the registry afterwards reports the target version, UpdateConfig adds
 * assembly binding redirects to the application's config file. Each step reports through
 * DoProgUpdate, which posts label and bar changes to the UI thread and appends to a text log,
 * while RunTimer ticks on a worker thread until IsComplete is set.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Threading;
using CrystalReportsUpdater.Classes;
using Serilog.Events;

namespace Crystal_Reports_Updater_Test
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Progress value shared by the steps. Getting versions, each uninstall and the config step
        /// each add 10, the install step sets it to 80, and finally shows 100. Example with both
        /// old runtimes present: 10, 20, 30, then 80, 90, 100.
        /// </summary>
        int UpdateProg = 0;
        /// <summary>
        /// Compared verbatim with the registry string, so any other value, older or newer, counts
        /// as out of date.
        /// </summary>
        string UpdateVersion = "13.0.32";
        /// <summary>
        /// File name only; Log prefixes it with the base directory.
        /// </summary>
        string LogFile = "crystal_report_update_log.txt";
        /// <summary>
        /// Set on the UI thread at the end of finally and polled by RunTimer on a worker thread to
        /// end its loop.
        /// </summary>
        bool IsComplete = false;
        /// <summary>
        /// Set when the OS is 32-bit and the runtime is not on the latest version. It switches the
        /// final message and icon.
        /// </summary>
        bool OperatingSystemErr = false;
        /// <summary>
        /// Set in the catch block when the update fails. It switches the final message and icon.
        /// </summary>
        bool UpdateErr = false;
        /// <summary>
        /// Built once in the constructor and used only in the catch block to report a failed
        /// update.
        /// </summary>
        readonly SeriLogging _seriLog;
        /// <summary>
        /// Captured on the thread that builds the form, so lambdas running on pool threads can post
        /// control changes back to it.
        /// </summary>
        readonly SynchronizationContext synchronizationContext;

        public Form1()
        {
            InitializeComponent();

            synchronizationContext = SynchronizationContext.Current;

            // The folder path is built by plain concatenation, so the trailing separator of
            // BaseDirectory supplies the slash before the folder name.
            _seriLog = new SeriLogging(CrystalReportsUpdater.Properties.Settings.Default.WebhookURL,
                $"{AppDomain.CurrentDomain.BaseDirectory}SerilogErrors", 30);
        }

        /// <summary>
        /// This method is async void because the Shown handler starts it without awaiting. All
        /// failures are handled in the catch below. The awaits resume on the UI context, which lets
        /// finally set controls directly.
        /// </summary>
        private async void RunCrystalUpdate()
        {
            string file_path = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                Log("App started");

                // Not awaited, so the timer loops on a pool thread in parallel with the whole
                // update until finally sets IsComplete.
                Task.Run(() =>
                {
                    RunTimer();
                });

                await Task.Run(() =>
                {
                    DoProgUpdate("Getting installed versions", UpdateProg += 10);
                });

                // An empty string means no version value was found and is the not-installed marker
                // for every branch below.
                string _32Ver = GetVersion32();
                string _64Ver = GetVersion64();
                if(_32Ver != "")
                {
                    Log($"32 bit version found: {_32Ver}");
                }
                if(_64Ver != "")
                {
                    Log($"64 bit version found: {_64Ver}");
                }

                // Silent (/qn) install of the MSI shipped beside the executable. The path is
                // quoted because the base directory may contain spaces.
                string file_name_install_32 = $"msiexec /i \"{file_path}CR13SP32MSI32_0-80007712.MSI\" /qn";

                // Uninstall commands keyed by product code with /x, for known older 32-bit
                // installs; the three below are for 64-bit ones.
                string Uninstall1301 = "msiexec /x {083988D7-BDA9-4244-983B-409A634BBC09} /qn";
                string Uninstall1307 = "msiexec /x {A5C0BFEA-E59D-4245-A970-81BC16232221} /qn";
                string Uninstall13026 = "msiexec /x {007E6B4F-6276-470C-9799-E572E9A8C984} /qn";

                string UninstallOfficial1300099 = "msiexec /x {0441D301-5C34-4DC6-B7C8-0727344AA220} /qn";
                string UninstallOfficial13010 = "msiexec /x {9EFF1F10-990C-4DE8-A4C7-7EEE1952F159} /qn";
                string UninstallOfficial13026 = "msiexec /x {E470F6C5-E2DA-4C97-8A29-EDAA5B8A5CBD} /qn";

                string Uninstall32 = "";
                string Uninstall64 = "";

                // A version not listed leaves its command empty, so that install is left in place
                // and only the new install runs.
                switch (_32Ver)
                {
                    case "13.0.1":
                        Uninstall32 = Uninstall1301;
                        break;
                    case "13.0.7":
                        Uninstall32 = Uninstall1307;
                        break;
                    case "13.0.26":
                        Uninstall32 = Uninstall13026;
                        break;
                }
                switch (_64Ver)
                {
                    case "13.0.0.99":
                        Uninstall64 = UninstallOfficial1300099;
                        break;
                    case "13.0.10":
                        Uninstall64 = UninstallOfficial13010;
                        break;
                    case "13.0.26":
                        Uninstall64 = UninstallOfficial13026;
                        break;
                }

                // When the 32-bit version already equals the target, nothing is done, whatever the
                // 64-bit one is. Example: _32Ver empty and _64Ver "13.0.26" on a 64-bit OS removes
                // only the 64-bit install, then installs.
                if (_32Ver != "" || _64Ver != "")
                 {
                    if (_32Ver != UpdateVersion)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            if (Uninstall32 != "")
                            {
                                await Task.Run(() =>
                                {
                                    DoProgUpdate($"Uninstalling crystal reports {_32Ver} 32bit", UpdateProg += 10);
                                });

                                // RunInstall only starts the command and returns. The InstallWait
                                // that follows keeps the next msiexec from starting while this one
                                // still runs.
                                RunInstall(Uninstall32);

                                await Task.Run(() =>
                                {
                                    InstallWait();
                                });
                            }

                            if (Uninstall64 != "")
                            {
                                await Task.Run(() =>
                                {
                                    DoProgUpdate($"Uninstalling crystal reports {_64Ver} 64bit", UpdateProg += 10);
                                });

                                RunInstall(Uninstall64);

                                await Task.Run(() =>
                                {
                                    InstallWait();
                                });
                            }

                            // Progress jumps straight to 80 however many uninstalls ran.
                            await Task.Run(() =>
                            {
                                DoProgUpdate($"Installing crystal reports {UpdateVersion}", UpdateProg = 80);
                            });

                            RunInstall(file_name_install_32);

                            await Task.Run(() =>
                            {
                                InstallWait();
                            });

                            // The registry is read again after the install. The config is changed
                            // only if it now reports exactly UpdateVersion, else the update fails.
                            if (GetVersion32() == UpdateVersion)
                            {
                                // The return still runs finally, which shows the success message
                                // because neither error flag is set.
                                await UpdateConfig();

                                return;
                            }
                            // Caught below, where UpdateErr is set so that finally reports a
                            // failed update.
                            throw new Exception($"Crystal reports {UpdateVersion} was not found after the install");

                        }
                        else
                        {
                            // Progress is not advanced. This text is replaced moments later by
                            // finally's message for OperatingSystemErr.
                            await Task.Run(() =>
                            {
                                DoProgUpdate($"32bit OS detected, system not compatible! Please contact your administrator", UpdateProg);
                            });
                            OperatingSystemErr = true;

                            return;
                        }
                    }
                    else
                    {
                        // Neither flag is set, so finally still shows the completed message and
                        // the check icon.
                        await Task.Run(() =>
                        {
                            DoProgUpdate($"Workstation is already on the latest version", UpdateProg);
                        });

                        return;
                    }
                }
                else
                {
                    // Nothing found installed: the same install-and-verify steps as above, with no
                    // uninstalls.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        await Task.Run(() =>
                        {
                            DoProgUpdate($"Installing crystal reports {UpdateVersion}", UpdateProg = 80);
                        });

                        RunInstall(file_name_install_32);

                        await Task.Run(() =>
                        {
                            InstallWait();
                        });

                        if (GetVersion32() == UpdateVersion)
                        {
                            await UpdateConfig();

                            return;
                        }
                        throw new Exception($"Crystal reports {UpdateVersion} was not found after the install");
                    }
                    else
                        OperatingSystemErr = true;
                }


            }
            catch (Exception a)
            {
                // Any exception from the registry reads, the install commands or the config write
                // ends up here. MessageBox.Show blocks until dismissed, so finally runs only after
                // that.
                UpdateErr = true;
                Log("Exception: " + a.ToString());
                _seriLog.LogEvent("There was an issue processing crystal report updates", a,LogEventLevel.Error);
                MessageBox.Show(a.ToString());
            }
            finally
            {
                // Checked in order: OperatingSystemErr wins over UpdateErr, and only when neither
                // is set is the check icon shown.
                string FinalMessage = "Crystal reports update completed";

                if (OperatingSystemErr)
                {
                    FinalMessage = "32bit Windows installation detected, system not compatible!";
                    // Only the caption changes; button1_Click still starts the executable and
                    // closes the form.
                    button1.Text = "Exit Application";
                    picStatus2.Visible = true;
                }
                else if (UpdateErr)
                {
                    FinalMessage = "Crystal reports update failed";
                    picStatus2.Visible = true;
                }
                else
                    picStatus.Visible = true;

                // After this await, the button is enabled and IsComplete stops RunTimer's loop.
                await Task.Run(()  =>
                {
                    DoProgUpdate(FinalMessage, 100);
                });

                button1.Enabled = true;
                IsComplete = true;
            }
        }

        /// <summary>
        /// Runs cmd /C with the command in a hidden window and returns at once without waiting.
        /// Disposing the Process object only releases this handle; the child process keeps running.
        /// </summary>
        private void RunInstall(string command)
        {
            System.Diagnostics.Process install = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = "/C " + command;
            install.StartInfo = startInfo;
            install.Start();
            install.Dispose();
        }

        /// <summary>
        /// Two phases, polled once a second. First it waits until the Windows Installer execution
        /// mutex exists, for at most 60 polls, as an msiexec that fails at once never takes it;
        /// then until it is gone, with no upper limit. If another installer already holds it, the
        /// first phase ends at once.
        /// </summary>
        private void InstallWait()
        {
            Log("Waiting for installer to start");
            bool MutexStarted = false;
            int Polls = 0;
            do
            {
                try
                {
                    // OpenExisting throws when no mutex of that name exists. Success only proves
                    // the mutex exists, and the handle is closed again at once.
                    using (var mutex = System.Threading.Mutex.OpenExisting(@"Global\_MSIExecute"))
                    {
                        MutexStarted = true;
                    };
                }
                catch (Exception)
                {
                    MutexStarted = false;
                }

                // The sleep also runs after a successful poll, so each phase lasts at least one
                // second.
                System.Threading.Thread.Sleep(1000);

            } while (MutexStarted != true && ++Polls < 60);

            Log("Waiting for installer to complete");
            // Reset so the second loop starts as if the installer were running. If the first phase
            // ran out of polls, the first poll here finds no mutex and the loop ends after one
            // second.
            MutexStarted = true;
            do
            {
                try
                {
                    using (var mutex = System.Threading.Mutex.OpenExisting(@"Global\_MSIExecute"))
                    {
                        MutexStarted = true;
                    };
                }
                catch (Exception)
                {
                    MutexStarted = false;
                }

                System.Threading.Thread.Sleep(1000);

            } while (MutexStarted == true);

            Log("Installer completed");
        }

        private string GetVersion32()
        {
            string version = "";
            // A missing key or value leaves the empty string, which RunCrystalUpdate treats as not
            // installed.
            using (RegistryKey myKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = myKey.OpenSubKey(@"SOFTWARE\WOW6432Node\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports"))
                {
                    if (subKey != null)
                    {
                        object o = subKey.GetValue("CRRuntime32Version");
                        if (o != null)
                        {
                            version = o.ToString();
                        }
                    }
                }
            }
            return version;
        }

        private string GetVersion64()
        {
            string version = "";
            using (RegistryKey myKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64))
            {
               
                using (RegistryKey subKey = myKey.OpenSubKey(@"SOFTWARE\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports"))
                {
                    if (subKey != null)
                    {
                        object o = subKey.GetValue("CRRuntime64Version");
                        if (o != null)
                        {
                            version = o.ToString();
                        }
                    }
                }

                // With no 64-bit runtime value, this falls back to DisplayVersion under the
                // uninstall entry whose product code is the one in UninstallOfficial1300099.
                if(version == "")
                {
                    using (RegistryKey subKey = myKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0441D301-5C34-4DC6-B7C8-0727344AA220}"))
                    {
                        if (subKey != null)
                        {
                            object o = subKey.GetValue("DisplayVersion");
                            if (o != null)
                            {
                                version = o.ToString();
                            }
                        }
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Loads the config from a fixed absolute path. Any assemblyBinding element already in the
        /// file, related or not, makes it return without writing anything. Otherwise it appends a
        /// runtime element with one dependentAssembly per listed name and saves. A missing file
        /// throws into RunCrystalUpdate's catch, which reports the update as failed.
        /// </summary>
        private async Task UpdateConfig()
        {
            await Task.Run(() =>
            {
                DoProgUpdate("Updating config", UpdateProg += 10);
            });

            string configPath = @"C:\Melterex\MelteRex.exe.config";

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(configPath);

            if(doc.GetElementsByTagName("assemblyBinding").Count>0)
            {
                Log($"Config file already contains assembly binding");
                return;
            }

            var runtimeElement = doc.CreateElement("runtime");
            // The runtime reads redirects only in this namespace. Creating the children in it too
            // keeps them from being written with an empty xmlns.
            var assemblyBinding = doc.CreateElement("assemblyBinding", "urn:schemas-microsoft-com:asm.v1");
            assemblyBinding.SetAttribute("xmlns", "urn:schemas-microsoft-com:asm.v1");

            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.CrystalReports.Engine"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportSource"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.Shared"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.Web"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.Windows.Forms"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.ClientDoc"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.CommonControls"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.CommonObjectModel"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.Controllers"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.CubeDefModel"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.DataDefModel"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.DataSetConversion"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.ObjectFactory"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.Prompting"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.ReportDefModel"));
            assemblyBinding.AppendChild(CreateDependantAssembly(doc, "CrystalDecisions.ReportAppServer.XmlSerialize"));

            runtimeElement.AppendChild(assemblyBinding);
            // SelectSingleNode returns null when no configuration element exists, and the append
            // then throws a NullReferenceException.
            doc.SelectSingleNode("//configuration").AppendChild(runtimeElement);
            doc.Save(configPath);

            Log($"Config file updated");
        }

        /// <summary>
        /// Puts the identity first and the redirect second under one dependentAssembly element.
        /// </summary>
        private XmlElement CreateDependantAssembly(XmlDocument xmlDoc, string _name)
        {
            XmlElement dependantAssembly = xmlDoc.CreateElement("dependentAssembly", "urn:schemas-microsoft-com:asm.v1");
            dependantAssembly.AppendChild(CreateAssemblyIdentity(xmlDoc, _name));
            dependantAssembly.AppendChild(CreateBindingRedirect(xmlDoc));
            return dependantAssembly;
        }

        private XmlElement CreateAssemblyIdentity(XmlDocument xmlDoc, string _name)
        {
            var assemblyIdentity = xmlDoc.CreateElement("assemblyIdentity", "urn:schemas-microsoft-com:asm.v1");
            assemblyIdentity.SetAttribute("name", _name);
            // All listed assemblies share this token and culture; only the name differs.
            assemblyIdentity.SetAttribute("publicKeyToken", "692fbea5521e1304");
            assemblyIdentity.SetAttribute("culture", "neutral");
            return assemblyIdentity;
        }

        private XmlElement CreateBindingRedirect(XmlDocument xmlDoc)
        {
            var bindingRedirect = xmlDoc.CreateElement("bindingRedirect", "urn:schemas-microsoft-com:asm.v1");
            // A single version rather than a range, so references to any other old version are not
            // redirected.
            bindingRedirect.SetAttribute("oldVersion", "13.0.2000.0");
            
            bindingRedirect.SetAttribute("newVersion", "13.0.4000.0");
            return bindingRedirect;
        }

        /// <summary>
        /// On first use it creates the file with a header line and a blank line, then each call
        /// appends one timestamped line, opening and closing the file every time. Errors show a
        /// message box instead of reaching the caller.
        /// </summary>
        private void Log(string str)
        {
            try
            {
                string _logFilePath = AppDomain.CurrentDomain.BaseDirectory + LogFile;
                FileInfo fileInfo = new FileInfo(_logFilePath);

                if (!File.Exists(_logFilePath))
                {
                    using (StreamWriter writer = fileInfo.CreateText())
                    {
                        writer.WriteLine("Crystal Updater Log File: " + DateTime.Now.ToString());
                        writer.WriteLine("");
                    }
                }
                using (StreamWriter writer = fileInfo.AppendText())
                {
                    writer.WriteLine(DateTime.Now.ToString() + ": " + str);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Posts the label text and bar value to the context captured in the constructor, so it can
        /// be called from pool threads, then logs the text. Post does not wait, so the log line may
        /// come before the visible change. A value outside the bar's 0 to 100 range throws on the
        /// UI thread, outside this try.
        /// </summary>
        private void DoProgUpdate(string str, int val)
        {
            try
            {
                synchronizationContext.Post(new SendOrPostCallback(o =>
                {
                    // Three dots are appended to every status text, the final message included.
                    label1.Text = str + "...";
                }), str);

                synchronizationContext.Post(new SendOrPostCallback(o =>
                {
                    progressBar1.Value = val;
                }), val);
               
                Log(str);
            }
            catch (Exception a)
            {
                MessageBox.Show(a.ToString());
            }


        }

        /// <summary>
        /// RunCrystalUpdate returns at its first await, so the form keeps painting while the update
        /// proceeds.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            RunCrystalUpdate();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // BaseDirectory already ends in a separator, so the path gets a doubled backslash,
            // which Windows path parsing accepts.
            System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\MelteRex.exe");
            Close();
        }

        /// <summary>
        /// Runs on a pool thread and posts the elapsed time about every 300 ms. Once it reads
        /// IsComplete as true, the loop ends and posts no more updates.
        /// </summary>
        private void RunTimer()
        {
            try
            {
                System.Diagnostics.Stopwatch stp = new System.Diagnostics.Stopwatch();
                stp.Start();
                do
                {
                    TimeSpan ts = stp.Elapsed;
                    // ts is a fresh local on each pass, so each posted delegate shows the time
                    // read on that pass.
                    this.BeginInvoke(new MethodInvoker(delegate ()
                    {
                        lblTimer.Text = string.Format("Time Elapsed: {0}:{1}:{2}",
                        ts.Hours.ToString("00"),
                        ts.Minutes.ToString("00"),
                        ts.Seconds.ToString("00"));

                    }));
                    Thread.Sleep(300);
                } while (!IsComplete);
                stp.Stop();
            }
            catch (Exception)
            {
                // Any exception in the loop ends it and replaces the timer text with a marker.
                this.BeginInvoke(new MethodInvoker(delegate ()
                {
                    lblTimer.Text = "<err>";
                }));
            }
        }


    }
}
