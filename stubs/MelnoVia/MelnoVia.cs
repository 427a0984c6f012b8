// Stand-in for the game client MelnoVia.exe: appends one line (its working folder and arguments)
// to MelnoVia.log beside itself, and exits.
using System;
using System.IO;

namespace SelreZo.Stubs
{
    public static class MelnoVia
    {
        public static void Main(string[] args)
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelnoVia.log");
            File.AppendAllText(log, Environment.CurrentDirectory + " " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
