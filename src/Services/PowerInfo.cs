using System.Runtime.InteropServices;

namespace Lorvavo.Services;

/// <summary>
/// Stanje napajanja: da li je laptop (ima sistemsku bateriju), da li radi na bateriji, ušteda
/// baterije i režim napajanja (power mode overlay iz Windows podešavanja).
/// </summary>
public sealed class PowerInfo
{
    /// <summary>Overlay „Najbolja energetska efikasnost” (Best power efficiency).</summary>
    public static readonly Guid BestEfficiency = new("961cc777-2547-4f9d-8174-7d86181b8a7a");

    [StructLayout(LayoutKind.Sequential)]
    private struct SYSTEM_POWER_STATUS
    {
        public byte ACLineStatus;        // 0 = na bateriji, 1 = na struji, 255 = nepoznato
        public byte BatteryFlag;         // 128 = nema sistemske baterije, 255 = nepoznato
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;    // 1 = ušteda baterije je uključena
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

    /// <summary>
    /// Not in the SDK headers, but exported by powrprof.dll since Windows 10 1709; older systems
    /// throw EntryPointNotFoundException, which Get catches.
    /// </summary>
    [DllImport("powrprof.dll")]
    private static extern uint PowerGetEffectiveOverlayScheme(out Guid overlay);

    public bool IsLaptop { get; init; }
    public bool OnBattery { get; init; }
    public bool BatterySaver { get; init; }
    /// <summary>Guid.Empty kad Windows ne kaže (ili je izabran podrazumevani „Balanced” režim).</summary>
    public Guid Overlay { get; init; }

    /// <summary>Čita trenutno stanje. Nikad ne baca: šta ne može da se pročita ostaje false / Guid.Empty.</summary>
    public static PowerInfo Get()
    {
        bool laptop = false, onBattery = false, saver = false;
        var overlay = Guid.Empty;
        try
        {
            if (GetSystemPowerStatus(out var s))
            {
                laptop = s.BatteryFlag != 128 && s.BatteryFlag != 255;
                onBattery = s.ACLineStatus == 0;
                saver = s.SystemStatusFlag == 1;
            }
        }
        catch { }
        try
        {
            if (PowerGetEffectiveOverlayScheme(out var g) == 0) overlay = g;
        }
        catch { }
        return new PowerInfo { IsLaptop = laptop, OnBattery = onBattery, BatterySaver = saver, Overlay = overlay };
    }
}
