/*
 * Runs PatcherEngine against a TestServer whose files sit under enginetest in the launcher's
 * folder. Each run records the percent and file name of every progress report and the final
 * result. Parallel runs are disabled for the whole assembly because the tests share the static
 * PatcherConfig.ServerUrl and the launcher's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metin2Patcher.Tests
{
    public class PatcherEngineTests : IDisposable
    {
        private readonly TestServer server = new TestServer();
        private readonly string folder = Path.Combine(Application.StartupPath, "enginetest");
        private readonly List<(int Percent, string File)> reports = new List<(int, string)>();
        /// <summary>
        /// Null until VerificationCompleted fires, and each Check overwrites it.
        /// </summary>
        private (bool HasUpdates, bool Success)? result;

        public PatcherEngineTests()
        {
            // Removes files left by earlier runs, which could otherwise already match the list.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            PatcherConfig.ServerUrl = server.Url;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private async Task Check()
        {
            // Each call uses a new engine, disposed after the check, so handlers never carry over
            // between calls.
            using (var engine = new PatcherEngine())
            {
                engine.ProgressChanged += (percent, speed, file, totalMB, downloadedMB) => reports.Add((percent, file));
                engine.VerificationCompleted += (hasUpdates, success) => result = (hasUpdates, success);
                await engine.CheckForUpdatesAsync();
            }
        }

        private void WriteLocal(string name, string text)
        {
            string path = Path.Combine(Application.StartupPath, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public async Task DownloadsMissingAndOutdatedFiles()
        {
            server.AddFile("enginetest/pack/new.txt", "a file the client lacks");
            server.AddFile("enginetest/old.txt", "the new version");
            server.AddFile("enginetest/same.txt", "unchanged");
            // old.txt differs locally and new.txt is missing, so two of the three listed files are
            // outdated. same.txt matches and is not fetched.
            WriteLocal("enginetest/old.txt", "the old version");
            WriteLocal("enginetest/same.txt", "unchanged");

            await Check();

            Assert.Equal((true, true), result);
            Assert.Equal((0, string.Format(PatcherConfig.Messages.FoundUpdates, 2)), reports[0]);
            Assert.Equal((100, "Ready"), reports[reports.Count - 1]);
            Assert.Contains(reports, r => r.File == "enginetest/old.txt");
            Assert.Equal("a file the client lacks", File.ReadAllText(Path.Combine(folder, "pack", "new.txt")));
            Assert.Equal("the new version", File.ReadAllText(Path.Combine(folder, "old.txt")));
        }

        [Fact]
        public async Task NothingDifferentDownloadsNothing()
        {
            server.AddFile("enginetest/same.txt", "unchanged");
            WriteLocal("enginetest/same.txt", "unchanged");

            await Check();

            Assert.Equal((false, true), result);
            // With nothing to fetch, no progress is reported at all.
            Assert.Empty(reports);
        }

        [Fact]
        public async Task EmptyOrUnreachableListFails()
        {
            // An empty list counts as failure, not as up to date.
            server.Routes["/api/files.php"] = new byte[] { (byte)'[', (byte)']' };
            await Check();
            Assert.Equal((false, false), result);

            PatcherConfig.ServerUrl = "http://localhost:" + TestServer.FreePort();
            await Check();
            Assert.Equal((false, false), result);
            // The reports collect over both calls, and neither call got as far as reporting
            // progress.
            Assert.Empty(reports);
        }

        [Fact]
        public async Task FileNotMatchingItsHashFails()
        {
            // Both texts are 19 bytes, so the size check passes and only the MD5 differs. The file
            // is downloaded, fails its recheck, and "Ready" is never reported.
            server.AddFile("enginetest/broken.txt", "bytes on the server", "bytes in the list!!");

            await Check();

            Assert.Equal((false, false), result);
            Assert.Equal(string.Format(PatcherConfig.Messages.FoundUpdates, 1), reports[0].File);
            Assert.DoesNotContain(reports, r => r.File == "Ready");
        }
    }
}
