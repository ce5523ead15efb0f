// Stand-in for NekoWMSettings.exe, NekoWM's separate settings program, which is not in this
// repository: it only shows the settings held in NekoWM.exe.config beside it.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplicationConfiguration;

namespace NekoWMSettings {
    static class Program {
        [STAThread]
        static void Main() {
            Configuration config = new Configuration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NekoWM.exe.config"));
            MessageBox.Show(string.Join(Environment.NewLine, config.AppSettings.Select(s => s.Key + " = " + s.Value)), "NekoWMSettings");
        }
    }
}
