using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SelreZo.Stubs;
using Xunit;

namespace SelreZo.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// A fixed folder shared by all runs. Patch() deletes it so that each case sees only its
        /// own files.
        /// </summary>
        private static readonly string UpdateDir = Path.Combine(Path.GetTempPath(), "SelreZoUpdate");

        [Fact]
        public void Start_downloads_missing_and_bad_files_and_keeps_settings()
        {
            var patch = Harness.NewRoot();
            Harness.Write(patch, "client/MelnoVia.exe", "server exe");
            Harness.Write(patch, "client/settings.json", "{ \"server\": 1 }");
            Harness.Write(patch, "client/missing.dat", "server missing");
            Harness.Write(patch, "client/size.dat", "server size");
            Harness.Write(patch, "client/recent.dat", "server recent");
            Harness.Write(patch, "client/old.dat", "server old");

            var root = Harness.NewRoot();
            Harness.Write(root, "client/settings.json", "local");
            // "short" is 5 bytes against the server's 11, so the size mismatch forces a download.
            Harness.Write(root, "client/size.dat", "short");
            // Same 13-byte length as "server recent", and written just now, so only the hash check
            // can catch the difference.
            Harness.Write(root, "client/recent.dat", "xxxxxx recent");
            var old = Harness.Write(root, "client/old.dat", "xxxxxx old");
            // "xxxxxx old" has the same 10 bytes as "server old". At three days old its hash is
            // not checked, so it stays.
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-3));

            using (new PatchServer(Harness.Port, patch))
            using (var form = Harness.Open(root))
            {
                Assert.Equal("Hazır", Harness.Status(form));
                Assert.True(Harness.PlayEnabled(form));
                Assert.Equal("server exe", Harness.Read(root, "client/MelnoVia.exe"));
                Assert.Equal("server missing", Harness.Read(root, "client/missing.dat"));
                Assert.Equal("server size", Harness.Read(root, "client/size.dat"));
                // settings.json keeps local content even though the server copy differs.
                Assert.Equal("local", Harness.Read(root, "client/settings.json"));
                // Same size: the hash is checked only for files written in the last two days.
                Assert.Equal("server recent", Harness.Read(root, "client/recent.dat"));
                Assert.Equal("xxxxxx old", Harness.Read(root, "client/old.dat"));
                // Downloads go through .tmp files, and none may be left behind.
                Assert.Empty(Directory.GetFiles(root, "*.tmp", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void Empty_manifest_takes_the_offline_path()
        {
            // An empty folder yields a manifest with no files. With no client the status is
            // offline and Play stays disabled.
            using (new PatchServer(Harness.Port, Harness.NewRoot()))
            using (var form = Harness.Open(Harness.NewRoot()))
            {
                Assert.Equal("Bağlantı yok – client eksik", Harness.Status(form));
                Assert.False(Harness.PlayEnabled(form));
            }
        }

        [Fact]
        public void Manifest_path_outside_the_install_folder_or_a_wrong_hash_installs_nothing()
        {
            var outside = Harness.Write(Harness.NewRoot(), "outside.dat", "server");
            var lastWrite = DateTime.UtcNow.AddDays(-3);
            File.SetLastWriteTimeUtc(outside, lastWrite);
            string sha;
            using (var h = SHA256.Create())
                sha = BitConverter.ToString(h.ComputeHash(File.ReadAllBytes(outside))).Replace("-", "");

            // An absolute path, and the client exe with a hash that its bytes do not have.
            foreach (var (path, size, hash) in new[] { (outside, 1, sha), ("client/MelnoVia.exe", 10, "00") })
            {
                var patch = Harness.NewRoot();
                Harness.Write(patch, "client/MelnoVia.exe", "server exe");
                Harness.Write(patch, "manifest.json",
                    "{ \"files\": [ { \"path\": \"" + path + "\", \"size\": " + size + ", \"sha256\": \"" + hash + "\" } ] }");
                var root = Harness.NewRoot();

                using (new PatchServer(Harness.Port, patch))
                using (var form = Harness.Open(root))
                {
                    Assert.Equal("Bağlantı yok – client eksik", Harness.Status(form));
                    // Not even a partial or .tmp file may be left in the root.
                    Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
                    // An unchanged write time shows the outside file was never written.
                    Assert.Equal(lastWrite, File.GetLastWriteTimeUtc(outside));
                }
            }
        }

        private static string Patch(string version, string sha256, string args)
        {
            var patch = Harness.NewRoot();
            Harness.Write(patch, "client/MelnoVia.exe", "server exe");
            Harness.Write(patch, "launcher/SelreZo.exe", "new launcher");
            Harness.Write(patch, "launcher/launcher.json",
                "{ \"version\": \"" + version + "\", \"exe\": \"launcher/SelreZo.exe\", " +
                "\"sha256\": \"" + sha256 + "\", \"args\": \"" + args + "\" }");
            if (Directory.Exists(UpdateDir))
                Directory.Delete(UpdateDir, true);
            return patch;
        }

        [Fact]
        public void Newer_launcher_is_downloaded_checked_and_handed_to_update_cmd()
        {
            string sha;
            using (var h = SHA256.Create())
                sha = BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes("new launcher"))).Replace("-", "");
            string exe = Application.ExecutablePath;
            string newExe = Path.Combine(UpdateDir, Path.GetFileName(exe));

            // When the args contain "&" they are left out of the start line, as the empty tail
            // shows.
            foreach (var (args, tail) in new[] { ("-fast", " -fast"), ("-x & del", "") })
            {
                using (new PatchServer(Harness.Port, Patch("2.0.0", sha.ToLowerInvariant(), args)))
                using (var form = Harness.Open(Harness.NewRoot()))
                {
                    Assert.Equal("new launcher", File.ReadAllText(newExe));
                    var script = File.ReadAllText(Path.Combine(UpdateDir, "update.cmd"));
                    // The script lines end in CRLF.
                    Assert.Contains("copy /Y \"" + newExe + "\" \"" + exe + "\" > nul\r\n", script);
                    Assert.Contains("start \"\" \"" + exe + "\"" + tail + "\r\n", script);
                    // Mono cannot start update.cmd on Linux: Process.Start throws, so the launcher stays
                    // open and the pipeline's catch shows the offline status instead of closing it.
                    Assert.Equal("Bağlantı yok – client eksik", Harness.Status(form));
                }
            }
        }

        [Fact]
        public void Same_version_or_wrong_or_missing_hash_leaves_the_launcher_and_patches_on()
        {
            // The same version as the running launcher, a wrong hash, or no hash: each leaves
            // update.cmd unwritten and patching goes on to Hazır.
            foreach (var (version, sha) in new[] { ("1.0.0", ""), ("2.0.0", "00"), ("2.0.0", "") })
            {
                using (new PatchServer(Harness.Port, Patch(version, sha, "")))
                using (var form = Harness.Open(Harness.NewRoot()))
                {
                    Assert.Equal("Hazır", Harness.Status(form));
                    Assert.False(File.Exists(Path.Combine(UpdateDir, "update.cmd")));
                }
            }
        }

        [Fact]
        public void Files_not_in_the_manifest_and_tmp_leftovers_are_removed()
        {
            var patch = Harness.NewRoot();
            Harness.Write(patch, "client/MelnoVia.exe", "server exe");
            Harness.Write(patch, "client/data/keep.dat", "keep");
            var root = Harness.NewRoot();
            Harness.Write(root, "client/data/keep.dat", "keep");
            var stray = Harness.Write(root, "client/data/stray.dat", "stray");
            // A .tmp leftover is removed even when its base file is in the manifest.
            var tmp = Harness.Write(root, "client/MelnoVia.exe.tmp", "half");

            using (new PatchServer(Harness.Port, patch))
            using (var form = Harness.Open(root))
            {
                Assert.Equal("Hazır", Harness.Status(form));
                Assert.False(File.Exists(stray) || File.Exists(tmp));
                Assert.Equal("keep", Harness.Read(root, "client/data/keep.dat"));
                Assert.Equal("server exe", Harness.Read(root, "client/MelnoVia.exe"));
            }
        }

        [Fact]
        public void Onar_downloads_the_client_exe_again()
        {
            var patch = Harness.NewRoot();
            Harness.Write(patch, "client/MelnoVia.exe", "server exe");
            var root = Harness.NewRoot();
            Harness.Write(root, "client/MelnoVia.exe", "broken");

            using (new PatchServer(Harness.Port, patch))
            using (var form = Harness.Open(root))
            {
                Harness.Button(form, "ONAR").PerformClick();
                // The repair status is not one of WaitPipeline's end statuses, so it is awaited
                // directly.
                Harness.PumpUntil(() => Harness.Status(form) == "MelnoVia.exe onarıldı");
                Assert.Equal("server exe", Harness.Read(root, "client/MelnoVia.exe"));
            }
        }
    }
}
