/*
 * Shows a short message in a small top-most window; the call returns at once, and a WinForms timer
 * closes the window once the given time has passed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FENDARIA
{
    public static class Utils
    {
        /// <summary>
        /// 非阻塞提示：在小窗口中显示文字，不阻塞调用者，milliseconds 毫秒后自动关闭
        /// </summary>
        public static void ShowNonBlockingMessage(string message, int milliseconds)
        {
            var form = new Form
            {
                Text = message,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(300, 80)
            };
            form.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // A WinForms Timer ticks on this thread's message loop, so the caller needs one, and
            // milliseconds must be at least 1; the tick disposes the timer first so it fires only
            // once.
            var timer = new Timer { Interval = milliseconds };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                form.Close();
            };
            form.Show();
            timer.Start();
        }
    }
}
