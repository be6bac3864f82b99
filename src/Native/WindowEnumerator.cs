using System.Text;
using Lorvavo.Models;

namespace Lorvavo.Native;

/// <summary>
/// Prozori najvišeg nivoa koje korisnik zaista vidi: vidljivi, bez vlasnika, nisu tool
/// prozori i nisu sakriveni (cloaked) — isti skup koji pokazuju taskbar i Alt+Tab.
/// </summary>
internal static class WindowEnumerator
{
    public static List<WindowInfo> GetTopLevelWindows()
    {
        var list = new List<WindowInfo>();
        NativeMethods.EnumWindowsProc cb = (h, _) =>
        {
            if (!NativeMethods.IsWindowVisible(h)) return true;
            // An owned window (dialog, popup) belongs to its owner's top-level window.
            if (NativeMethods.GetWindow(h, NativeMethods.GW_OWNER) != IntPtr.Zero) return true;
            if ((NativeMethods.GetWindowLong(h, NativeMethods.GWL_EXSTYLE) & NativeMethods.WS_EX_TOOLWINDOW) != 0) return true;
            // Cloaked windows (UWP frames of suspended apps, other virtual desktops) pass
            // IsWindowVisible but are not shown.
            if (NativeMethods.DwmGetWindowAttribute(h, NativeMethods.DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked != 0) return true;

            NativeMethods.GetWindowThreadProcessId(h, out int pid);
            int len = NativeMethods.GetWindowTextLength(h);
            var sb = new StringBuilder(len + 1);
            if (len > 0) NativeMethods.GetWindowText(h, sb, sb.Capacity);
            list.Add(new WindowInfo(h, pid, sb.ToString()));
            return true;
        };
        NativeMethods.EnumWindows(cb, IntPtr.Zero);
        // The delegate must outlive the native call that invokes it.
        GC.KeepAlive(cb);
        return list;
    }
}
