using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SelreZo.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Searches the whole control tree, not only the direct children.
        /// </summary>
        private static bool Has(Control parent, string text) =>
            parent.Controls.Cast<Control>().Any(c => c.Text == text || Has(c, text));

        [Fact]
        public void Window_opens_with_top_bar_and_goes_offline_without_server()
        {
            // With no server and no client exe, the status is offline and Play is disabled.
            using (var form = Harness.Open(Harness.NewRoot()))
            {
                Assert.True(Has(form, "WEBSITE") && Has(form, "DISCORD") && Has(form, "ONAR"));
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal("Bağlantı yok – client eksik", Harness.Status(form));
                Assert.False(Harness.PlayEnabled(form));
            }

            var root = Harness.NewRoot();
            // A client exe alone is enough for offline play.
            Harness.Write(root, "client/MelnoVia.exe", "client");
            using (var form = Harness.Open(root))
            {
                Assert.Equal("Offline mod – oyun başlatılabilir", Harness.Status(form));
                Assert.True(Harness.PlayEnabled(form));
            }
        }
    }
}
