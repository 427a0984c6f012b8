/*
 * Keeps a game client folder in step with a remote patch server and starts the client. On load,
 * and from the install, update and dev-panel triggers, a background run first asks the server
 * whether a newer launcher exists; if so it downloads it, checks its SHA-256, hands off to a cmd
 * script that overwrites and restarts the launcher, and closes the form. Otherwise it fetches a
 * JSON manifest of relative paths, sizes and hashes, deletes client files the manifest does not
 * list, and re-downloads every file that fails a quick check, up to three at a time, through temp
 * files. All label and progress updates are marshalled through InvokeUI, and the volatile
 * _isPatching flag keeps the buttons from starting a second run while one is going.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using System.Collections.Generic;

namespace SelreZo
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// An environment variable can override the base; every remote path is appended to it by
        /// plain concatenation, so the value needs a trailing slash.
        /// </summary>
        private static readonly string PatchBaseUrl = Environment.GetEnvironmentVariable("SELREZO_PATCH_URL") ?? "http://203.0.113.10/patch/";
        private static readonly string ManifestUrl = PatchBaseUrl + "manifest.json";

        /// <summary>
        /// Shared by every LoadRunic call, so the embedded font is read into it at most once per
        /// process.
        /// </summary>
        private static PrivateFontCollection _fonts = new PrivateFontCollection();
        private Panel logPanel;


        // Avalon fonts
        private static Font LoadRunic(float size, FontStyle style = FontStyle.Bold)
        {
            // Any failure while loading the embedded font falls through to the Segoe UI font
            // below.
            try
            {
                // An empty collection means nothing has been loaded yet; later calls skip straight
                // to using the first family.
                if (_fonts.Families.Length == 0)
                {
                    var asm = System.Reflection.Assembly.GetExecutingAssembly();
                    string name = null;
                    // Manifest resource names carry a namespace prefix, so the font is found by
                    // suffix rather than by exact name.
                    foreach (var n in asm.GetManifestResourceNames())
                        if (n.EndsWith("stonehen.ttf", StringComparison.OrdinalIgnoreCase))
                        {
                            name = n;
                            break;
                        }
                    if (name != null)
                    {
                        using var s = asm.GetManifestResourceStream(name);
                        if (s != null)
                        {
                            byte[] fontData = new byte[s.Length];
                            s.Read(fontData, 0, fontData.Length);
                            // AddMemoryFont takes a pointer, so the bytes are copied into
                            // unmanaged memory first.
                            IntPtr ptr = Marshal.AllocCoTaskMem(fontData.Length);
                            Marshal.Copy(fontData, 0, ptr, fontData.Length);
                            _fonts.AddMemoryFont(ptr, fontData.Length);
                            // ptr serbest bırakılmaz: koleksiyon bu belleği yaşadığı sürece kullanır
                        }
                    }
                }

                // Still empty when no matching resource exists, in which case the fallback font is
                // returned.
                if (_fonts.Families.Length > 0)
                    return new Font(_fonts.Families[0], size, style, GraphicsUnit.Point);
            }
            catch { }
            return new Font("Segoe UI", size, style, GraphicsUnit.Point);
        }


        /// <summary>
        /// Every local path (client folder, manifest targets, game exe) is built under this root;
        /// an environment variable can override it.
        /// </summary>
        private readonly string InstallRoot = Environment.GetEnvironmentVariable("SELREZO_INSTALL_ROOT") ?? @"C:\World Of UO";

        /// <summary>
        /// One client shared by all requests; gzip and deflate responses are decompressed
        /// transparently.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
        });

        /// <summary>
        /// Lets JSON keys match the lowercase property names of the manifest classes whatever their
        /// casing.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        private const bool EnableSelfUpdate = true;
        private const bool EnableCleanup = true;

        /// <summary>
        /// Sizes the download semaphore; Math.Max below keeps it at least 1 even if set to zero.
        /// </summary>
        private const int ParallelDownloads = 3;
        private const int DownloadLimitKBps = 0;

        /// <summary>
        /// Written on thread-pool threads and read on the UI thread, hence volatile.
        /// </summary>
        private volatile bool _isPatching = false;

        /// <summary>
        /// Caps how many manifest downloads run concurrently in RunSmartPatchAsync.
        /// </summary>
        private SemaphoreSlim _parallelLimit;

        private Panel topBar;
        private Panel bottomBar;

        private const string WebsiteUrl = "https://www.shard-portal.example/";
        private const string DiscordUrl = "https://discord.gg/INVITE_CODE";


        private static readonly string LauncherInfoUrl = PatchBaseUrl + "launcher/launcher.json";

        // ================= FORM =================
        public MainForm()
        {
            // Must run first: the lines below touch designer controls such as btnPlay and replace
            // the designer's Fixed3D border.
            InitializeComponent();

            // With no border, the top bar's minimize and close labels take the place of the window
            // buttons.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // ===== TOP BAR (Avalon menu + close) =====
            topBar = new Panel
            {
                Height = 40,
                Dock = DockStyle.Top,
                BackColor = Color.Transparent
            };
            Controls.Add(topBar);
            // Keeps the docked bar drawn above the designer's controls.
            topBar.BringToFront();

            
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.UserPaint |
                    ControlStyles.OptimizedDoubleBuffer, true);

            // Lets the form see Ctrl+Shift+D before whichever child control has focus.
            KeyPreview = true;
            KeyDown += MainForm_KeyDown;

            // başlangıçta Play kapalı
            btnPlay.Enabled = false;

            // ===== AVALON MENU BUTTONS =====
            void AddMenu(string text, Action onClick)
            {
                // Builds one flat, gold-coloured menu button that runs onClick when pressed.
                var b = new Button
                {
                    Text = text.ToUpperInvariant(),
                    FlatStyle = FlatStyle.Flat,
                    Font = LoadRunic(12, FontStyle.Bold),
                    ForeColor = Color.FromArgb(212, 175, 55),
                    BackColor = Color.Transparent,
                    FlatAppearance = { BorderSize = 0 },
                    Cursor = Cursors.Hand,
                    Height = 32,
                    Width = 100,
                    Margin = new Padding(0)
                };
                b.MouseEnter += (_, __) => b.ForeColor = Color.FromArgb(255, 215, 0);
                b.MouseLeave += (_, __) => b.ForeColor = Color.FromArgb(212, 175, 55);
                b.Click += (_, __) => onClick();

                // soldan sağa
                b.Left = topBar.Controls.Count * (b.Width + 8);
                b.Top = 4;
                // The Left computed here is replaced by the layout loop further down.
                topBar.Controls.Add(b);
            }

            // ===== AVALON MENU + CLOSE =====
            AddMenu("Website", () => OpenUrl(WebsiteUrl));
            AddMenu("Discord", () => OpenUrl(DiscordUrl));
            // The Onar entry re-downloads the client exe via RepairClientExeAsync.
            AddMenu("Onar", async () => await RepairClientExeAsync());
            // Minimize + Close
            var btnMin = new Label
            {
                Text = "—",
                AutoSize = true,
                ForeColor = Color.White,
                Font = LoadRunic(14, FontStyle.Bold),
                Cursor = Cursors.Hand
            };

            var btnClose = new Label
            {
                Text = "✖",
                AutoSize = true,
                ForeColor = Color.White,
                Font = LoadRunic(14, FontStyle.Bold),
                Cursor = Cursors.Hand
            };

            // Hover colours; they take effect after the first mouse enter or leave.
            btnMin.MouseEnter += (s, e) => btnMin.ForeColor = Color.LightGoldenrodYellow;
            btnMin.MouseLeave += (s, e) => btnMin.ForeColor = Color.Gold;

            btnClose.MouseEnter += (s, e) => btnClose.ForeColor = Color.Red;
            btnClose.MouseLeave += (s, e) => btnClose.ForeColor = Color.Goldenrod;

            btnMin.Click += (s, e) => WindowState = FormWindowState.Minimized;

            btnClose.Click += (s, e) => Close();

            // Add to topBar
            topBar.Controls.Add(btnMin);
            topBar.Controls.Add(btnClose);

            // Layout position
            int x = 12;
            // Places every top-bar control except minimize and close from the left, 6 px apart;
            // with 100 px buttons the three menu items land at x = 12, 118 and 224.
            foreach (Control c in topBar.Controls)
            {
                // Avalon butonları soldan sağa
                if (c != btnMin && c != btnClose)
                {
                    c.Location = new Point(x, 2);
                    x += c.Width + 6;
                }
            }

            // Positioned from the form's width: close 28 px and minimize 56 px from the right
            // edge.
            btnClose.Location = new Point(Width - 28, 6);
            btnMin.Location = new Point(Width - 56, 6);

            // Resize sonrası da yerlerini koru
            topBar.Resize += (s, e) =>
            {
                // Re-applies the right-edge positions whenever the docked bar changes size.
                btnClose.Location = new Point(Width - 28, 6);
                btnMin.Location = new Point(Width - 56, 6);
            };


            

            // Initial and maximum count are equal, so at most three downloads hold a slot at once.
            _parallelLimit = new SemaphoreSlim(Math.Max(1, ParallelDownloads), Math.Max(1, ParallelDownloads));
        }

        // ================= LOAD =================
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Runs the whole pipeline off the UI thread; the task is discarded because
            // RunPipelineSafeAsync handles its own errors.
            _ = Task.Run(RunPipelineSafeAsync);
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            TryStartGame();
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            // Ignored while a run is already in progress.
            if (!_isPatching)
                _ = Task.Run(RunPipelineSafeAsync);
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (!_isPatching)
                _ = Task.Run(RunPipelineSafeAsync);
        }

        private void button3_Click(object sender, EventArgs e)
        {

        }

        private void progressMain_Click(object sender, EventArgs e)
        {

        }

        private void lblFile_Click(object sender, EventArgs e)
        {

        }

        private void lblPercent_Click(object sender, EventArgs e)
        {

        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+D opens the dev panel; Handled stops the key from reaching the focused
            // control.
            if (e.Control && e.Shift && e.KeyCode == Keys.D)
            {
                e.Handled = true;
                ShowDevPanel();
            }
        }

        // ================= CORE =================
        private async Task RunPipelineSafeAsync()
        {
            // Set before the first await so the buttons and the Play check see the run at once.
            _isPatching = true;

            InvokeUI(() =>
            {
                btnPlay.Enabled = false;
                lblFile.Text = "Başlatılıyor...";
                progressMain.Value = 0;
            });

            // A true result from TrySelfUpdateAsync means the form is closing, so patching is
            // skipped; the finally block still clears the flag.
            try
            {
                // 1️⃣ SELF UPDATE KONTROLÜ
                if (EnableSelfUpdate && await TrySelfUpdateAsync()) return;

                // 2️⃣ NORMAL PATCH
                await RunSmartPatchAsync();

                InvokeUI(() =>
                {
                    lblFile.Text = "Hazır";
                    progressMain.Value = 100;
                    btnPlay.Enabled = true;
                });
            }
            catch
            {
                // Reached on any failure (network, bad manifest, hash mismatch, path outside
                // root); Play stays usable only if the client exe already exists.
                InvokeUI(() =>
                {
                    if (IsClientPresent())
                    {
                        lblFile.Text = "Offline mod – oyun başlatılabilir";
                        btnPlay.Enabled = true;
                    }
                    else
                    {
                        lblFile.Text = "Bağlantı yok – client eksik";
                        btnPlay.Enabled = false;
                    }
                });
            }
            finally
            {
                _isPatching = false;
            }
        }

        // ================= PATCH =================
        private async Task RunSmartPatchAsync()
        {
            // Creates the root and client folders so cleanup and downloads have somewhere to work.
            EnsureDirectories();

            // Fetch or parse errors propagate to RunPipelineSafeAsync's catch.
            var json = await _http.GetStringAsync(ManifestUrl);
            var manifest = JsonSerializer.Deserialize<PatchManifest>(json, _jsonOptions);

            // Rejecting an empty manifest here also keeps the cleanup step from deleting every
            // client file.
            if (manifest == null || manifest.files == null || manifest.files.Count == 0)
                throw new InvalidOperationException("Manifest boş veya hatalı.");

            // Cleanup runs before checking, so leftover .tmp files and unlisted files are gone
            // before downloads begin.
            if (EnableCleanup)
                CleanupClientFilesNotInManifest(manifest);

            int totalFiles = manifest.files.Count;
            int checkedFiles = 0;

            InvokeUI(() =>
            {
                lblFile.Text = $"Dosyalar kontrol ediliyor (0 / {totalFiles})";
                progressMain.Value = 0;
            });

            List<PatchFile> toDownload = new();

            // 🔍 İLK BAKIM: Dosyaları kontrol et
            foreach (var f in manifest.files)
            {
                string localPath = GetLocalPath(f.path);
                checkedFiles++;

                InvokeUI(() =>
                {
                    lblFile.Text =
                        $"Kontrol ediliyor: {Path.GetFileName(f.path)} " +
                        $"({checkedFiles} / {totalFiles})";

                    // Check-phase progress, e.g. 3 of 12 files checked gives 25.
                    progressMain.Value =
                        (int)((checkedFiles * 100.0) / totalFiles);
                });

                // Only files failing the quick check are queued for download.
                if (!IsFileValidFast(localPath, f))
                    toDownload.Add(f);
            }

            // Nothing to fetch: return early and let the caller show the ready state.
            if (toDownload.Count == 0)
            {
                InvokeUI(() =>
                {
                    lblFile.Text = "Güncel – indirilecek dosya yok";
                    progressMain.Value = 100;
                });
                return;
            }

            // ⬇️ İNDİRME AŞAMASI
            int totalDownload = toDownload.Count;
            int downloaded = 0;

            // ToArray starts every task immediately; each then waits for a semaphore slot, so
            // downloads run at most three at a time.
            var tasks = toDownload.Select(async f =>
            {
                await _parallelLimit.WaitAsync().ConfigureAwait(false);
                try
                {
                    string localPath = GetLocalPath(f.path);
                    // Downloading to a .tmp sibling means an interrupted transfer never replaces
                    // the existing file.
                    string tmpPath = localPath + ".tmp";

                    // The shown ordinal is the completed count plus one.
                    InvokeUI(() =>
                    {
                        lblFile.Text =
                            $"İndiriliyor: {Path.GetFileName(f.path)} " +
                            $"({downloaded + 1} / {totalDownload})";
                    });

                    // Manifest paths can be nested, so the parent folder is created before
                    // writing.
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
                    await DownloadToFileAsync(PatchBaseUrl + f.path, tmpPath).ConfigureAwait(false);
                    // A hash mismatch deletes the temp file and throws, which makes Task.WhenAll
                    // fault and sends the pipeline to its offline branch.
                    if (!Sha256File(tmpPath).Equals(f.sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(tmpPath);
                        throw new InvalidDataException("Hash uyuşmuyor: " + f.path);
                    }

                    // File.Move with two arguments throws if the target exists, so the old file is
                    // removed first.
                    try { if (File.Exists(localPath)) File.Delete(localPath); } catch { }
                    File.Move(tmpPath, localPath);

                    // Tasks finish concurrently, so the count is bumped atomically; e.g. the 2nd
                    // of 8 finished files gives 25 percent.
                    int done = Interlocked.Increment(ref downloaded);
                    int percent = (int)((done * 100.0) / totalDownload);

                    InvokeUI(() =>
                    {
                        progressMain.Value = Clamp(percent, 0, 100);
                    });
                }
                finally
                {
                    // Released in finally so a failed download still frees its slot.
                    _parallelLimit.Release();
                }
            }).ToArray();

            // Waits for every download; if any failed, one of their exceptions is rethrown here.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            InvokeUI(() =>
            {
                lblFile.Text = "Güncelleme tamamlandı";
                progressMain.Value = 100;
            });
        }

        /// <summary>
        /// Streams the response body straight to disk in 64 KB chunks; ResponseHeadersRead keeps
        /// the whole body from being buffered in memory, and EnsureSuccessStatusCode throws on a
        /// non-success status.
        /// </summary>
        private async Task DownloadToFileAsync(string url, string outPath)
        {
            try { if (File.Exists(outPath)) File.Delete(outPath); } catch { }

            using var resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();

            using var stream = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var fs = new FileStream(outPath, FileMode.Create, FileAccess.Write, FileShare.None);

            byte[] buf = new byte[64 * 1024];
            long bytesTotal = 0;
            long lastTick = Environment.TickCount;

            while (true)
            {
                int read = await stream.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false);
                // A read of zero bytes marks the end of the response stream.
                if (read <= 0) break;

                await fs.WriteAsync(buf, 0, read).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Replaces the client exe by downloading it to a temp file and moving it into place; any
        /// error is reported in a message box rather than thrown.
        /// </summary>
        private async Task RepairClientExeAsync()
        {
            try
            {
                string remoteUrl = PatchBaseUrl + "client/MelnoVia.exe";
                string localPath = Path.Combine(InstallRoot, "client", "MelnoVia.exe");

                // İndir + yaz
                await DownloadToFileAsync(remoteUrl, localPath + ".tmp").ConfigureAwait(false);
                try { if (File.Exists(localPath)) File.Delete(localPath); } catch { }
                File.Move(localPath + ".tmp", localPath);

                InvokeUI(() =>
                {
                    lblFile.Text = "MelnoVia.exe onarıldı";
                    progressMain.Value = 100;
                });
            }
            catch (Exception ex)
            {
                InvokeUI(() =>
                {
                    MessageBox.Show(
                        "MelnoVia.exe onarımı başarısız:\n" + ex.Message,
                        "Hata",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                });
            }
        }

        /// <summary>
        /// Shape of the manifest JSON: a single list of file entries.
        /// </summary>
        public class PatchManifest
        {
            public List<PatchFile> files { get; set; }
        }

        /// <summary>
        /// path is relative to InstallRoot with forward slashes, size is in bytes, sha256 is a hex
        /// digest compared case-insensitively.
        /// </summary>
        public class PatchFile
        {
            public string path { get; set; }
            public long size { get; set; }
            public string sha256 { get; set; }
        }

        /// <summary>
        /// version is compared with the running launcher's ProductVersion; exe is appended to the
        /// patch base URL; args go on the restart command line.
        /// </summary>
        private class LauncherInfo
        {
            public string version { get; set; }
            public string exe { get; set; }
            public string sha256 { get; set; }
            public string args { get; set; }
        }
        /// <summary>
        /// Full check: rejects incomplete manifest entries, then requires the file to exist, match
        /// in size and match the full SHA-256; any exception yields false.
        /// </summary>
        private bool IsFileValid(string path, PatchFile file)
        {
            try
            {
                // Manifest kalitesi kontrolü
                if (string.IsNullOrWhiteSpace(file.path) ||
                    file.size <= 0 ||
                    string.IsNullOrWhiteSpace(file.sha256))
                {
                    return false;
                }

                if (!File.Exists(path))
                    return false;

                var fi = new FileInfo(path);
                if (fi.Length != file.size)
                    return false;

                using var sha = SHA256.Create();
                using var stream = File.OpenRead(path);
                // BitConverter gives uppercase hex pairs separated by dashes; removing the dashes
                // leaves a plain 64-character digest.
                var hash = BitConverter.ToString(sha.ComputeHash(stream))
                                       .Replace("-", "");

                return hash.Equals(file.sha256, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Cheaper check used by the patcher: for the client exe and settings.json, existence alone
        /// passes; other files must exist and match in size, and are hashed only if written within
        /// the last two days. A matching-size file last written five days ago passes without
        /// hashing.
        /// </summary>
        private bool IsFileValidFast(string path, PatchFile file)
        {
            try
            {
                // EXE dosyaları asla hash'lenmez
                if (Path.GetFileName(file.path)
                        .Equals("MelnoVia.exe", StringComparison.OrdinalIgnoreCase))
                {
                    // varsa → tamam
                    return File.Exists(path);
                }
                // settings.json asla zorla indirilmez
                if (Path.GetFileName(file.path)
                    .Equals("settings.json", StringComparison.OrdinalIgnoreCase))
                {
                    // varsa → dokunma
                    return File.Exists(path);
                }
                if (!File.Exists(path))
                    return false;

                var fi = new FileInfo(path);

                // boyut farklıysa kesin bozuk
                if (fi.Length != file.size)
                    return false;

                // yakın zamanda yazıldıysa hash kontrolü yap
                if (fi.LastWriteTimeUtc > DateTime.UtcNow.AddDays(-2))
                {
                    // Recently written files get a full hash comparison.
                    using var sha = SHA256.Create();
                    using var stream = File.OpenRead(path);

                    var hash = BitConverter.ToString(sha.ComputeHash(stream))
                                           .Replace("-", "");

                    return hash.Equals(file.sha256, StringComparison.OrdinalIgnoreCase);
                }

                // eski dosyalar → sadece varlık + boyut yeterli
                return true;
            }
            catch
            {
                // Any I/O error counts as invalid, so the file is downloaded again.
                return false;
            }
        }



        /// <summary>
        /// Walks everything under the client folder and deletes every .tmp file plus any file whose
        /// full path is not produced by GetLocalPath for some manifest entry; the set compares
        /// case-insensitively and per-file delete errors are ignored. Files elsewhere under
        /// InstallRoot are left alone.
        /// </summary>
        private void CleanupClientFilesNotInManifest(PatchManifest manifest)
        {
            var clientDir = Path.Combine(InstallRoot, "client");
            if (!Directory.Exists(clientDir)) return;

            var expected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in manifest.files)
                expected.Add(GetLocalPath(f.path));

            foreach (var file in Directory.GetFiles(clientDir, "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    if (file.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                        File.Delete(file);
                    else if (!expected.Contains(file))
                        File.Delete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// Turns a manifest path such as "client/data/a.bin" into InstallRoot\client\data\a.bin,
        /// and throws if the resolved path leaves InstallRoot (e.g. "../x"). A blank path maps to
        /// the root itself.
        /// </summary>
        private string GetLocalPath(string relative)
        {
            if (string.IsNullOrWhiteSpace(relative))
                return InstallRoot;

            string rel = relative.Replace("/", Path.DirectorySeparatorChar.ToString());
            // The trailing separator stops a sibling such as "C:\World Of UO2" from passing the
            // prefix test for "C:\World Of UO".
            string root = Path.GetFullPath(InstallRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(Path.Combine(InstallRoot, rel)).StartsWith(root, StringComparison.Ordinal))
                throw new InvalidOperationException("Manifest yolu kurulum klasörünün dışında: " + relative);
            return Path.Combine(InstallRoot, rel);
        }

        private void EnsureDirectories()
        {
            Directory.CreateDirectory(InstallRoot);
            Directory.CreateDirectory(Path.Combine(InstallRoot, "client"));
        }

        /// <summary>
        /// Used by the offline branch to decide whether Play can stay enabled.
        /// </summary>
        private bool IsClientPresent()
        {
            return File.Exists(Path.Combine(InstallRoot, "client", "MelnoVia.exe"));
        }


        // ================= GAME =================
        private void TryStartGame()
        {
            // Refuses while a patch is running or the exe is missing; otherwise starts the client
            // with its own folder as working directory.
            try
            {
                if (_isPatching)
                {
                    MessageBox.Show("Güncelleme devam ediyor, lütfen bekle.");
                    return;
                }

                var exePath = Path.Combine(InstallRoot, "client", "MelnoVia.exe");
                if (!File.Exists(exePath))
                {
                    MessageBox.Show("Client bulunamadı.");
                    return;
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = exePath,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(exePath)!
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Oyun başlatılamadı: " + ex.Message);
            }
        }

        // ================= SELF UPDATE =================
        private async Task<bool> TrySelfUpdateAsync()
        {
            // Returns true only after the update script has been started and the form asked to
            // close; failing to fetch or parse the launcher info returns false, while errors
            // during the download propagate to the caller.
            LauncherInfo info;
            try
            {
                var json = await _http.GetStringAsync(LauncherInfoUrl).ConfigureAwait(false);
                info = JsonSerializer.Deserialize<LauncherInfo>(json, _jsonOptions);
            }
            catch
            {
                return false; // update info alınamadı -> normal akış
            }

            if (info == null || string.IsNullOrWhiteSpace(info.version) || string.IsNullOrWhiteSpace(info.exe) ||
                string.IsNullOrWhiteSpace(info.sha256))
                return false;

            var remoteVer = SafeVersion(info.version);
            var localVer = SafeVersion(Application.ProductVersion);

            if (remoteVer <= localVer) return false;

            // Yeni launcher exe’yi geçici klasöre indir
            var currentExePath = Application.ExecutablePath; // C:\World Of UO\Launcher\SelreZo.exe gibi
            var exeName = Path.GetFileName(currentExePath);

            // A fixed subfolder of the temp directory, reused on each update; the new exe keeps
            // the current file name.
            var tmpDir = Path.Combine(Path.GetTempPath(), "SelreZoUpdate");
            Directory.CreateDirectory(tmpDir);
            var newExePath = Path.Combine(tmpDir, exeName);

            await DownloadToFileAsync(PatchBaseUrl + info.exe, newExePath).ConfigureAwait(false);

            var got = Sha256File(newExePath);
            // A digest mismatch abandons the update and lets normal patching continue.
            if (!got.Equals(info.sha256, StringComparison.OrdinalIgnoreCase))
                return false;

            // Bat script: exe kilitlendi, launcher kapanınca overwrite edeceğiz
            var bat = Path.Combine(tmpDir, "update.cmd");
            // Arguments containing cmd metacharacters or line breaks are dropped entirely, since
            // they are pasted into the script; otherwise they are trimmed and prefixed with a
            // space.
            var args = string.IsNullOrWhiteSpace(info.args) ||
                       info.args.IndexOfAny(new[] { '&', '|', '<', '>', '^', '%', '\r', '\n' }) >= 0
                ? "" : " " + info.args.Trim();

            // The script waits briefly, copies the new exe over the current one, then starts it
            // again with the arguments.
            var script =
                "@echo off\r\n" +
                "setlocal\r\n" +
                "ping 127.0.0.1 -n 2 > nul\r\n" + // ufak gecikme (prosesin tam kapanması için)
                "copy /Y \"" + newExePath + "\" \"" + currentExePath + "\" > nul\r\n" +
                "start \"\" \"" + currentExePath + "\"" + args + "\r\n";

            File.WriteAllText(bat, script);

            // Started through the shell so the .cmd file runs in a console of its own, outliving
            // the launcher.
            Process.Start(new ProcessStartInfo
            {
                FileName = bat,
                UseShellExecute = true,
                WorkingDirectory = tmpDir
            });

            // launcher kapansın ki ExecutablePath kilidi gitsin
            InvokeUI(() => Close());
            // Tells RunPipelineSafeAsync to skip patching.
            return true;
        }

        private static Version SafeVersion(string s)
        {
            if (Version.TryParse(s, out var v)) return v;
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns the digest as uppercase hex without separators, the same form IsFileValid
        /// builds.
        /// </summary>
        private static string Sha256File(string path)
        {
            using var sha = SHA256.Create();
            using var fs = File.OpenRead(path);
            var bytes = sha.ComputeHash(fs);
            return BitConverter.ToString(bytes).Replace("-", "");
        }

  

        // ================= DEV PANEL (Invoke güvenli) =================
        private void ShowDevPanel()
        {
            // Shows the current settings; OK starts a new run unless one is already active.
            var msg =
                "DEV PANEL\n\n" +
                $"InstallRoot: {InstallRoot}\n" +
                $"Patching: {_isPatching}\n" +
                $"PatchBaseUrl: {PatchBaseUrl}\n" +
                $"ManifestUrl: {ManifestUrl}\n\n" +
                "OK = Force Recheck";

            var res = MessageBox.Show(msg, "Avalon Dev", MessageBoxButtons.OKCancel);
            if (res == DialogResult.OK && !_isPatching)
                _ = Task.Run(RunPipelineSafeAsync);
        }

        // ================= UI HELPERS =================
        private void InvokeUI(Action action)
        {
            // Background work can still report after the form closes, e.g. after a self-update;
            // such updates are dropped.
            if (IsDisposed) return;

            // BeginInvoke queues the action without blocking the worker thread; exceptions raised
            // while queuing or running inline are swallowed.
            try
            {
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps a percentage inside the progress bar's 0 to 100 range.
        /// </summary>
        private static int Clamp(int v, int min, int max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        // ================= OPEN WEB URLS =================
        private void OpenUrl(string url)
        {
            // Launches the URL through the shell so the default browser opens it; failures are
            // shown in a message box.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Bağlantı açılamadı: " + ex.Message);
            }
        }

        /// <summary>
        /// Open the same two URLs as the top bar's menu buttons.
        /// </summary>
        private void btnWebsite_Click(object sender, EventArgs e) => OpenUrl(WebsiteUrl);
        private void btnDiscord_Click(object sender, EventArgs e) => OpenUrl(DiscordUrl);
    }
}
