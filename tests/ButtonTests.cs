using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelreZo.Stubs;
using Xunit;

namespace SelreZo.Tests
{
    public class ButtonTests
    {
        private static string PatchWithClient()
        {
            var patch = Harness.NewRoot();
            Directory.CreateDirectory(Path.Combine(patch, "client"));
            // The stub's own assembly becomes the client exe, so Play starts a program that writes
            // MelnoVia.log beside itself.
            File.Copy(typeof(MelnoVia).Assembly.Location, Path.Combine(patch, "client", "MelnoVia.exe"));
            Harness.Write(patch, "client/data/map.txt", "map");
            return patch;
        }

        [Fact]
        public void Play_starts_the_client_in_its_own_folder()
        {
            var root = Harness.NewRoot();
            using (new PatchServer(Harness.Port, PatchWithClient()))
            using (var form = Harness.Open(root))
            {
                Assert.Equal("Hazır", Harness.Status(form));
                var log = Path.Combine(root, "client", "MelnoVia.log");
                Harness.Find<Button>(form, "btnPlay").PerformClick();
                Harness.PumpUntil(() => File.Exists(log) && File.ReadAllText(log).Length > 0);
                // The log line is the working folder, a space and the joined arguments. Trim drops
                // the trailing space, so equality also proves that no arguments were passed.
                Assert.Equal(Path.Combine(root, "client"), File.ReadAllText(log).Trim());
            }
        }

        [Fact]
        public void Update_and_install_buttons_patch_again()
        {
            var root = Harness.NewRoot();
            var map = Path.Combine(root, "client", "data", "map.txt");
            using (new PatchServer(Harness.Port, PatchWithClient()))
            using (var form = Harness.Open(root))
            {
                foreach (var name in new[] { "btnUpdate", "btnInstall" })
                {
                    // Deleting the file before each click means the assertion proves that this
                    // button's run downloaded it again.
                    File.Delete(map);
                    Harness.RunPipeline(form, () => Harness.Find<Button>(form, name).PerformClick());
                    Assert.Equal("Hazır", Harness.Status(form));
                    Assert.Equal("map", File.ReadAllText(map));
                }
            }
        }

        [Fact]
        public void Dev_panel_runs_the_pipeline_again_and_a_failed_link_shows_an_error()
        {
            var root = Harness.NewRoot();
            using (var form = Harness.Open(root))
            {
                // No PatchServer runs here, so the pipeline takes the offline path. The client exe
                // makes that the playable offline status.
                Harness.Write(root, "client/MelnoVia.exe", "client");
                string caption = null;
                Harness.RunPipeline(form, () => caption = Harness.AnswerBox(() =>
                    Harness.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Shift | Keys.D))));
                Assert.Equal("Avalon Dev", caption);
                Assert.Equal("Offline mod – oyun başlatılabilir", Harness.Status(form));

                // No shell here opens URLs, so the link's Process.Start fails and the error box shows.
                Assert.NotNull(Harness.AnswerBox(() => Harness.Button(form, "WEBSITE").PerformClick()));
            }
        }

        [Fact]
        public void Close_label_closes_the_window()
        {
            var form = Harness.Open(Harness.NewRoot());
            // Single requires exactly one ✖ label among the children of the form's direct
            // children.
            var close = form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Label>()).Single(l => l.Text == "✖");
            Harness.Raise(close, "OnClick", EventArgs.Empty);
            Harness.PumpUntil(() => form.IsDisposed);
        }

        [Fact]
        public void Image_progress_bar_crops_fill_over_frame_and_clamps()
        {
            using (var frame = new Bitmap(200, 20))
            using (var fill = new Bitmap(200, 20))
            using (var bar = new ImageProgressBar { Width = 200, Height = 20, FrameImage = frame, FillImage = fill, Value = 25 })
            using (var shot = new Bitmap(200, 20))
            {
                using (var g = Graphics.FromImage(frame)) g.Clear(Color.Red);
                using (var g = Graphics.FromImage(fill)) g.Clear(Color.Blue);
                bar.DrawToBitmap(shot, new Rectangle(0, 0, 200, 20));
                // With the range 0–100, a value of 25 fills 50 of the 200 columns: x 0–49 show the
                // fill and x 50 onward show the frame.
                Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(49, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(50, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(199, 10).ToArgb());

                // Out-of-range values are clamped to 0 and 100.
                bar.SetValue(150);
                Assert.Equal(100, bar.Value);
                bar.SetValue(-5);
                Assert.Equal(0, bar.Value);
            }
        }
    }
}
