using System.Windows.Forms;

namespace SelreZo
{
    // Ayarlanan renkleri (BackColor, ForeColor) kullanan ilerleme çubuğu.
    public class MysticProgressBar : ProgressBar
    {
    }
}
