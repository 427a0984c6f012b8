using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelreZo.Tests
{
    // Shows the real MainForm under Xvfb and pumps its message loop.
    internal static class Harness
    {
        /// <summary>
        /// Chosen once per run. Every PatchServer reuses it, since MainForm takes the URL from its
        /// static fields once per process.
        /// </summary>
        public static readonly int Port = FreePort();
        public static readonly string PatchUrl = "http://127.0.0.1:" + Port + "/patch/";

        static Harness()
        {
            // MainForm reads it once per process, in its static fields.
            Environment.SetEnvironmentVariable("SELREZO_PATCH_URL", PatchUrl);
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port. It is released at once so that
            // PatchServer can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string NewRoot()
        {
            var root = Path.Combine(Path.GetTempPath(), "selrezo-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        public static string Write(string root, string relative, string content)
        {
            var path = Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        // Opens the form on an install root and waits for the start pipeline to end.
        public static MainForm Open(string root)
        {
            // Set before each form is created, so each test's form works on its own root.
            Environment.SetEnvironmentVariable("SELREZO_INSTALL_ROOT", root);
            var form = new MainForm();
            form.Show();
            WaitPipeline(form);
            return form;
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches the whole control tree and throws unless exactly one control has that name.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static string Read(string root, string relative) =>
            File.ReadAllText(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));

        public static Button Button(Control parent, string text) =>
            parent.Controls.OfType<Button>().FirstOrDefault(b => b.Text == text) ??
            parent.Controls.Cast<Control>().Select(c => Button(c, text)).FirstOrDefault(b => b != null);

        // Raises a protected event method, as a click or key press on the control would.
        public static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });

        // Runs an action that opens a message box, answers the box with OK from a timer and returns its caption.
        public static string AnswerBox(Action open)
        {
            string caption = null;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Any open form other than MainForm is taken to be the message box. The timer
                    // still ticks while the modal box pumps messages.
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm));
                    if (box == null) return;
                    timer.Stop();
                    caption = box.Text;
                    // Setting DialogResult closes the modal box, so open() returns.
                    box.DialogResult = DialogResult.OK;
                };
                timer.Start();
                open();
            }
            return caption;
        }

        public static string Status(Control form) => Find<Label>(form, "lblFile").Text;

        public static bool PlayEnabled(Control form) => Find<Button>(form, "btnPlay").Enabled;

        // Runs an action that starts the pipeline and pumps until it has ended.
        public static void RunPipeline(MainForm form, Action start)
        {
            // Cleared first, so that WaitPipeline cannot return on the end status left by the
            // previous run before the new one starts.
            Find<Label>(form, "lblFile").Text = "";
            start();
            WaitPipeline(form);
        }

        private static void WaitPipeline(MainForm form)
        {
            var patching = typeof(MainForm).GetField("_isPatching", BindingFlags.Instance | BindingFlags.NonPublic);
            string[] ends = { "Hazır", "Offline mod – oyun başlatılabilir", "Bağlantı yok – client eksik" };
            // An end status alone is not enough: _isPatching must also be false. A closed form
            // ends the wait too.
            PumpUntil(() => form.IsDisposed || (ends.Contains(Status(form)) && !(bool)patching.GetValue(form)));
        }

        public static void PumpUntil(Func<bool> done, int seconds = 30)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("UI did not reach the expected state");
                // The tests run on the UI thread, so the form only advances while messages are
                // pumped here.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One more pump handles messages queued at the moment done() became true.
            Application.DoEvents();
        }
    }
}
