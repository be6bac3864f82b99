/*
 * Reads GPU temperature, core clock and hot-spot temperature through vendor driver libraries
 * loaded at run time. The constructor tries an AMD ADL reader first and an NVIDIA NVML reader
 * second, keeping the first one whose TryCreate returns non-null and logging a warning for any
 * that throws. Sample forwards to that reader through the private IGpuReader interface. It returns
 * a sample with all fields null when there is no reader or the read throws. Both readers pass each
 * value through Plausible, so a missing, failed or out-of-range reading becomes null rather than a
 * number. Dispose releases the chosen reader's native resources.
 */
using System.Runtime.InteropServices;

namespace Lorvavo.Services;

/// <summary>
/// Očitavanje senzora grafičke: temperatura, takt jezgra i hot-spot (null kad senzor nije dostupan).
/// </summary>
/// <remarks>
/// AMD: ADL (QueryPMLogData). NVIDIA: NVML.
/// </remarks>
public readonly record struct GpuSensorSample(double? TempC, double? ClockMhz, double? HotspotC);

public sealed class GpuVendorSensors : IDisposable
{
    /// <summary>
    /// Set at most once, by the constructor; null means no vendor library produced a reader, which
    /// Available reports.
    /// </summary>
    private readonly IGpuReader? _reader;

    public string GpuName { get; }
    /// <summary>
    /// Stays empty unless a reader was created; then it holds that reader's label.
    /// </summary>
    public string Source { get; } = "";

    public GpuVendorSensors()
    {
        GpuName = HardwareInfo.GpuName;

        // Probamo svakog proizvođača jednom na samom startu. Ako nijedan ne uspe, `Available` je false.
        Func<IGpuReader?>[] candidates = { () => AdlReader.TryCreate(GpuName), NvmlReader.TryCreate };
        // Order matters: when both libraries load and find a device, AMD wins because the loop
        // breaks on the first non-null reader.
        foreach (var create in candidates)
        {
            try
            {
                var reader = create();
                if (reader == null) continue;
                _reader = reader;
                Source = reader.Source;
                break;
            }
            catch (Exception ex)
            {
                // A throwing candidate is only logged, and the loop moves on to the next vendor.
                AppServices.Log?.Warn("Overlay", Loc.T("Senzor grafičke nije dostupan: ") + ex.Message);
            }
        }
    }

    public bool Available => _reader != null;

    public GpuSensorSample Sample()
    {
        // default of this record struct has all three fields null, the same as every sensor being
        // unavailable.
        if (_reader == null) return default;
        try { return _reader.Read(); }
        catch { return default; }
    }

    public void Dispose() => _reader?.Dispose();

    /// <summary>
    /// Returns null for null input or anything outside [min, max]; e.g. a clock of 0 with min 1
    /// becomes null, while 1850 with max 6000 passes unchanged.
    /// </summary>
    private static double? Plausible(double? v, double min, double max)
        => v is { } x && x >= min && x <= max ? x : null;

    // ---- AMD ADL (`atiadlxx.dll`) — bez SDK-a, samo `NativeLibrary.TryLoad`. ----
    // ADLPMLogDataOutput: `size` (4 B), zatim 256 senzora po 8 B (`supported`, `value`).
    private sealed class AdlReader : IGpuReader
    {
        private const int AdapterInfoSize = 1572;   // sizeof(ADLAdapterInfo)
        private const int MaxSensors = 256;         // ADL_PMLOG_MAX_SENSORS
        private const int SensorGfxClk = 1;         // GPU core takt — ADL_PMLOG_CLK_GFXCLK
        private const int SensorTempEdge = 8;       // GPU die — ADL_PMLOG_TEMPERATURE_EDGE
        private const int SensorTempHotspot = 27;   // "Hot Spot" — ADL_PMLOG_TEMPERATURE_HOTSPOT
        private const int SensorTempGfx = 28;       // "GPU" — ADL_PMLOG_TEMPERATURE_GFX

        private nint _ctx;
        private readonly int _adapter;
        /// <summary>
        /// One buffer of 4 + 256 * 8 = 2052 bytes, allocated with the reader, reused by every Read
        /// and freed in Dispose.
        /// </summary>
        private readonly nint _buffer = Marshal.AllocHGlobal(4 + MaxSensors * 8);

        private delegate nint MallocCallback(int size);
        /// <summary>
        /// Kept in a static field so the delegate handed to ADL stays reachable for the process
        /// lifetime and cannot be collected while native code holds it.
        /// </summary>
        private static readonly MallocCallback Malloc = size => Marshal.AllocHGlobal(size);

        [DllImport("atiadlxx.dll")] private static extern int ADL2_Main_Control_Create(MallocCallback cb, int enumConnected, out nint ctx);
        [DllImport("atiadlxx.dll")] private static extern int ADL2_Main_Control_Destroy(nint ctx);
        [DllImport("atiadlxx.dll")] private static extern int ADL2_Adapter_NumberOfAdapters_Get(nint ctx, out int count);
        [DllImport("atiadlxx.dll")] private static extern int ADL2_Adapter_AdapterInfo_Get(nint ctx, nint info, int size);
        [DllImport("atiadlxx.dll")] private static extern int ADL2_Adapter_Active_Get(nint ctx, int index, out int status);
        [DllImport("atiadlxx.dll")] private static extern int ADL2_New_QueryPMLogData_Get(nint ctx, int index, nint output);

        public string Source => "AMD ADL";

        private AdlReader(nint ctx, int adapter) { _ctx = ctx; _adapter = adapter; }

        /// <summary>
        /// Prvi aktivan adapter čiji PM log ima senzor temperature; prednost ima adapter
        /// čije ime odgovara traženom.
        /// </summary>
        public static IGpuReader? TryCreate(string? preferredName)
        {
            // The load only probes for the DLL's presence; the handle is freed at once, and the
            // DllImport calls load the library on their own.
            if (!NativeLibrary.TryLoad("atiadlxx.dll", out var probe)) return null;
            NativeLibrary.Free(probe);

            if (ADL2_Main_Control_Create(Malloc, 1, out var ctx) != 0) return null;

            ADL2_Adapter_NumberOfAdapters_Get(ctx, out int count);
            int best = -1;
            if (count > 0)
            {
                // One block holds count entries of 1572 bytes each; for 3 adapters that is 4716
                // bytes.
                var infos = Marshal.AllocHGlobal(AdapterInfoSize * count);
                try
                {
                    // Each entry's leading iSize field is filled in before the call, and the total
                    // passed matches the allocated block.
                    for (int i = 0; i < count; i++) Marshal.WriteInt32(infos + i * AdapterInfoSize, AdapterInfoSize); // iSize
                    if (ADL2_Adapter_AdapterInfo_Get(ctx, infos, AdapterInfoSize * count) == 0)
                    {
                        int firstWithSensor = -1;
                        for (int k = 0; k < count; k++)
                        {
                            // ADLAdapterInfo: iSize(4) iAdapterIndex(4) strUDID(256) iBusNumber/iDeviceNumber/iFunctionNumber/iVendorID(16) strAdapterName(256)…
                            var info = infos + k * AdapterInfoSize;
                            int adapterIndex = Marshal.ReadInt32(info, 4);
                            // The name starts at 4 + 4 + 256 + 16 = 280 bytes, past iSize,
                            // iAdapterIndex, strUDID and the four int fields.
                            string name = Marshal.PtrToStringAnsi(info + 280) ?? "";

                            // Inactive adapters and ones whose status query fails are skipped
                            // before the PM log probe.
                            if (ADL2_Adapter_Active_Get(ctx, adapterIndex, out int isActive) != 0 || isActive == 0) continue;
                            if (!HasTemperature(ctx, adapterIndex)) continue;

                            if (firstWithSensor < 0) firstWithSensor = adapterIndex;
                            // A trimmed, case-insensitive name match ends the search at once;
                            // otherwise the first active adapter with a temperature sensor is kept
                            // as the fallback.
                            if (preferredName != null && name.Trim().Equals(preferredName.Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                best = adapterIndex;
                                break;
                            }
                        }
                        if (best < 0) best = firstWithSensor;
                    }
                }
                // A native call that throws (an older driver without the PM log entry point) would
                // otherwise leave the context for the process lifetime.
                catch { ADL2_Main_Control_Destroy(ctx); throw; }
                finally { Marshal.FreeHGlobal(infos); }
            }

            // Also reached when the adapter count is zero or AdapterInfo_Get fails, so the context
            // is destroyed whenever no reader takes ownership of it.
            if (best < 0) { ADL2_Main_Control_Destroy(ctx); return null; }
            // From here the AdlReader owns ctx and destroys it in Dispose.
            return new AdlReader(ctx, best);
        }

        /// <summary>
        /// Da li PM log adaptera podržava senzor temperature (edge ili GFX).
        /// </summary>
        private static bool HasTemperature(nint ctx, int index)
        {
            var buf = Marshal.AllocHGlobal(4 + MaxSensors * 8);
            try
            {
                Marshal.WriteInt32(buf, 4 + MaxSensors * 8); // size
                var r = ADL2_New_QueryPMLogData_Get(ctx, index, buf);
                if (r != 0) return false;
                // Hot-spot support is not required; an adapter qualifies with either temperature
                // sensor.
                return Supported(buf, SensorTempEdge) || Supported(buf, SensorTempGfx);
            }
            finally { Marshal.FreeHGlobal(buf); }
        }

        /// <summary>
        /// Sensor entries follow the 4-byte size field at 8 bytes each; e.g. sensor 8's supported
        /// flag sits at 4 + 64 = 68 and its value at 72.
        /// </summary>
        private static bool Supported(nint buf, int sensor)
            => Marshal.ReadInt32(buf, 4 + sensor * 8) != 0; // sensors[sensor].supported

        private static double? Value(nint buf, int sensor)
            => Supported(buf, sensor) ? Marshal.ReadInt32(buf, 8 + sensor * 8) : null; // sensors[sensor].value

        public GpuSensorSample Read()
        {
            Marshal.WriteInt32(_buffer, 4 + MaxSensors * 8); // obavezno pre svakog Get poziva
            var r = ADL2_New_QueryPMLogData_Get(_ctx, _adapter, _buffer);
            // A failed query yields the all-null sample rather than values left over in the buffer
            // from the previous read.
            if (r != 0) return default;

            // Edge temperature is preferred; the GFX sensor is used only when edge is unsupported.
            double? temp = Value(_buffer, SensorTempEdge) ?? Value(_buffer, SensorTempGfx);
            return new GpuSensorSample(
                Plausible(temp, 1, 130),
                Plausible(Value(_buffer, SensorGfxClk), 1, 6000),
                Plausible(Value(_buffer, SensorTempHotspot), 1, 150));
        }

        public void Dispose()
        {
            if (_ctx != 0) ADL2_Main_Control_Destroy(_ctx);
            _ctx = 0;
            Marshal.FreeHGlobal(_buffer);
        }
    }

    // ---- NVIDIA NVML (`nvml.dll`) — javan C ABI, bez SDK-a. ----
    // `nvmlTemperatureSensors_t = 0` (NVML_TEMPERATURE_GPU), `nvmlClockType_t = 0` (NVML_CLOCK_GRAPHICS).

    private sealed class NvmlReader : IGpuReader
    {
        private readonly nint _device;

        [DllImport("nvml.dll")] private static extern int nvmlInit_v2();
        [DllImport("nvml.dll")] private static extern int nvmlShutdown();
        [DllImport("nvml.dll")] private static extern int nvmlDeviceGetHandleByIndex_v2(uint index, out nint device);
        [DllImport("nvml.dll")] private static extern int nvmlDeviceGetTemperature(nint device, int sensor, out uint temp);
        [DllImport("nvml.dll")] private static extern int nvmlDeviceGetClockInfo(nint device, int type, out uint clock);

        public string Source => "NVIDIA NVML";

        private NvmlReader(nint device) => _device = device;

        public static IGpuReader? TryCreate()
        {
            if (!NativeLibrary.TryLoad("nvml.dll", out var probe)) return null;
            NativeLibrary.Free(probe);

            if (nvmlInit_v2() != 0) return null;
            // Only device index 0 is read. A failed handle lookup undoes the successful
            // nvmlInit_v2 before returning null.
            if (nvmlDeviceGetHandleByIndex_v2(0, out var device) != 0) { nvmlShutdown(); return null; }
            return new NvmlReader(device);
        }

        public GpuSensorSample Read()
        {
            // Povratni kod != 0 (`NVML_SUCCESS`) daje null umesto vrednosti, kao u AMD grani.
            double? temp  = nvmlDeviceGetTemperature(_device, 0, out var t) == 0 ? t : null;
            double? clock = nvmlDeviceGetClockInfo(_device, 0, out var c) == 0 ? c : null;
            // Hot-spot is always null on this path, since no NVML call reads it.
            return new GpuSensorSample(Plausible(temp, 1, 130), Plausible(clock, 1, 6000), null);
        }

        /// <summary>
        /// Balances the nvmlInit_v2 done in TryCreate.
        /// </summary>
        public void Dispose() => nvmlShutdown();
    }

    /// <summary>
    /// Common contract for both vendors: TryCreate builds it, Read returns one sample, Dispose
    /// releases native resources.
    /// </summary>
    private interface IGpuReader : IDisposable
    {
        string Source { get; }
        GpuSensorSample Read();
    }
}
