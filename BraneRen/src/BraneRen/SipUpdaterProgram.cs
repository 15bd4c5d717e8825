/*
 * Runs an updater that first picks a working directory, either from a single existing directory
 * argument or from an OS-dependent home path. It then scans a marker subfolder for date-stamped
 * files and takes the newest date found, either the stamp in a file name or a later last-run entry
 * inside that file. From that date it counts the days elapsed and fetches a remote listing of
 * recent per-country archives. It downloads and unpacks those archives, then writes a new last-run
 * entry. When the marker folder is missing or empty, or the last file listed there fails the name
 * pattern and no early return happens, it instead downloads one full release archive, strips its
 * top-level folder, copies it into the working directory and writes a fresh marker. The static OS
 * string, release URL and progress-dot counter are shared by all methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using d;
using c;
using WG.logger;

namespace BraneRen
{
    public class SipUpdaterProgram
    {
        /// <summary>
        /// Captured once when the type loads. GetHomeDir searches this text for substrings to
        /// choose the home directory.
        /// </summary>
        static readonly string wgos = Convert.ToString(Environment.OSVersion);
        /// <summary>
        /// Address of the full release archive, used by DownloadRelease when no usable marker is
        /// found.
        /// </summary>
        static string gitublatestrelease = ep.edq();
        /// <summary>
        /// Dots written on the current console line by ShowProgress. It is static, so it carries
        /// over between calls and is reset only when it reaches 60.
        /// </summary>
        static int count = 0;

        /// <summary>
        /// Entry point
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async Task<int> Main(string[] args)
        {
            return await MainInternal(args);
        }

        /// <summary>
        /// Checks for updates and installs them
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async Task<int> MainInternal(string[] args)
        {
            // Default value. If workdir still equals ep.bov() after the argument handling below,
            // the run logs an error and ends.
            string workdir = ep.bov();
            if (args.Length == 1)
            {
                // Appending the separator modifies args[0] in place, so the directory test and
                // later path joins see the same trailing-separator form.
                if (!args[0].EndsWith(Path.DirectorySeparatorChar)) { args[0] += Path.DirectorySeparatorChar;  }

                // A directory that does not exist leaves workdir at the default, which leads to
                // the error exit below.
                if (Directory.Exists(args[0])) { workdir = $"{args[0]}"; }
            }
            else
            {
                // With zero or several arguments, the home directory is derived from the OS
                // description instead.
                workdir = GetHomeDir(wgos);
            }

            if (workdir == ep.bov())
            {
                // The error is only logged; the method still returns 0.
                Log.LogLine(Log.Lvl.ERROR, ep.fvt(), Log.OutputType.CONSOLE);
                return 0;
            }

            string latestfile = null;
            DateTime latestupdate = DateTime.MinValue;
            // Marker subfolder. WriteUpdateDate writes into this same subfolder after a full
            // release install, so the next run finds its marker here.
            string path = Path.Combine(workdir, ep.dev());
            bool updated = false;
            if (Directory.Exists(path))
            {
                // Marker files are the ones matching the ep.edn() search pattern.
                string[] localfiles = Directory.GetFiles(path, ep.edn());
                if (localfiles.Length > 0)
                {
                    updated = true;
                    DateTime local = DateTime.MinValue;
                    foreach (string file in localfiles)
                    {
                        // Group 1 of the file-name pattern holds the date stamp.
                        Match m = Regex.Match(Path.GetFileName(file), ep.fvu());
                        if (m.Success)
                        {
                            // Each file overwrites updated, so the flag reflects only the last
                            // file enumerated. A non-matching file listed last sets it to false.
                            updated = true;
                            // A matching name whose stamp does not parse is skipped, but updated
                            // stays true.
                            if (DateTime.TryParseExact(m.Groups[1].Value, ep.fvv(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dtlocal))
                            {
                                DateTime? lastrun = null;
                                string[] filecontent = File.ReadAllLines(file);
                                // Every line is scanned, so if the key appears more than once the
                                // last valid timestamp wins.
                                for (int i = 0; i < filecontent.Length; i++)
                                {
                                    var line = filecontent[i];
                                    // The key line must be followed by a timestamp line. The i + 1
                                    // bound keeps a key on the final line from reading past the
                                    // end.
                                    if (line.Trim().Equals(ep.edb(), StringComparison.OrdinalIgnoreCase) && i + 1 < filecontent.Length &&
                                        DateTime.TryParseExact(filecontent[i + 1].Trim(), ep.due(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt))
                                    {
                                        lastrun = dt;
                                    }
                                }
                                // The effective date is the later of the name stamp and the
                                // recorded last run. For example, a stamp of 1 March and a last
                                // run of 10 March give 10 March.
                                DateTime dtlastrun = dtlocal;
                                if (lastrun.HasValue && lastrun.Value > dtlocal)
                                {
                                    dtlastrun = lastrun.Value;
                                }
                                // Keeps the file with the newest effective date. That file is the
                                // one WriteLastRun later rewrites.
                                if (dtlastrun > local)
                                {
                                    local = dtlastrun;
                                    latestfile = file;
                                }
                            }
                        }
                        else
                        {
                            updated = false;
                        }
                    }
                    latestupdate = local;
                    DateTime nu = DateTime.Now;
                    // Only calendar dates are compared, so time of day is ignored. A last run at
                    // 23:00 on 10 March checked at 01:00 on 12 March gives 2 days. If no stamp
                    // parsed, local stays MinValue and the window covers the whole listing.
                    var delta = nu.Date - latestupdate.Date;
                    var days = (int)Math.Ceiling(delta.TotalDays);

                    var lc = 0;
                    if (days > 0)
                    {
                        // The returned list is empty on an HTTP failure, so lc becomes 0 and the
                        // run is treated as having nothing new.
                        var updates = await GetUpdates(days);

                        lc = updates.Count;
                        if (lc != 0)
                        {
                            Log.LogLine(Log.Lvl.INFO, ep.fvw(), Log.OutputType.CONSOLE);
                            // The last run is recorded only when at least one file was actually
                            // extracted and a marker file was identified.
                            if (await DownloadUpdates(updates, path) && latestfile != null)
                            {
                                WriteLastRun(latestfile, DateTime.Now);
                            }
                        }
                    }

                    // With updates found, this branch is skipped and control falls through to the
                    // release check at the end.
                    if (days == 0 || lc == 0)
                    {
                        Log.LogLine(Log.Lvl.INFO, ep.fvx(), Log.OutputType.CONSOLE);
                        if (latestfile != null)
                        {
                            WriteLastRun(latestfile, DateTime.Now);
                        }
                        return 0;
                    }
                }
            } 
            
            // A full release install happens when the marker folder is absent or when updated
            // ended false.
            if (!updated || !Directory.Exists(path))
            {
                Directory.CreateDirectory(workdir);
                await DownloadRelease(gitublatestrelease, workdir);
            }

                return 0;
        }
        /// <summary>
        /// End program. Sleep before exit.
        /// </summary>
        /// <param name="secs"></param>
        public static void Exit(int secs)
        {
            // Blocks the calling thread for the given seconds, then ends the process with exit
            // code 0.
            Thread.Sleep(secs * 1000);
            int err = 0;
            Environment.Exit(err);
        }
        /// <summary>
        /// Get the list of files updated within the given number of days
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        private static async Task<List<dr>> GetUpdates(int days)
        {
            // Stays empty if the listing request fails. Callers treat an empty list as "no
            // updates".
            List<dr> countryfiles = new List<dr>();
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    string uri = ep.fvk();

                    string response = await client.GetStringAsync(uri);

                    // Group 1 of each case-insensitive match is taken as a link from the listing
                    // page.
                    MatchCollection matches = Regex.Matches(response, ep.fvl(), RegexOptions.IgnoreCase);
                    List<string> downloadUrls = new List<string>();
                    foreach (Match match in matches)
                    {
                        downloadUrls.Add(match.Groups[1].Value);
                    }
                    // The accepted window runs from now minus days up to now.
                    DateTime startdate = DateTime.Now;
                    DateTime enddate = startdate.AddDays(-days);
                    List<string> reldownloadUrls = new List<string>();

                    foreach (var u in downloadUrls)
                    {
                        Match m = Regex.Match(u, ep.fvm());
                        if (m.Success)
                        {
                            // Two date formats are tried. The second is used only if the first
                            // fails.
                            if (DateTime.TryParseExact(m.Groups[1].Value, ep.fvn(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt) ||
                                DateTime.TryParseExact(m.Groups[1].Value, ep.dvh(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                            {
                                if (dt >= enddate && dt <= startdate)
                                {
                                    reldownloadUrls.Add(u);
                                }
                                else if (dt < enddate)
                                {
                                    // The first link older than the window stops the scan, so the
                                    // listing is expected newest-first. Links after that point are
                                    // never examined.
                                    break;
                                }
                            }
                        }
                    }

                    foreach (string u in reldownloadUrls)
                    {
                        Match n = Regex.Match(u, ep.fvo(), RegexOptions.IgnoreCase);
                        // The captured value is later stored as Url and downloaded by
                        // DownloadUpdates. It also feeds the country and file-name patterns below.
                        string lastcontentdate = n.Success ? n.Groups[1].Value.Trim() : ep.bov();

                        string country = ep.bov();
                        if (!string.IsNullOrEmpty(lastcontentdate))
                        {
                            Match cm = Regex.Match(lastcontentdate, ep.fvp(), RegexOptions.IgnoreCase);
                            if (cm.Success)
                            {
                                country = cm.Groups[1].Value;
                            }
                        }
                        Match vr = Regex.Match(u, ep.fvq(), RegexOptions.IgnoreCase);
                        // Revision is 0 when the link carries no version match.
                        int version = vr.Success ? int.Parse(vr.Groups[1].Value) : 0;
                        Match dtm = Regex.Match(u, ep.fvm(), RegexOptions.IgnoreCase);
                        DateTime date = DateTime.MinValue;
                        if (dtm.Success)
                        {
                            if (DateTime.TryParseExact(dtm.Groups[1].Value, ep.fvn(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateout) ||
                                DateTime.TryParseExact(dtm.Groups[1].Value, ep.dvh(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateout))
                            {
                                // Time of day is dropped, so RevDate holds only the calendar date.
                                date = dateout.Date;
                            }
                        }
                        string filename = ep.bov();
                        if (!string.IsNullOrEmpty(lastcontentdate))
                        {
                            Match nm = Regex.Match(lastcontentdate, ep.fvr(), RegexOptions.IgnoreCase);
                            if (nm.Success)
                            {
                                filename = nm.Groups[1].Value;
                                // When the name starts with the country plus ep.dos(), Substring
                                // removes country.Length + 1 characters from the front.
                                if (!string.IsNullOrEmpty(country) && filename.StartsWith($"{country}{ep.dos()}", StringComparison.OrdinalIgnoreCase))
                                {
                                    filename = filename.Substring(country.Length + 1);
                                }
                                // Case-insensitively replaces the ep.etg() suffix, the same one
                                // used for temporary archive names, with ep.bvi().
                                filename = filename.Replace(ep.etg(), ep.bvi(), StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        
                        // One row is added for every link inside the window, even with empty
                        // fields. DownloadUpdates skips the incomplete ones.
                        countryfiles.Add(new dr()
                        {
                            Country = country,
                            Url = lastcontentdate,
                            Revno = version,
                            RevDate = date,
                            Name = filename
                        });
                    }
                }
                catch (HttpRequestException)
                {
                    // Only request failures are caught here. Output goes to the REDIRECT target
                    // rather than the console.
                    Log.LogLine(Log.Lvl.ERROR, ep.fvs(), Log.OutputType.REDIRECT);
                }
            }
            return countryfiles;
        }

        /// <summary>
        /// Download all files
        /// </summary>
        /// <param name="countryfiles"></param>
        /// <param name="outDir"></param>
        /// <returns></returns>
        private static async Task<bool> DownloadUpdates(List<dr> countryfiles, string outDir)
        {
            // Becomes true once any archive entry has been written to disk.
            bool dl = false;
            using (HttpClient client = new HttpClient())
            {
                foreach (var row in countryfiles)
                {
                    // Rows lacking a URL, name or country are skipped without logging.
                    if (string.IsNullOrEmpty(row.Url) || string.IsNullOrEmpty(row.Name) || string.IsNullOrEmpty(row.Country))
                        continue;
                    try
                    {
                        // The whole archive is held in memory before it is opened.
                        byte[] zipBytes = await client.GetByteArrayAsync(row.Url);
                        using (var zipStream = new MemoryStream(zipBytes))
                        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                        {
                            // The named entry only confirms the archive holds the expected file.
                            // If present, every entry is extracted, not just this one.
                            var entry = archive.GetEntry(row.Name);
                            if (entry == null)
                            {
                                Log.LogLine(Log.Lvl.WARN, ep.fvb() + row.Name + ep.fvc() + row.Country, Log.OutputType.REDIRECT);
                                continue;
                            }
                            // The country may be URL-escaped, so it is unescaped before becoming a
                            // folder name.
                            var destFolder = Path.Combine(outDir, Uri.UnescapeDataString(row.Country));
                            Directory.CreateDirectory(destFolder);
                            foreach (var e in archive.Entries)
                            {
                                // e.Name is the last path segment, so inner folders are flattened.
                                // Entries sharing a name overwrite each other because File.Create
                                // truncates.
                                string destPath = Path.Combine(destFolder, e.Name);
                                if (string.IsNullOrEmpty(e.Name)) continue;
                                // Containment is checked against outDir, the marker folder, not
                                // the per-country folder.
                                if (!IsUnderDirectory(outDir, destPath)) continue;
                                using (var src = e.Open())
                                using (var dst = File.Create(destPath))
                                {
                                    await src.CopyToAsync(dst);

                                    Log.LogLine(Log.Lvl.INFO, ep.fvd() + e.Name + ep.fve() + destFolder, Log.OutputType.CONSOLE);
                                    dl = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one row is logged, and the loop continues with the next
                        // row.
                        Log.LogLine(Log.Lvl.ERROR, ep.fvf() + row.Url + ep.cru() + ex.Message, Log.OutputType.CONSOLE);
                    }
                }
            }
            return dl;
        }
        /// <summary>
        /// Write the last run date into the update date file
        /// </summary>
        private static void WriteLastRun(string file, DateTime dt)
        {
            var lines = new List<string>(File.ReadAllLines(file));
            // Finds only the first occurrence of the last-run key.
            var index = lines.FindIndex(l => l.Trim().Equals(ep.edb(), StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                // Removes the key line, then the line after it unless that line starts with
                // ep.brk(). The pair is then appended at the end, so [A, key, ts, B] becomes [A,
                // B, key, newts].
                lines.RemoveAt(index);
                if (index < lines.Count && !lines[index].StartsWith(ep.brk()))
                {
                    lines.RemoveAt(index);
                }
            }

            lines.Add(ep.edb());
            lines.Add(dt.ToString(ep.due()));

            File.WriteAllLines(file, lines);
        }
        private static async Task DownloadRelease(string url, string lorvetrodir)
        {
            try
            {
                // A 10-minute timeout is used because the whole release is read into memory in one
                // request.
                using var http = new HttpClient();
                var timeout = TimeSpan.FromMinutes(10);

                http.Timeout = timeout;

                Log.LogLine(Log.Lvl.INFO, ep.fvg(), true, Log.OutputType.CONSOLE);

                var cts = new CancellationTokenSource();
                // Dots are written concurrently while the download runs.
                var progressTask = ShowProgress(cts.Token);

                using var response = await http.GetAsync(url);
                // A non-success status throws, and the outer catch logs it. In that case the
                // progress task is never cancelled, and nothing is extracted or copied.
                response.EnsureSuccessStatusCode();

                var data = await response.Content.ReadAsByteArrayAsync();
                cts.Cancel();
                // Awaiting after Cancel lets the dot loop finish its current 3-second delay before
                // extraction begins.
                await progressTask;

                string tempFolder = Path.Combine(Path.GetTempPath(), ep.fvh());
                Directory.CreateDirectory(tempFolder);

                // GUID names keep the archive and extract folder distinct from anything already in
                // the shared temp folder.
                string zipPath = Path.Combine(tempFolder, $"{Guid.NewGuid()}{ep.etg()}");
                string extractPath = Path.Combine(tempFolder, $"{Guid.NewGuid()}");
                Directory.CreateDirectory(extractPath);

                await File.WriteAllBytesAsync(zipPath, data);

                using (var zip = System.IO.Compression.ZipFile.OpenRead(zipPath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Entries ending in ep.bxp() are directory entries and carry no file data.
                        if (string.IsNullOrEmpty(entry.FullName) || entry.FullName.EndsWith(ep.bxp())) continue;

                        // Splitting into at most two parts separates the top-level folder from the
                        // rest. "root/bin/app.dll" becomes extractPath/bin/app.dll, while a
                        // top-level "readme" keeps its own name.
                        string[] parts = entry.FullName.Split(new[] { '/', '\\' }, 2);

                        if (parts.Length < 2)
                        {
                            string topPath = Path.Combine(extractPath, parts[0]);
                            // Entries that would resolve outside extractPath are skipped.
                            if (!IsUnderDirectory(extractPath, topPath)) continue;
                            string? topDir = Path.GetDirectoryName(topPath);
                            if (!Directory.Exists(topDir))
                            {
                                Directory.CreateDirectory(topDir);
                            }
                            entry.ExtractToFile(topPath, overwrite: true);
                        }
                        else
                        {
                            string relativePath = parts[1];
                            string destination = Path.Combine(extractPath, relativePath);
                            if (!IsUnderDirectory(extractPath, destination)) continue;

                            string? dir = Path.GetDirectoryName(destination);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            entry.ExtractToFile(destination, overwrite: true);
                        }
                    }
                }

                // Copies the extracted tree over the working directory, replacing existing files.
                CopyDirectory(extractPath, lorvetrodir, true);

                // Only this run's extract folder and archive are removed. The temp parent folder
                // remains, and an exception earlier leaves both behind.
                Directory.Delete(extractPath, recursive: true);
                File.Delete(zipPath);

                // Writes a marker into the same subfolder that MainInternal scans, so the next run
                // takes the incremental path.
                WriteUpdateDate(Path.Combine(lorvetrodir, ep.dev()));

                Log.LogLine(Log.Lvl.INFO, ep.fvi(), Log.OutputType.CONSOLE);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.Lvl.ERROR, ep.fvj() + ex.Message, Log.OutputType.CONSOLE);
            }
        }
        private static bool IsUnderDirectory(string baseDir, string path)
        {
            // A trailing separator is added so that a sibling such as "out2" does not pass as
            // lying under "out".
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar)) root += Path.DirectorySeparatorChar;
            // Both paths are made absolute, and the comparison ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        private static async Task ShowProgress(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // After 60 dots, about three minutes at 3 seconds each, a line break is written.
                // The counter resets without a delay.
                if (count == 60)
                {
                    Console.WriteLine();
                    count = 0;
                    continue;
                }
                Console.Write(ep.bre());
                await Task.Delay(3000);
                count++;
            }
        }
        /// <summary>
        /// Clear old update date file and write new one in config dir
        /// </summary>
        /// <param name="configdir"></param>
        private static void WriteUpdateDate(string configdir)
        {
            // The timestamp comes from the folder's last write time, not the current clock. It is
            // read before the folder is created below.
            var now = new DirectoryInfo(configdir).LastWriteTime.ToString(ep.edk());
            // The marker name is built from ep.edl(), the timestamp and ep.edm(). MainInternal
            // reads this stamp back through its file-name pattern.
            string usd = ep.edl() + now + ep.edm();
            string usdfile = Path.Combine(configdir, usd);
            if (!Directory.Exists(configdir))
            {
                Directory.CreateDirectory(configdir);
            }
            // Old markers are deleted first, and individual delete failures are ignored. The new
            // marker is written afterwards, so it survives.
            foreach (var file in Directory.GetFiles(configdir, ep.edn()))
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
            // The same timestamp is stored inside the file between ep.edo() and ep.bvq().
            String content = ep.edo() + now + ep.bvq();
    
            File.WriteAllText(usdfile, content);
        }
        /// <summary>
        /// Copy full folder and subfolders and files
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        /// <param name="overwrite"></param>
        private static void CopyDirectory(string sourceDir, string destDir, bool overwrite)
        {
            // The subdirectory tree is mirrored first. String.Replace swaps every occurrence of
            // sourceDir in the path, not just the prefix.
            foreach (string dirPath in Directory.GetDirectories(sourceDir, ep.brg(), SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourceDir, destDir));

            // Files are copied in parallel, in no fixed order. Each one creates its parent folder
            // again so it does not depend on the loop above.
            Parallel.ForEach(Directory.GetFiles(sourceDir, ep.brg(), SearchOption.AllDirectories),
                file =>
                {
                    string destFile = file.Replace(sourceDir, destDir);
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    File.Copy(file, destFile, overwrite: overwrite);
                });
        }
        /// <summary>
        /// Returns program home dir
        /// </summary>
        /// <param name="os"></param>
        /// <returns></returns>
        private static string GetHomeDir(string os)
        {
            // OS substrings are tested in order, and the first match wins. An unmatched OS returns
            // ep.edj().
            if (os.Contains(ep.edc()))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ep.edd();
            }
            else if (os.Contains(ep.ede()))
            {
                // If the environment variable is unset, concatenating with null yields just the
                // suffix.
                return Environment.GetEnvironmentVariable(ep.edf()) + ep.edg();
            }
            else if (os.Contains(ep.edh()))
            {
                return Environment.GetEnvironmentVariable(ep.edf()) + ep.edi();
            }
            return ep.edj();
        }
    }
}
