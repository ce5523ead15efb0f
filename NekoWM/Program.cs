/*
 * Runs the Neko form as the application and offers static helpers that place a control by its
 * handle, read and set the cursor position, and make a form's black pixels transparent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NekoWM {
    static class Program {
        [STAThread]
        static void Main() {
            Application.Run(new Neko());
        }

        public static void WinPos(IntPtr handle, Point p, Size size) {
            Control.FromHandle(handle).Bounds = new Rectangle(p, size);
        }

        public static void GetCursorPos(out Point p) {
            p = Cursor.Position;
        }

        public static void SetCursorPos(int x, int y) {
            Cursor.Position = new Point(x, y);
        }

        public static void MakeTransparent(IntPtr handle) {
            ((Form)Control.FromHandle(handle)).TransparencyKey = Color.Black;
        }
    }
}
