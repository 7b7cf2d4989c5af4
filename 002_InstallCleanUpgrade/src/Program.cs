/*
 * Uninstalls the installed MSI products whose UpgradeCode matches one given on the command line,
 * then removes their leftover InstallShield folders and uninstall registry keys. Main turns the
 * arguments into a list of codes. GetProductCodes asks WMI for every product's UpgradeCode
 * property and returns the ProductCodes that match. Each match is removed silently with msiexec,
 * and its cleanup runs only after that uninstall succeeds. Any exception inside the loop makes
 * Main return -1; otherwise it pauses three seconds and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using Microsoft.Win32;

namespace InstallCleanUpgrade
{
    class Program
    {
        static int Main(string[] args)
        {

            var workDir = @"C:\Program Files (x86)\InstallShield Installation Information";

            Console.WriteLine("Detecting legacy installers");

            var guidList = new List<string>();
            // An argument may hold one code or several comma-separated ones, so "{A}, {B}" and
            // "{C}" give three trimmed entries. Matching later is an exact string comparison, so
            // letter case and braces must match what WMI returns.
            foreach (var code in args)
            {
                if (code.IndexOf(',') > -1)
                {
                    foreach (string entry in code.Split(','))
                    {
                        guidList.Add(entry.Trim());
                    }
                }
                else
                {
                    guidList.Add(code.Trim());
                }
            }

            try
            {
                var foundCodes = GetProductCodes(guidList);
                foreach (var code in foundCodes)
                {
                    Console.WriteLine("Attempting to run: msiexec /qn /x " + code);

                    //uninstall existing version
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    Process process = new Process();
                    startInfo.UseShellExecute = false;

                    startInfo.FileName = "msiexec";
                    // /x uninstalls the product by its ProductCode, and /qn suppresses all
                    // installer UI.
                    startInfo.Arguments = " /qn /x " + code;
                    startInfo.CreateNoWindow = true;
                    startInfo.Verb = "runas";
                    process.StartInfo = startInfo;
                    process.Start();
                    // The wait is capped at three minutes. Cleanup follows only an uninstall that
                    // finished and succeeded (3010: a restart is needed); otherwise the run fails.
                    if (!process.WaitForExit(180000) || (process.ExitCode != 0 && process.ExitCode != 3010))
                    {
                        throw new Exception("msiexec /x " + code + " did not finish or failed");
                    }

                    //cleaning up IS workdir
                    var productToForget = Path.Combine(workDir, code);
                    if (Directory.Exists(productToForget))
                    {
                        Console.WriteLine("Attempting to delete: " + productToForget);
                        Directory.Delete(productToForget, true);
                    }

                    //cleaning up IS reg paths
                    DeleteRegistryTree(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\InstallShield_" + code);
                    DeleteRegistryTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\InstallShield_" + code);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured uninstalling and cleaning up previous installs : " + ex.ToString());
                return -1;
            }

            Thread.Sleep(3000);
            return 0;
        }

        static void DeleteRegistryTree(string key)
        {
            try
            {
                // Any exception, such as a missing key or denied access, is swallowed, so registry
                // cleanup never fails the run.
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
            catch { }
        }

        static List<string> GetProductCodes(List<string> upgradeCodes)
        {
            var ret = new List<string>();
            // WQL has no support for the WITH clause, so we must filter in code.
            // This query could potentially return the same product more than once
            // if it is installed per-user and per-machine.
            var query = "SELECT ProductCode,Value FROM Win32_Property WHERE Property='UpgradeCode'";
            using (var search = new ManagementObjectSearcher(query))
            {
                try
                {
                    // Each row is one UpgradeCode property record: Value holds the UpgradeCode and
                    // ProductCode names the product that owns it.
                    foreach (ManagementObject mo in search.Get())
                    {
                        if (upgradeCodes.Contains(mo["Value"].ToString()))
                        {
                            Console.WriteLine(String.Format("Previous installer detected; UpgradeCode: {0} ProductCode: {1}", mo["Value"].ToString(), mo["ProductCode"].ToString()));
                            ret.Add(mo["ProductCode"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error occured detecting product codes : " + ex.Message);
                    // Rethrows after logging, so Main reports the failure and returns -1 before
                    // attempting any uninstall.
                    throw ex;
                }
            }
            return ret;
        }
    }
}
