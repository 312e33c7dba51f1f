using System;
using System.Windows.Forms;

namespace Galrolor.Quamevel.HometaxPDF
{
    public static class Win32ApiHelper
    {
        /// <summary>
        /// 창을 맨 앞으로 가져온다. user32 없이 Windows Forms 로 처리하므로 Mono 에서도 동작한다.
        /// </summary>
        public static void ForceForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null)
            {
                form.BringToFront();
                form.Activate();
            }
        }
    }
}
