/*
 * Counts bytes sent and received per process ID by running a real-time ETW session on the provider
 * held in Tcpip and parsing its events in a native callback. Start creates the session, opens it
 * for real-time reading on a background thread that blocks inside ProcessTrace, then enables the
 * provider with an event-ID filter. Connection events map a TCP control-block value to a process
 * ID, and later TCP data events look that value up, while UDP events carry the process ID
 * directly. Callers poll TakeDelta for the totals gathered since the previous call, and Stop or
 * Dispose tears the session down.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lorvavo.Services;

/// <summary>System-wide per-process net traffic via the built-in kernel network trace, not a promiscuous capture.</summary>
public sealed class NetTrafficMonitor : IDisposable
{
    private const ushort AcceptDone = 1017;
    private const ushort ConnectDone = 1033;
    private const ushort Exists = 1300;
    private const ushort Indicated = 1157;
    private const ushort Satisfied = 1158;
    private const ushort SendPosted = 1159;
    private const ushort UdpSend = 1169;
    private const ushort UdpDeliver = 1170;

    private readonly object _lock = new();
    /// <summary>
    /// Not readonly because TakeDelta swaps in a fresh dictionary on each call, so every byte lands
    /// in exactly one returned delta.
    /// </summary>
    private Dictionary<int, (long Down, long Up)> _bytes = new();
    /// <summary>
    /// Maps a TCP control-block value to its owning process ID. Loopback connections are stored as
    /// -1 so that their traffic is dropped and is not counted as unattributed.
    /// </summary>
    private readonly Dictionary<long, int> _tcbPid = new();
    /// <summary>
    /// A UI-test run uses its own session name so that StartSession's stop-and-retry on a name
    /// clash cannot end the session of a normal instance.
    /// </summary>
    private static readonly string SessionName = App.UiTest ? "Lorvavo-Net-UiTest" : "Lorvavo-Net";
    private ulong _session;
    /// <summary>
    /// ulong.MaxValue marks "no open trace handle". It is also the failure value OpenTraceW
    /// returns.
    /// </summary>
    private ulong _trace = ulong.MaxValue;
    private Thread? _thread;
    private EventRecordCallback? _callback;
    private IntPtr _logfile;
    private IntPtr _loggerName;
    private static Guid Tcpip = new("2F07E2EE-15DB-40F1-90EF-9D7BA282188A");
    private static readonly ushort[] Wanted = {AcceptDone, ConnectDone, Exists, Indicated, Satisfied, SendPosted, UdpSend, UdpDeliver};
    /// <summary>
    /// Keeps callback delegates reachable for the life of the process when the trace thread did not
    /// exit in time, because native code may still call them.
    /// </summary>
    private static readonly List<object> _leaked = new();

    public NetTrafficState State { get; private set; }
    public string Message { get; private set; } = "";
    /// <summary>
    /// TCP bytes whose control block had no known owner. Stop does not reset it.
    /// </summary>
    public long Unattributed { get; private set; }

    // Serializes Start and Stop. LOCK ORDER: _startStop first, _lock (TakeDelta)
    // second - never the other way around.
    private readonly object _startStop = new();

    public void Start() { lock (_startStop) StartCore(); }

    private void StartCore()
    {
        // Calling Start while already running does nothing, so repeated calls are harmless.
        if (State == NetTrafficState.Running) return;
        var code = StartSession();
        if (code == 0)
        {
            // The delegate is held in a field so the garbage collector cannot collect it while
            // native code still holds the function pointer taken below.
            _callback = OnEvent;
            _loggerName = Marshal.StringToHGlobalUni(SessionName);
            _logfile = Marshal.AllocHGlobal(LogfileSize);
            for (var i = 0; i < LogfileSize; i++) Marshal.WriteByte(_logfile, i, 0);
            Marshal.WriteIntPtr(_logfile, 8, _loggerName);
            // Selects the event-record callback mode with real-time reading in the logfile
            // structure's trace-mode field.
            Marshal.WriteInt32(_logfile, 28, 0x10000100);
            Marshal.WriteIntPtr(_logfile, LogfileSize - 24, Marshal.GetFunctionPointerForDelegate(_callback));
            _trace = OpenTraceW(_logfile);
            if (_trace == ulong.MaxValue) code = Marshal.GetLastWin32Error();
        }
        if (code == 0)
        {
            // ProcessTrace blocks until the trace is closed, so it runs on a background thread
            // that cannot keep the process alive. The thread is started before the provider is
            // enabled.
            _thread = new Thread(() => ProcessTrace(new[] { _trace }, 1, IntPtr.Zero, IntPtr.Zero))
                          { IsBackground = true, Name = "Lorvavo net trace" };
            _thread.Start();
            code = EnableProvider();
        }
        if (code != 0)
        {
            Cleanup();
            // Win32 error 5 (access denied) becomes NeedsPermission. Any other nonzero code
            // becomes Failed, and the code is shown in the message.
            State = code == 5 ? NetTrafficState.NeedsPermission : NetTrafficState.Failed;
            Message = code == 5
                ? Loc.T("Za spisak po programima Windows traži dozvolu — istu kao za merenje FPS-a.")
                : Loc.T("Praćenje mreže nije pokrenuto (Windows kod {0}).", code);
            return;
        }
        State = NetTrafficState.Running;
        Message = "";
    }

    public Dictionary<int, (long Down, long Up)> TakeDelta()
    {
        // Returns the accumulated dictionary and installs an empty one under the same lock that
        // Add uses. An empty result means no attributed traffic since the last call.
        lock (_lock) { var d = _bytes; _bytes = new(); return d; }
    }

    public void Stop() { lock (_startStop) StopCore(); }

    private void StopCore()
    {
        // A failed Start has already run Cleanup itself, so cleanup happens here only from
        // Running.
        if (State == NetTrafficState.Running) Cleanup();
        State = NetTrafficState.Off;
        // Discards bytes still pending, so a later Start begins from zero.
        TakeDelta();
        lock (_lock) _tcbPid.Clear();
    }

    private void Cleanup()
    {
        // Stopping the session and closing the trace handle is what makes ProcessTrace return,
        // which lets the join below succeed.
        StopSession();
        if (_trace != ulong.MaxValue) CloseTrace(_trace);
        var thread = _thread;
        // With no thread, nothing can still be using the native buffers, so this counts as exited.
        var exited = thread?.Join(5000) ?? true;
        _trace = ulong.MaxValue;
        _thread = null;
        // The logfile buffer and the name are freed only if the thread has finished. Otherwise
        // they are deliberately left allocated, and the callback is pinned in _leaked.
        if (exited)
        {
            if (_logfile != IntPtr.Zero) Marshal.FreeHGlobal(_logfile);
            if (_loggerName != IntPtr.Zero) Marshal.FreeHGlobal(_loggerName);
        }
        else _leaked.Add(_callback!);
        _logfile = _loggerName = IntPtr.Zero;
    }

    private void OnEvent(IntPtr record)
    {
        // Offsets 40, 86 and 96 read the event ID, the user-data length and the user-data pointer
        // from the x64 EVENT_RECORD. A parsing exception drops only that event.
        try
        {
            var id = (ushort)Marshal.ReadInt16(record, 40);
            var userLength = (ushort)Marshal.ReadInt16(record, 86);
            var data = Marshal.ReadIntPtr(record, 96);
            switch (id)
            {
                // The control block is at offset 0 and the received size at 24. Both are counted
                // as download.
                case Satisfied or Indicated when userLength >= 28:
                    AddTcp(Marshal.ReadInt64(data, 0), (uint)Marshal.ReadInt32(data, 24), 0);
                    break;
                case SendPosted when userLength >= 16:
                {
                    // Skips a null-terminated UTF-16 string that starts at offset 8, then reads
                    // the sent size just past its terminator. For a two-character string, p goes
                    // 8, 10, 12, stops on the zero at 12, and the size is read at 14.
                    var p = 8;
                    while (p + 1 < userLength && Marshal.ReadInt16(data, p) != 0) p += 2;
                    p += 2;
                    if (p + 4 <= userLength) AddTcp(Marshal.ReadInt64(data, 0), 0, (uint)Marshal.ReadInt32(data, p));
                    break;
                }
                case AcceptDone or ConnectDone when userLength >= 28:
                {
                    var skip = Marshal.ReadInt32(data, 0);
                    var plen = Marshal.ReadInt32(data, 4 + skip);
                    // Both variable-length parts are capped at 32 bytes and must fit inside the
                    // user data. For example, skip 16 and plen 16 need at least 60 bytes, which
                    // puts the address at 24, the process ID at 44 and the control block at 52.
                    if (skip is < 0 or > 32 || plen is < 0 or > 32
                        || userLength < 28 + skip + plen) break;
                    var loopback = IsLoopback(data + 8 + skip, plen);
                    var pid = Marshal.ReadInt32(data, 12 + skip + plen);
                    var tcb = Marshal.ReadInt64(data, 20 + skip + plen);
                    lock (_lock) _tcbPid[tcb] = loopback ? -1 : pid;
                    break;
                }
                case Exists when userLength >= 24:
                {
                    // Reports an existing connection, with the control block first and the address
                    // and process ID after the two variable parts.
                    var tcb = Marshal.ReadInt64(data, 0);
                    var skip = Marshal.ReadInt32(data, 8);
                    var plen = Marshal.ReadInt32(data, 12 + skip);
                    if (skip is < 0 or > 32 || plen is < 0 or > 32
                        || userLength < 24 + skip + plen) break;
                    var loopback = IsLoopback(data + 16 + skip, plen);
                    var pid = Marshal.ReadInt32(data, 20 + skip + plen);
                    lock (_lock) _tcbPid[tcb] = loopback ? -1 : pid;
                    break;
                }
                case UdpSend or UdpDeliver when userLength >= 28:
                {
                    long size = (uint)Marshal.ReadInt32(data, 12);
                    var skip = Marshal.ReadInt32(data, 16);
                    var plen = Marshal.ReadInt32(data, 20 + skip);
                    if (skip is < 0 or > 32 || plen is < 0 or > 32
                        || userLength < 28 + skip + plen) break;
                    // Loopback UDP is skipped entirely. Delivered datagrams count as download and
                    // sent datagrams as upload.
                    if (IsLoopback(data + 24 + skip, plen)) break;
                    var pid = Marshal.ReadInt32(data, 24 + skip + plen);
                    Add(pid, id == UdpDeliver ? size : 0, id == UdpSend ? size : 0);
                    break;
                }
            }
        }
        catch { }
    }

    private void AddTcp(long tcb, long down, long up)
    {
        // Zero-byte events return before taking the lock.
        if (down + up == 0) return;
        int pid;
        lock (_lock)
            if (!_tcbPid.TryGetValue(tcb, out pid))
            {
                Unattributed += down + up;
                return;
            }
        // Drops loopback (-1) and process ID 0.
        if (pid > 0) Add(pid, down, up);
    }

    private void Add(int pid, long down, long up)
    {
        lock (_lock)
        {
            // A missing process ID yields the default (0, 0) tuple, so the first event simply
            // stores its own sizes.
            _bytes.TryGetValue(pid, out var v);
            _bytes[pid] = (v.Down + down, v.Up + up);
        }
    }

    /// <summary>True for IPv4 127.x.x.x, IPv4-mapped IPv6 127.x.x.x and the IPv6 loopback ::1.</summary>
    private static bool IsLoopback(IntPtr sa, int len)
    {
        // Family 2 is AF_INET, where the first address byte sits at offset 4. Family 23 is the
        // Windows AF_INET6, whose 16-byte address starts at offset 8 and needs len of at least 24.
        if (len < 8) return false;
        var family = Marshal.ReadInt16(sa, 0);
        if (family == 2) return Marshal.ReadByte(sa, 4) == 127;
        if (family != 23 || len < 24) return false;
        var addr = sa + 8;
        var zero = true;
        for (var i = 0; i < 10; i++) if (Marshal.ReadByte(addr, i) != 0) { zero = false; break; }
        if (!zero) return false;
        var m10 = Marshal.ReadByte(addr, 10);
        var m11 = Marshal.ReadByte(addr, 11);
        if (m10 == 0xFF && m11 == 0xFF) return Marshal.ReadByte(addr, 12) == 127; // IPv4-mapped
        return m10 == 0 && m11 == 0
               && Marshal.ReadByte(addr, 12) == 0 && Marshal.ReadByte(addr, 13) == 0
               && Marshal.ReadByte(addr, 14) == 0 && Marshal.ReadByte(addr, 15) == 1; // ::1
    }

    private static IntPtr NewProperties()
    {
        var buffer = Marshal.AllocHGlobal(PropsSize);
        for (var i = 0; i < PropsSize; i++) Marshal.WriteByte(buffer, i, 0);
        // The first field holds the total buffer size, 1144 bytes, so the logger name fits in the
        // 1024 bytes after the 120-byte header.
        Marshal.WriteInt32(buffer, 0, PropsSize);
        Marshal.WriteInt32(buffer, 40, 0x00000001); // EVENT_TRACE_REAL_TIME_MODE
        Marshal.WriteInt32(buffer, 44, 0x00020000); // EVENT_TRACE_NO_PER_PROCESSOR_BUFFERING
        Marshal.WriteInt32(buffer, 48, 64);         // MinimumBuffers
        Marshal.WriteInt32(buffer, 64, 256);        // MaximumBuffers
        Marshal.WriteInt32(buffer, 68, 1);          // FlushTimer
        Marshal.WriteInt32(buffer, 116, 120);       // LoggerNameOffset
        return buffer;
    }

    private int StartSession()
    {
        var buffer = NewProperties();
        try
        {
            var code = StartTraceW(out _session, SessionName, buffer);
            // Error 183 (already exists) means a session with this name is still running. It is
            // stopped and the start is retried with a freshly zeroed properties buffer.
            if (code == 183)
            {
                StopSession();
                Marshal.FreeHGlobal(buffer);
                buffer = NewProperties();
                code = StartTraceW(out _session, SessionName, buffer);
            }

            return code;
        }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    private int EnableProvider()
    {
        // A 4-byte header plus 2 bytes per ID. With the eight IDs in Wanted, that is 20 bytes.
        var size = 4 + 2 * Wanted.Length;
        var filter = Marshal.AllocHGlobal(size);
        var descriptor = Marshal.AllocHGlobal(16);
        var parameters = Marshal.AllocHGlobal(48);
        try
        {
            // Builds an event-ID filter that lets only the IDs in Wanted through, describes it in
            // a descriptor, and attaches that descriptor to version-2 enable parameters.
            Marshal.WriteByte(filter, 0, 1);
            Marshal.WriteByte(filter, 1, 0);
            Marshal.WriteInt16(filter, 2, (short)Wanted.Length);
            for (var i = 0; i < Wanted.Length; i++) Marshal.WriteInt16(filter, 4 + 2 * i, (short)Wanted[i]);
            Marshal.WriteInt64(descriptor, 0, filter.ToInt64());
            Marshal.WriteInt32(descriptor, 8, size);
            Marshal.WriteInt32(descriptor, 12, unchecked((int)0x80000200)); // EVENT_FILTER_TYPE_EVENT_ID
            for (var i = 0; i < 48; i++) Marshal.WriteByte(parameters, i, 0);
            Marshal.WriteInt32(parameters, 0, 2);
            Marshal.WriteIntPtr(parameters, 32, descriptor);
            Marshal.WriteInt32(parameters, 40, 1);
            const ulong match = 0x700000000UL;
            var code = EnableTraceEx2(_session, ref Tcpip, 1, 4, match, 0, 0, parameters);
            // If the filter is rejected as unsupported (0x32) or invalid (0x57), the provider is
            // enabled unfiltered. OnEvent's switch still ignores every other ID.
            if (code == 0x32 || code == 0x57)
                code = EnableTraceEx2(_session, ref Tcpip, 1, 4, match, 0, 0, IntPtr.Zero);
            // Control code 2 asks the provider to capture its current state. Its result is not
            // checked.
            if (code == 0) EnableTraceEx2(_session, ref Tcpip, 2, 4, match, 0, 0, IntPtr.Zero);
            return code;
        }
        finally
        {
            Marshal.FreeHGlobal(filter); Marshal.FreeHGlobal(descriptor); Marshal.FreeHGlobal(parameters);
        }
    }

    private static void StopSession()
    {
        var buffer = NewProperties();
        // Control code 1 stops the session by name. A handle of 0 works here, which lets it also
        // stop a session left over from another run.
        try { ControlTraceW(0, SessionName, buffer, 1); }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    #region ETW native
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void EventRecordCallback(IntPtr record);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int StartTraceW(out ulong handle, string name, IntPtr props);
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int ControlTraceW(ulong handle, string name, IntPtr props, int code);
    [DllImport("advapi32.dll")]
    private static extern int EnableTraceEx2(ulong handle, ref Guid provider, int control, byte level,
        ulong any, ulong all, int timeout, IntPtr param);
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern ulong OpenTraceW(IntPtr logfile);
    [DllImport("advapi32.dll")]
    private static extern int ProcessTrace(ulong[] handles, int count, IntPtr start, IntPtr end);
    [DllImport("advapi32.dll")]
    private static extern int CloseTrace(ulong handle);

    private const int PropsSize = 120 + 1024;
    private const int LogfileSize = 448;
    #endregion

    public void Dispose() => Stop();
}
