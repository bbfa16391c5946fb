/*
 * Tests of the update path, run under Mono with Linux paths. One starts Updater.exe as a separate
 * process and checks that it copies a package tree into a target folder, writes its log and
 * deletes the download's parent folder. The other writes version.json and update.zip into the
 * folder named by PRILEREN_STUB_DATA, then has UpdateManager check, download, unpack and launch
 * the updater. It inspects the launched process through /proc and kills it in finally. Both read
 * the update log under the temporary config root from TempAppData.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using prileren.Core;
using prileren.Core.Services;
using Xunit;

namespace prileren.Tests
{
    public class UpdateTests : TempAppData
    {
        // The test output folder: the add-in's assemblies with Updater.exe.
        private static string OutputDir => AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void Updater_CopiesPackageIntoTarget_LogsAndRemovesPackageParent()
        {
            string parent = Path.Combine(Root, "download");
            string source = Path.Combine(parent, "Extracted");
            string target = Path.Combine(Root, "addin");
            Directory.CreateDirectory(Path.Combine(source, "net48", "ru"));
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "net48", "prileren.addin.txt"), "new add-in");
            File.WriteAllText(Path.Combine(source, "net48", "ru", "texts.txt"), "тексты");

            // A process that has already exited supplies the PID argument, so the updater's wait
            // for that process can end at once.
            var ended = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            ended.WaitForExit();

            var updater = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(OutputDir, "Updater.exe")}\" \"{source}\" \"{target}\" {ended.Id}") { UseShellExecute = false });
            // Waits at most 60 s, and a hung updater is killed so the test host is not left
            // waiting.
            bool exited = updater.WaitForExit(60000);
            if (!exited) updater.Kill();

            Assert.True(exited, "Updater did not end by itself");
            Assert.Equal("new add-in", File.ReadAllText(Path.Combine(target, "net48", "prileren.addin.txt")));
            Assert.Equal("тексты", File.ReadAllText(Path.Combine(target, "net48", "ru", "texts.txt")));
            // Not only the extracted folder is gone but its parent download folder too.
            Assert.False(Directory.Exists(parent));
            string log = File.ReadAllText(AppPaths.UpdateLog);
            Assert.Contains($"ЗАПУСК ОБНОВЛЕНИЯ. PID: {ended.Id}", log);
            Assert.Contains("=== ОБНОВЛЕНИЕ ЗАВЕРШЕНО ===", log);
        }

        [Fact]
        public void NewerVersion_DownloadedAndUnpacked_SameVersionNull_UpdaterLaunchedWithThreeArguments()
        {
            // The test writes the version record and the zip into this data folder, for the update
            // check to fetch.
            string data = Path.Combine(Environment.GetEnvironmentVariable("PRILEREN_STUB_DATA"), "update");
            Directory.CreateDirectory(data);
            var current = UpdateManager.CurrentVersion;
            string zip = Path.Combine(data, "update.zip");
            // A zip left by an earlier run is deleted first, because ZipFile.Open in Create mode
            // fails on an existing file.
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("net48/ru/readme.txt").Open()))
                writer.Write("пакет");

            // A version one major number above the running one must be downloaded and unpacked
            // into PendingUpdatePath.
            WriteVersion(data, new Version(current.Major + 1, 0, 0, 0));
            var info = new UpdateManager().CheckAndDownloadAsync().Result;
            Assert.NotNull(info);
            Assert.Equal($"{current.Major + 1}.0.0.0", info.Version);
            Assert.Equal("пакет", File.ReadAllText(Path.Combine(UpdateManager.PendingUpdatePath, "net48", "ru", "readme.txt")));

            WriteVersion(data, current);
            // The same version as the running one returns null.
            Assert.Null(new UpdateManager().CheckAndDownloadAsync().Result);

            string coreDir = Path.GetDirectoryName(typeof(UpdateManager).Assembly.Location);
            string pid = Process.GetCurrentProcess().Id.ToString();
            UpdateManager.LaunchUpdater();
            try
            {
                string log = "";
                // Polls every 100 ms, up to 300 times (about 30 s), until the updater logs that it
                // is waiting. A read that fails while the file is being written is retried.
                for (int i = 0; i < 300 && !log.Contains("Ожидание закрытия Revit"); i++)
                {
                    Thread.Sleep(100);
                    try { log = File.ReadAllText(AppPaths.UpdateLog); } catch (IOException) { }
                }
                Assert.Contains($"ЗАПУСК ОБНОВЛЕНИЯ. PID: {pid}", log);
                Assert.Contains("Ожидание закрытия Revit", log);

                // SOURCE TARGET PID, TARGET = the add-in's folder (above net48 when prileren.Core.dll lies in one)
                string[] args = UpdaterCommandLines().Single().Item2.SkipWhile(a => !a.EndsWith("Updater.exe")).Skip(1).ToArray();
                // Single() above also proves that exactly one updater with this package is
                // running. The arguments after its path must be source, target and this process's
                // PID.
                Assert.Equal(3, args.Length);
                Assert.Equal(UpdateManager.PendingUpdatePath, args[0]);
                // For example, Core in …/addin/net48 gives the target …/addin.
                Assert.Equal(Path.GetFileName(coreDir) == "net48" ? Path.GetDirectoryName(coreDir) : coreDir, args[1]);
                Assert.Equal(pid, args[2]);
            }
            finally
            {
                // Never let it apply the package to the test output once this test host ends.
                foreach (var updater in UpdaterCommandLines())
                    try { Process.GetProcessById(updater.Item1).Kill(); } catch { }
                // Removes the folder holding the pending package so later runs start empty.
                try { Directory.Delete(Path.GetDirectoryName(UpdateManager.PendingUpdatePath), true); } catch { }
            }
        }

        /// <summary>
        /// Writes the record the update check reads, with a download URL under Constants.ServerUrl.
        /// </summary>
        private static void WriteVersion(string data, Version version) =>
            File.WriteAllText(Path.Combine(data, "version.json"), JsonConvert.SerializeObject(new UpdateInfo
            {
                Version = version.ToString(),
                DownloadUrl = Constants.ServerUrl + "/update.zip"
            }));

        /// <summary>Running Updater.exe processes with our package: (pid, command line).</summary>
        private static Tuple<int, string[]>[] UpdaterCommandLines() =>
            Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d))
                .Where(p => p.All(char.IsDigit))
                .Select(p =>
                {
                    // Each cmdline holds NUL-separated arguments with a trailing NUL. Processes
                    // that end or cannot be read return null and are filtered out.
                    try { return Tuple.Create(int.Parse(p), File.ReadAllText($"/proc/{p}/cmdline").TrimEnd('\0').Split('\0')); }
                    catch { return null; }
                })
                .Where(t => t != null && t.Item2.Any(a => a.EndsWith("Updater.exe")) && t.Item2.Contains(UpdateManager.PendingUpdatePath))
                .ToArray();
    }
}
