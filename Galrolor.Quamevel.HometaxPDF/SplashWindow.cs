using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Galrolor.Quamevel.HometaxPDF
{
    /// <summary>
    /// 작업 진행 창. 창은 자체 UI 스레드에서 돌아가므로 호출한 스레드가 작업하는 동안에도 다시 그려진다.
    /// </summary>
    public static class SplashWindow
    {
        private static Form form;
        private static Label label;
        private static ProgressBar bar;
        private static Thread thread;

        public static void SplashShow()
        {
            SplashShow(0);
        }

        /// <summary>
        /// max 가 0 이하이면 단계 없이 흐르는 진행 막대를 보인다.
        /// </summary>
        public static void SplashShow(int max)
        {
            SplashClose();
            ManualResetEvent shown = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                form = new Form() { FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterScreen, TopMost = true, ShowInTaskbar = false, Size = new Size(420, 110), Text = "Hometax PDF" };
                label = new Label() { Location = new Point(12, 12), Size = new Size(380, 20) };
                bar = new ProgressBar() { Location = new Point(12, 40), Size = new Size(380, 20), Maximum = Math.Max(max, 0) };
                if (max <= 0)
                {
                    bar.Style = ProgressBarStyle.Marquee;
                }
                form.Controls.Add(label);
                form.Controls.Add(bar);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.WaitOne();
        }

        public static void SetMessage(string message)
        {
            Post(() => label.Text = message);
        }

        public static void SetPos(int pos)
        {
            Post(() => bar.Value = Math.Min(Math.Max(pos, 0), bar.Maximum));
        }

        /// <summary>
        /// 보이는 창이 없으면 아무 일도 하지 않는다.
        /// </summary>
        public static void SplashClose()
        {
            if (form == null)
            {
                return;
            }
            Post(() => form.Close());
            thread.Join();
            form = null;
        }

        private static void Post(Action action)
        {
            if (form != null)
            {
                form.Invoke(action);
            }
        }
    }
}
