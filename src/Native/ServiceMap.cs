using System.Runtime.InteropServices;

namespace Lorvavo.Native;

/// <summary>
/// Koji PID hostuje koji Windows servis (EnumServicesStatusEx, samo aktivni Win32 servisi).
/// </summary>
internal static class ServiceMap
{
    /// <summary>SERVICE_WIN32_OWN_PROCESS | SERVICE_WIN32_SHARE_PROCESS.</summary>
    private const uint SERVICE_WIN32 = 0x30;

    /// <summary>
    /// pid → ime servisa. Kada jedan svchost hostuje više servisa, ostaje prvi koji Windows vrati.
    /// Ako Service Control Manager nije dostupan, mapa je prazna.
    /// </summary>
    public static Dictionary<int, string> GetServicePids()
    {
        var map = new Dictionary<int, string>();
        IntPtr scm = NativeMethods.OpenSCManager(null, null, NativeMethods.SC_MANAGER_ENUMERATE_SERVICE);
        if (scm == IntPtr.Zero) return map;
        try
        {
            int resume = 0;
            int size = 64 * 1024;
            int entrySize = Marshal.SizeOf<NativeMethods.ENUM_SERVICE_STATUS_PROCESS>();
            while (true)
            {
                IntPtr buf = Marshal.AllocHGlobal(size);
                try
                {
                    bool ok = NativeMethods.EnumServicesStatusEx(scm, NativeMethods.SC_ENUM_PROCESS_INFO, SERVICE_WIN32,
                        NativeMethods.SERVICE_ACTIVE, buf, size, out int needed, out int count, ref resume, null);
                    int err = ok ? 0 : Marshal.GetLastWin32Error();
                    // ERROR_MORE_DATA (234): this buffer holds a part, the resume handle points at
                    // the rest.
                    if (!ok && err != 234) break;
                    for (int i = 0; i < count; i++)
                    {
                        var e = Marshal.PtrToStructure<NativeMethods.ENUM_SERVICE_STATUS_PROCESS>(buf + i * entrySize);
                        int pid = (int)e.ServiceStatusProcess.dwProcessId;
                        if (pid == 0) continue;
                        var name = Marshal.PtrToStringUni(e.lpServiceName);
                        if (name != null) map.TryAdd(pid, name);
                    }
                    if (ok) break;
                    // Nothing fitted: the next call gets the size Windows asked for.
                    if (count == 0) size = Math.Max(size * 2, needed);
                }
                finally { Marshal.FreeHGlobal(buf); }
            }
        }
        finally { NativeMethods.CloseServiceHandle(scm); }
        return map;
    }
}
