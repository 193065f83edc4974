// Stand-in for Windows Installer, which this machine lacks. It runs the updater inside its own
// process, since Mono shares the named mutex Global\_MSIExecute only within one process, and
// serves each msiexec command line that the cmd.exe stand-in hands on over a loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace WindowsInstaller
{
    static class Program
    {
        /// <summary>
        /// Usage: mono msiexec.exe UPDATER.exe. Returns when the updater does.
        /// </summary>
        static int Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // cmd.exe, started by the updater, inherits this and finds the port in it.
            Environment.SetEnvironmentVariable("MSIEXEC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();

            string updater = Path.GetFullPath(args[0]);
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(updater) + Path.DirectorySeparatorChar,
                ConfigurationFile = updater + ".config"
            };
            return AppDomain.CreateDomain("updater", null, setup).ExecuteAssembly(updater);
        }

        /// <summary>
        /// One connection brings one command line, an argument a line: msiexec /i PACKAGE or
        /// msiexec /x {ProductCode}, then its options. The mutex is held while it works and for
        /// longer than InstallWait's one-second poll, so that the updater sees it come and go. As
        /// Windows Installer does, /x of a product that has no Uninstall key fails at once, with no
        /// mutex.
        /// </summary>
        static void Serve(TcpClient client)
        {
            var command = new List<string>();
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    command.Add(line);
                }
            }
            Console.WriteLine("Windows Installer stand-in: " + string.Join(" ", command));
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + (command.Count > 2 ? command[2] : "");
            if (command.Count > 2 && command[1] == "/x" && Registry.LocalMachine.OpenSubKey(uninstallKey) == null)
            {
                Console.WriteLine("Windows Installer stand-in: product not installed " + command[2]);
                return;
            }

            using (var mutex = new Mutex(true, @"Global\_MSIExecute"))
            {
                if (command.Count > 2 && command[1] == "/i")
                {
                    Install(command[2]);
                }
                else if (command.Count > 2 && command[1] == "/x")
                {
                    Registry.LocalMachine.DeleteSubKeyTree(uninstallKey, false);
                }
                Thread.Sleep(3000);
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The package is a text file of the registry values it writes under HKEY_LOCAL_MACHINE:
        /// a line [KEY] opens a key, a line NAME=VALUE sets a string value in it, and a line that
        /// starts with ; is a comment. A missing package changes nothing, as a failed install.
        /// </summary>
        static void Install(string package)
        {
            if (!File.Exists(package))
            {
                Console.WriteLine("Windows Installer stand-in: no package " + package);
                return;
            }
            RegistryKey key = null;
            foreach (string line in File.ReadAllLines(package))
            {
                if (line.StartsWith("["))
                {
                    key = Registry.LocalMachine.CreateSubKey(line.Trim('[', ']'));
                }
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    int equals = line.IndexOf('=');
                    key.SetValue(line.Substring(0, equals), line.Substring(equals + 1));
                    key.Flush();
                }
            }
        }
    }
}
