/*
 * Win32 interop: constants, structs and P/Invoke signatures for reading processes, tokens,
 * windows, services, power schemes and memory, plus style and placement calls for an overlay
 * window. GetTokenUser and GetTokenElevation wrap GetTokenInformation for a token opened with
 * TOKEN_QUERY and free their unmanaged buffers in finally. Handles from OpenProcess,
 * OpenProcessToken and OpenSCManager are left to callers to close with CloseHandle or
 * CloseServiceHandle.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Lorvavo.Native;

internal static class NativeMethods
{
    /// <summary>
    /// A narrow access right that is enough for QueryFullProcessImageName, IsProcessCritical and
    /// OpenProcessToken, and Windows grants it for more processes than full query access.
    /// </summary>
    public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    public const uint TOKEN_QUERY = 0x0008;
    /// <summary>
    /// TOKEN_INFORMATION_CLASS values, passed as cls to GetTokenInformation.
    /// </summary>
    private const int TokenUser = 1, TokenElevation = 20;
    public const uint GW_OWNER = 4;
    public const int GWL_EXSTYLE = -20, WS_EX_TOOLWINDOW = 0x80;
    public const uint WM_CLOSE = 0x0010;
    /// <summary>
    /// A nonzero value from DwmGetWindowAttribute means the window is cloaked, so IsWindowVisible
    /// can report true while nothing is shown.
    /// </summary>
    public const int DWMWA_CLOAKED = 14;
    public const uint SC_MANAGER_ENUMERATE_SERVICE = 0x0004;
    /// <summary>
    /// This info level makes EnumServicesStatusEx fill ENUM_SERVICE_STATUS_PROCESS entries, which
    /// carry each service's process ID.
    /// </summary>
    public const int SC_ENUM_PROCESS_INFO = 0;
    public const uint SERVICE_ACTIVE = 1;
    public const uint ACCESS_SCHEME = 16;

    /// <summary>
    /// Value joins the two halves into one 100-nanosecond count; for example, High = 1 and Low = 5
    /// give 4,294,967,301.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME { public uint Low; public uint High; public ulong Value => ((ulong)High << 32) | Low; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORYSTATUSEX
    {
        /// <summary>
        /// Must be set to the struct's size before calling GlobalMemoryStatusEx, which fails the
        /// call otherwise.
        /// </summary>
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_STATUS_PROCESS
    {
        public uint dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
            dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint, dwProcessId, dwServiceFlags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ENUM_SERVICE_STATUS_PROCESS
    {
        /// <summary>
        /// Points into the buffer passed to EnumServicesStatusEx, so the name must be read before
        /// that buffer is freed.
        /// </summary>
        public IntPtr lpServiceName;
        public IntPtr lpDisplayName;
        public SERVICE_STATUS_PROCESS ServiceStatusProcess;
    }

    /// <summary>
    /// The times are cumulative and kernel time includes idle time, so CPU load comes from the
    /// difference between two samples.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)] public static extern bool GetSystemTimes(out FILETIME idle, out FILETIME kernel, out FILETIME user);
    [DllImport("kernel32.dll", SetLastError = true)] public static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX m);

    [DllImport("kernel32.dll", SetLastError = true)] public static extern IntPtr OpenProcess(uint access, bool inherit, int pid);
    [DllImport("kernel32.dll", SetLastError = true)] public static extern bool CloseHandle(IntPtr h);
    /// <summary>
    /// On input, size is the StringBuilder capacity in characters; on output, it is the length
    /// written, without the terminator.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool QueryFullProcessImageName(IntPtr h, uint flags, StringBuilder sb, ref uint size);
    [DllImport("kernel32.dll", SetLastError = true)] public static extern bool IsProcessCritical(IntPtr h, out bool critical);

    [DllImport("advapi32.dll", SetLastError = true)] public static extern bool OpenProcessToken(IntPtr h, uint access, out IntPtr token);
    [DllImport("advapi32.dll", SetLastError = true)] public static extern bool GetTokenInformation(IntPtr token, int cls, IntPtr info, int len, out int retLen);

    public static SecurityIdentifier? GetTokenUser(IntPtr token)
    {
        // This first call has no buffer and only reports the needed size in len; the second call
        // fills the TOKEN_USER structure.
        GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out var len);
        if (len <= 0) return null;
        var buf = Marshal.AllocHGlobal(len);
        try
        {
            if (!GetTokenInformation(token, TokenUser, buf, len, out _)) return null;
            // TOKEN_USER begins with a pointer to the SID stored in the same buffer, so the
            // SecurityIdentifier is built before finally frees the buffer.
            return new SecurityIdentifier(Marshal.ReadIntPtr(buf));
        }
        catch { return null; }
        finally { Marshal.FreeHGlobal(buf); }
    }

    public static bool? GetTokenElevation(IntPtr token)
    {
        // TOKEN_ELEVATION is a single 4-byte value that is nonzero when the token is elevated; a
        // failed query yields null rather than false.
        var buf = Marshal.AllocHGlobal(4);
        try
        {
            if (!GetTokenInformation(token, TokenElevation, buf, 4, out _)) return null;
            return Marshal.ReadInt32(buf) != 0;
        }
        finally { Marshal.FreeHGlobal(buf); }
    }

    /// <summary>
    /// The callback runs only while EnumWindows runs, and returning false from it stops the
    /// enumeration early.
    /// </summary>
    [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc cb, IntPtr lParam);
    [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr h, out int pid);
    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr h, StringBuilder sb, int max);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowTextLength(IntPtr h);
    [DllImport("user32.dll")] public static extern IntPtr GetWindow(IntPtr h, uint cmd);
    [DllImport("user32.dll")] public static extern int GetWindowLong(IntPtr h, int index);
    /// <summary>
    /// Queues the message and returns at once, so posting WM_CLOSE asks a window to close without
    /// waiting for it to close.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)] public static extern bool PostMessage(IntPtr h, uint msg, IntPtr w, IntPtr l);
    public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    [DllImport("dwmapi.dll")] public static extern int DwmGetWindowAttribute(IntPtr h, int attr, out int value, int size);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)] public static extern IntPtr OpenSCManager(string? machine, string? database, uint access);
    [DllImport("advapi32.dll", SetLastError = true)] public static extern bool CloseServiceHandle(IntPtr h);
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool EnumServicesStatusEx(IntPtr scm, int infoLevel, uint serviceType, uint serviceState,
        IntPtr buffer, int bufSize, out int bytesNeeded, out int servicesReturned, ref int resumeHandle, string? groupName);

    /// <summary>
    /// The scheme GUID is allocated by the system and must be released with LocalFree.
    /// </summary>
    [DllImport("powrprof.dll")] public static extern uint PowerGetActiveScheme(IntPtr root, out IntPtr activeScheme);
    [DllImport("powrprof.dll")] public static extern uint PowerSetActiveScheme(IntPtr root, ref Guid scheme);
    /// <summary>
    /// Call with index 0 and count upward; a nonzero return ends the list.
    /// </summary>
    [DllImport("powrprof.dll")] public static extern uint PowerEnumerate(IntPtr root, IntPtr schemeGuid, IntPtr subGroupGuid, uint accessFlags, uint index, ref Guid buffer, ref uint bufferSize);
    /// <summary>
    /// A null buffer makes the call report the needed size in bytes; the name comes back as UTF-16
    /// with a terminating null.
    /// </summary>
    [DllImport("powrprof.dll")] public static extern uint PowerReadFriendlyName(IntPtr root, ref Guid scheme, IntPtr subGroup, IntPtr setting, byte[]? buffer, ref uint bufferSize);

    [DllImport("kernel32.dll")] public static extern IntPtr LocalFree(IntPtr p);

    /// <summary>
    /// Overlay window: TRANSPARENT lets clicks through, LAYERED keeps per-pixel alpha, NOACTIVATE
    /// never takes focus from the game.
    /// </summary>
    public const int WS_EX_TRANSPARENT = 0x20, WS_EX_LAYERED = 0x80000, WS_EX_NOACTIVATE = 0x08000000;
    /// <summary>
    /// Together with HWND_TOPMOST, NOSIZE | NOMOVE | NOACTIVATE raises a window to the topmost band
    /// without moving, resizing or focusing it.
    /// </summary>
    public const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOACTIVATE = 0x10, MONITOR_DEFAULTTONEAREST = 2;
    public static readonly IntPtr HWND_TOPMOST = new(-1);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    /// <summary>cbSize must be set to the struct size before calling GetMonitorInfo.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MONITORINFO { public int cbSize; public RECT rcMonitor; public RECT rcWork; public uint dwFlags; }

    [DllImport("user32.dll")] public static extern int SetWindowLong(IntPtr h, int index, int value);
    [DllImport("user32.dll", SetLastError = true)] public static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int cx, int cy, uint flags);
    [DllImport("user32.dll")] public static extern IntPtr MonitorFromWindow(IntPtr h, uint flags);
    [DllImport("user32.dll")] public static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
}
