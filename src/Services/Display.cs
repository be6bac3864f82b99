using System.Runtime.InteropServices;

namespace Lorvavo.Services;

/// <summary>Jedan aktivan ekran: trenutni i najveći mogući Hz na trenutnoj rezoluciji.</summary>
public sealed class DisplayInfo
{
    /// <summary>GDI naziv uređaja (\\.\DISPLAY1) — po njemu SetRefresh ponovo nalazi ekran.</summary>
    public string DeviceName { get; init; } = "";
    /// <summary>Naziv grafičke na koju je ekran priključen (isti kao GpuInfo.Name).</summary>
    public string Adapter { get; init; } = "";
    public bool Primary { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public int Hz { get; init; }
    /// <summary>Najveći Hz koji drajver nudi za trenutnu rezoluciju.</summary>
    public int MaxHz { get; init; }
}

/// <summary>
/// Ekrani preko EnumDisplayDevices/EnumDisplaySettings i promena brzine osvežavanja preko
/// ChangeDisplaySettingsEx.
/// </summary>
public static class Display
{
    /// <summary>DEVMODEW in its display form: 220 bytes, field order as in wingdi.h.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DEVMODE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettings(string device, int mode, ref DEVMODE dm);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ChangeDisplaySettingsEx(string device, ref DEVMODE dm, nint hwnd, uint flags, nint lParam);

    private const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;
    private const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4;
    private const int ENUM_CURRENT_SETTINGS = -1;
    private const int DM_PELSWIDTH = 0x80000, DM_PELSHEIGHT = 0x100000, DM_DISPLAYFREQUENCY = 0x400000;
    private const uint CDS_UPDATEREGISTRY = 0x1, CDS_TEST = 0x2;
    private const int DISP_CHANGE_SUCCESSFUL = 0;

    private static DEVMODE NewMode() => new() { dmSize = (short)Marshal.SizeOf<DEVMODE>() };

    /// <summary>
    /// Ekrani priključeni na radnu površinu, redom kojim ih Windows nabraja (stabilan redosled, po
    /// njemu su Id-jevi u SystemCheck-u). 0 i 1 Hz znače „podrazumevano za hardver” i ne broje se
    /// kao ponuđena brzina.
    /// </summary>
    public static List<DisplayInfo> Active()
    {
        var list = new List<DisplayInfo>();
        var dd = new ColorTuning.DISPLAY_DEVICE { cb = Marshal.SizeOf<ColorTuning.DISPLAY_DEVICE>() };
        for (uint i = 0; ColorTuning.EnumDisplayDevices(null, i, ref dd, 0); i++)
        {
            if ((dd.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0)
            {
                var cur = NewMode();
                if (EnumDisplaySettings(dd.DeviceName, ENUM_CURRENT_SETTINGS, ref cur))
                {
                    // The highest frequency among the modes at the current resolution; never below
                    // the current one.
                    int max = cur.dmDisplayFrequency;
                    var m = NewMode();
                    for (int n = 0; EnumDisplaySettings(dd.DeviceName, n, ref m); n++)
                    {
                        if (m.dmPelsWidth == cur.dmPelsWidth && m.dmPelsHeight == cur.dmPelsHeight && m.dmDisplayFrequency > 1)
                            max = Math.Max(max, m.dmDisplayFrequency);
                        m = NewMode();
                    }
                    list.Add(new DisplayInfo
                    {
                        DeviceName = dd.DeviceName,
                        Adapter = (dd.DeviceString ?? "").Trim(),
                        Primary = (dd.StateFlags & DISPLAY_DEVICE_PRIMARY_DEVICE) != 0,
                        Width = cur.dmPelsWidth,
                        Height = cur.dmPelsHeight,
                        Hz = cur.dmDisplayFrequency,
                        MaxHz = max
                    });
                }
            }
            // cb must hold the struct size before every call.
            dd.cb = Marshal.SizeOf<ColorTuning.DISPLAY_DEVICE>();
        }
        return list;
    }

    /// <summary>
    /// Prebacuje ekran na <paramref name="hz"/> na trenutnoj rezoluciji i trajno (u registry)
    /// pamti izbor. Prvo pita drajver (CDS_TEST), pa tek onda menja. Vraća i „Vrati” koji ekran
    /// vraća na Hz od pre promene; kad je <paramref name="restoring"/> true, ovo je samo to
    /// vraćanje, pa nema novog „Vrati”.
    /// </summary>
    public static (bool Ok, string Message, Func<(bool Ok, string)>? Undo) SetRefresh(DisplayInfo d, int hz, bool restoring)
    {
        var dm = NewMode();
        if (!EnumDisplaySettings(d.DeviceName, ENUM_CURRENT_SETTINGS, ref dm))
            return (false, Loc.T("Ekran nije pronađen."), null);

        int before = dm.dmDisplayFrequency;
        dm.dmDisplayFrequency = hz;
        dm.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;

        int code = ChangeDisplaySettingsEx(d.DeviceName, ref dm, 0, CDS_TEST, 0);
        if (code != DISP_CHANGE_SUCCESSFUL)
            return (false, Loc.T("Drajver ne prihvata {0} Hz za ovu rezoluciju (kod {1}).", hz, code), null);

        code = ChangeDisplaySettingsEx(d.DeviceName, ref dm, 0, CDS_UPDATEREGISTRY, 0);
        if (code != DISP_CHANGE_SUCCESSFUL)
            return (false, Loc.T("Windows nije promenio brzinu osvežavanja (kod {0}).", code), null);

        AppServices.Log.Success(Loc.T("Provera sistema"), Loc.T("{0}: {1} Hz → {2} Hz", d.DeviceName, before, hz));
        if (restoring) return (true, Loc.T("Vraćeno na {0} Hz", hz), null);
        return (true, Loc.T("Ekran sada radi na {0} Hz", hz), () =>
        {
            var (ok, msg, _) = SetRefresh(d, before, true);
            return (ok, msg);
        });
    }
}
