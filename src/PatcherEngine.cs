/*
 * Fetches the server's JSON file list, keeps the entries whose local copy is missing or differs in
 * size or MD5, then streams each one over the local file and checks it again. CheckForUpdatesAsync
 * reports its outcome through VerificationCompleted. It reports (false, false) for an unreachable,
 * unreadable or empty list, a failed download or a file that still mismatches. It reports (false,
 * true) when nothing differs, and (true, true) after every download verifies. ProgressChanged
 * first reports how many files will be fetched, then each buffer written, then "Ready". Callers
 * share the one HttpClient through GetHttpClient, and Dispose frees it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Metin2Patcher
{
    /// <summary>
    /// Compares the server's file list with the files in the launcher's folder and downloads what
    /// differs. Events are raised from pool threads; MainForm marshals them to the UI thread.
    /// </summary>
    public class PatcherEngine : IDisposable
    {
        private readonly HttpClient httpClient = new HttpClient();

        // percent, speed in MB/s, current file, total MB, downloaded MB
        public event Action<int, double, string, long, long> ProgressChanged;
        // hasUpdates, success
        public event Action<bool, bool> VerificationCompleted;

        /// <summary>
        /// One entry of the list. The JSON is read case-insensitively, so keys such as name, size
        /// and hash fill these properties.
        /// </summary>
        private class PatchFile
        {
            public string Name { get; set; }
            public long Size { get; set; }
            public string Hash { get; set; }
        }

        public HttpClient GetHttpClient()
        {
            return httpClient;
        }

        public async Task CheckForUpdatesAsync()
        {
            // Stays null when the request or parsing fails or the list is empty, and that counts
            // as failure. An empty filter result instead means every file matches.
            List<PatchFile> outdated = null;
            try
            {
                string json = await httpClient.GetStringAsync(PatcherConfig.ServerUrl + "/api/files.php").ConfigureAwait(false);
                var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var files = JsonSerializer.Deserialize<List<PatchFile>>(json, jsonOptions);
                if (files != null && files.Count > 0)
                    outdated = files.Where(f => !IsUpToDate(f)).ToList();
            }
            catch (Exception)
            {
                // An unreachable server or an unreadable list fails the check like an empty list.
            }

            if (outdated == null)
            {
                VerificationCompleted?.Invoke(false, false);
                return;
            }

            if (outdated.Count == 0)
            {
                VerificationCompleted?.Invoke(false, true);
                return;
            }

            long totalBytes = outdated.Sum(f => f.Size);
            // Whole megabytes by integer division, so a total under 1 MB reports 0. The percent
            // below works in bytes instead.
            long totalMB = totalBytes / (1024 * 1024);
            long downloadedBytes = 0;
            var stopwatch = Stopwatch.StartNew();
            ProgressChanged?.Invoke(0, 0, string.Format(PatcherConfig.Messages.FoundUpdates, outdated.Count), totalMB, 0);

            try
            {
                byte[] buffer = new byte[81920];
                foreach (var file in outdated)
                {
                    string path = GetLocalPath(file);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // ResponseHeadersRead returns once the headers arrive, so the body is copied
                    // to disk in chunks rather than buffered whole first.
                    using (var response = await httpClient.GetAsync(PatcherConfig.ServerUrl + "/" + file.Name, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (FileStream target = File.Create(path))
                        {
                            int read;
                            while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                            {
                                await target.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                                downloadedBytes += read;
                                // The percent covers all outdated files, not only the current one.
                                // With 200 bytes listed in total and 50 written, 50 * 100 / 200 =
                                // 25. The cap holds it at 100 if more bytes arrive than were
                                // listed.
                                int percent = totalBytes > 0 ? (int)Math.Min(100, downloadedBytes * 100 / totalBytes) : 100;
                                ProgressChanged?.Invoke(percent, GetSpeed(downloadedBytes, stopwatch), file.Name, totalMB, downloadedBytes / (1024 * 1024));
                            }
                        }
                    }

                    // Rechecks the written file. The first mismatch stops the loop, and files
                    // already fetched stay in place.
                    if (!IsUpToDate(file))
                    {
                        VerificationCompleted?.Invoke(false, false);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                VerificationCompleted?.Invoke(false, false);
                return;
            }

            ProgressChanged?.Invoke(100, GetSpeed(downloadedBytes, stopwatch), "Ready", totalMB, totalMB);
            VerificationCompleted?.Invoke(true, true);
        }

        private static string GetLocalPath(PatchFile file)
        {
            // The server's names use '/', so "pack/new.txt" becomes pack\new.txt under the
            // launcher's folder on Windows.
            return Path.Combine(Application.StartupPath, file.Name.Replace('/', Path.DirectorySeparatorChar));
        }

        private static bool IsUpToDate(PatchFile file)
        {
            var info = new FileInfo(GetLocalPath(file));
            // Size is compared first, so a file of the wrong length is rejected without being read
            // for a hash.
            if (!info.Exists || info.Length != file.Size)
                return false;

            using (var md5 = MD5.Create())
            using (FileStream stream = info.OpenRead())
            {
                // Dashes are dropped and the comparison ignores case, so a lowercase hash in the
                // list also matches.
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, file.Hash, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static double GetSpeed(long bytes, Stopwatch stopwatch)
        {
            // The one-millisecond floor keeps the division finite just after the stopwatch starts.
            double seconds = Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
            return bytes / (1024.0 * 1024.0) / seconds;
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
