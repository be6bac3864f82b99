/*
 * Adjusts the colors of each desktop-attached display: GDI gamma ramps carry temperature,
 * brightness, contrast, gamma and blue light, and a full-screen Magnification color matrix carries
 * saturation. Before its first change to a display, Apply records that display's original ramp in
 * _original and in a JSON backup file. It then builds the new ramp on top of that original and
 * falls back to weaker blends when Windows rejects it. Reset writes the originals back and drops
 * the backup only when every present display accepted them. RecoverIfNeeded replays a leftover
 * backup at startup.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>
/// Podešavanje boja ekrana: temperatura, jačina svetla, kontrast, gama i plavo svetlo idu kroz
/// gama rampu (GDI), a zasićenost kroz matricu boja Magnification API-ja.
/// </summary>
public sealed class ColorTuning
{
    #region GDI (preko P/Invoke — nema dodatnog paketa za referencu)

    /// <summary>
    /// Native layout for EnumDisplayDevices; the fixed string sizes must match the native
    /// structure, and cb must hold its marshaled size before each call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern bool EnumDisplayDevices(string? device, uint index, ref DISPLAY_DEVICE dd, uint flags);

    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateDC(string driver, string device, string? output, IntPtr init);
    [DllImport("gdi32.dll")] private static extern bool DeleteDC(IntPtr dc);
    [DllImport("gdi32.dll")] private static extern bool GetDeviceGammaRamp(IntPtr dc, ushort[] ramp);
    [DllImport("gdi32.dll")] private static extern bool SetDeviceGammaRamp(IntPtr dc, ushort[] ramp);

    [DllImport("Magnification.dll")] private static extern bool MagInitialize();
    [DllImport("Magnification.dll")] private static extern bool MagUninitialize();
    [DllImport("Magnification.dll")] private static extern bool MagSetFullscreenColorEffect(float[] matrix);

    #endregion

    /// <summary>
    /// Lets RecoverIfNeeded undo the tuning on the next start if this session ends without
    /// restoring the screen.
    /// </summary>
    private readonly string _backupFile = Path.Combine(AppServices.DataDir, "display-gamma-backup.json");
    /// <summary>
    /// Keyed by device name. Entries are added only for displays not yet recorded, so a later Apply
    /// never stores an already tuned ramp as the original. Null means nothing is waiting to be
    /// restored.
    /// </summary>
    private Dictionary<string, ushort[]>? _original;  // uređaj → originalna rampa
    /// <summary>
    /// True between a successful MagInitialize and ClearSaturation, so initialization happens once
    /// per active filter.
    /// </summary>
    private bool _magActive;

    public ColorValues? Applied { get; private set; }
    public string? AppliedName { get; private set; }
    public event Action? Changed;

    /// <summary>Ako prethodna sesija nije vratila sliku, sačuvane originalne rampe se vraćaju.</summary>
    public void RecoverIfNeeded()
    {
        try
        {
            // No backup means there is nothing left to undo.
            if (!File.Exists(_backupFile)) return;
            var saved = JsonSerializer.Deserialize<Dictionary<string, ushort[]>>(File.ReadAllText(_backupFile));
            if (saved is not null)
            {
                var present = DisplayDevices();
                bool allBack = true;
                // Only displays still attached are restored. A missing one does not count as a
                // failure, so its entry is lost when the file is deleted.
                foreach (var (k, ramp) in saved)
                    if (present.Contains(k))
                        allBack &= SetRamp(k, ramp);

                if (!allBack)
                {
                    // Keeping the saved ramps lets a later Reset retry, and the kept file lets the
                    // next start retry too.
                    _original = saved;
                    AppServices.Log.Warn(Loc.T("Color Settings"), Loc.T("Vraćanje slike nije potpuno uspelo — isključi/uključi ekran ili restartuj računar."));
                    return;  // backup fajl ostavlja se za novi pokušaj
                }

                AppServices.Log.Warn(Loc.T("Color Settings"), Loc.T("Slika ekrana je vraćena na original (prethodno pokretanje nije zatvoreno normalno)."));
            }
            // Also reached when the JSON deserializes to null.
            File.Delete(_backupFile);
        }
        catch (Exception ex) { AppServices.Log.Error(Loc.T("Color Settings"), ex.Message); }
    }

    public (bool ok, string message) Apply(ColorValues v, string name)
    {
        // A profile that changes nothing is handled as a reset, which restores the original ramps
        // and removes the saturation filter.
        if (v.IsDefault) return Reset(Loc.T("profil „{0}” ne menja sliku", name));

        var msgs = new List<string>();
        var devices = DisplayDevices();
        if (devices.Count == 0) return (false, Loc.T("Nije pronađen nijedan ekran."));

        // A failed recovery leaves its saved ramps here, so they are not re-read from an already
        // tuned screen.
        _original ??= [];

        // Originalne rampe se pamte pre prve promene.
        bool persist = false;
        foreach (var dev in devices.Where(d => !_original.ContainsKey(d)))
        {
            var ramp = GetRamp(dev);
            if (ramp is not null) { _original[dev] = ramp; persist = true; }
        }
        // The backup is rewritten only when a new original was captured. A failed write is ignored
        // and only costs crash recovery.
        if (persist)
        {
            try { File.WriteAllText(_backupFile, JsonSerializer.Serialize(_original)); }
            catch { }
        }

        int ramped = 0;
        // The weakest strength any display needed; it is reported once so the user knows the
        // profile was scaled down.
        double used = 1.0;
        foreach (var dev in devices)
        {
            var orig = _original.GetValueOrDefault(dev);
            // With no known original (orig null), BuildRamp maps values straight onto 0–65535.
            var ramp = BuildRamp(v, orig);

            // When only saturation changes, each display gets its original ramp back so earlier
            // ramp tuning does not linger.
            if (!v.NeedsRamp)
            {
                if (orig is not null) SetRamp(dev, orig);
                continue;
            }

            // Ako Windows odbije rampu, pokušava se sa slabijom jačinom.
            var strengths = new double[] { 1.0, 0.85, 0.7, 0.55, 0.4 };
            bool ok = false;
            foreach (var s in strengths)
            {
                var r = s >= 1.0 ? ramp : Blend(orig, ramp, s);
                if (SetRamp(dev, r)) { ok = true; used = Math.Min(used, s); break; }
            }
            if (ok) ramped++;
            else msgs.Add(Loc.T("{0}: Windows ili drajver je odbio promenu (moguće u HDR režimu ili sa preširokim vrednostima)", dev));
        }
        // With no ramp needed, every display counts as handled for the success message.
        if (!v.NeedsRamp) ramped = devices.Count;
        if (used < 1.0) msgs.Add(Loc.T("Windows dozvoljava samo ograničen opseg promene, pa je profil primenjen sa {0:0}% jačine.", used * 100));

        bool sat = false;
        if (v.NeedsMatrix)
        {
            sat = SetSaturation(v.Saturation / 100.0);
            if (!sat) msgs.Add(Loc.T("Zasićenost: Windows nije prihvatio filter boja."));
        }
        else ClearSaturation();

        bool appliedSomething = ramped > 0 || sat;
        // Only a ramp profile that reached no display and set no saturation filter is rolled back,
        // and Reset clears any partial state before the failure is returned.
        if (v.NeedsRamp && !appliedSomething)
        {
            Reset();
            string fail = Loc.T("Profil „{0}” nije primenjen.", name) + " " + string.Join(" ", msgs);
            AppServices.Log.Warn(Loc.T("Color Settings"), fail);
            return (false, fail);
        }

        // A copy is stored so later edits to the caller's values do not change what is reported as
        // applied.
        Applied = v.Clone();
        AppliedName = name;
        Changed?.Invoke();

        string result = ramped > 0
            ? Loc.T("Primenjeno: {0} (ekrana: {1}).", name, ramped)
            : Loc.T("Profil „{0}” nije primenjen.", name);
        if (msgs.Count > 0) result += " " + string.Join(" ", msgs);
        AppServices.Log.Write(msgs.Count == 0 ? LogLevel.Success : LogLevel.Warning, Loc.T("Color Settings"), result);
        // ok is true only if some display took a ramp and no warning was collected, so a weakened
        // or partly rejected profile returns false along with its message.
        return (ramped > 0 && msgs.Count == 0, result);
    }

    public (bool ok, string message) Reset(string? why = null)
    {
        ClearSaturation();
        bool back = true;
        if (_original is not null)
        {
            var present = DisplayDevices();
            foreach (var (dev, ramp) in _original)
                if (present.Contains(dev)) back &= SetRamp(dev, ramp);
            // If any write fails, the originals and the backup file are kept so a later Reset or
            // the next start can try again.
            if (back) _original = null;
        }
        if (back && File.Exists(_backupFile)) { try { File.Delete(_backupFile); } catch { } }

        bool wasActive = Applied is not null;
        Applied = null; AppliedName = null;
        Changed?.Invoke();

        string msg = back ? Loc.T("Slika je vraćena na podrazumevanu.") : Loc.T("Vraćanje slike nije potpuno uspelo — isključi/uključi ekran ili restartuj računar.");
        if (why is not null) msg += " (" + why + ")";
        // Logs only when a profile was active or restoring failed, so resets of an untouched
        // screen stay out of the log.
        if (wasActive || !back) AppServices.Log.Write(back ? LogLevel.Info : LogLevel.Error, Loc.T("Color Settings"), msg);
        return (back, msg);
    }

    // ───────── izračunavanje ─────────

    public static (double r, double g, double b) WhitePoint(double kelvin)
    {
        // Approximates a light source's RGB color on a 0–255 scale, using separate formulas below
        // and above t = 66 and clamping each channel.
        static (double r, double g, double b) Rgb(double k)
        {
            double t = k / 100;
            double r = t <= 66 ? 255 : 329.698727446 * Math.Pow(t - 60, -0.1332047592);
            double g = t <= 66 ? 99.4708025861 * Math.Log(t) - 161.1195681661
                               : 288.1221695283 * Math.Pow(t - 60, -0.0755148492);
            double b = t >= 66 ? 255 : t <= 19 ? 0 : 138.5177312231 * Math.Log(t - 10) - 305.0447927307;
            return (Math.Clamp(r, 0, 255), Math.Clamp(g, 0, 255), Math.Clamp(b, 0, 255));
        }
        var w = Rgb(6500);
        // Input is limited to 1500–12000 K.
        var c = Rgb(Math.Clamp(kelvin, 1500, 12000));
        // Dividing by the 6500 K color makes 6500 K neutral, and scaling by the largest ratio
        // keeps every channel at or below 1. For example, 6500 K gives (1, 1, 1).
        double rr = c.r / w.r, gg = c.g / w.g, bb = c.b / w.b;
        double mx = Math.Max(rr, Math.Max(gg, bb));
        return (rr / mx, gg / mx, bb / mx);  // normalizovano na najjači kanal
    }

    /// <param name="baseRamp">Originalna rampa ekrana (ako postoji), preko koje se preslikava rezultat.</param>
    public static ushort[] BuildRamp(ColorValues v, ushort[]? baseRamp)
    {
        var wp = WhitePoint(v.Temperature);
        double blue = v.BlueLight / 100.0;
        // Blue-light reduction scales blue fully and green by a quarter; BlueLight 40 leaves green
        // at 0.9 and blue at 0.6 of the white point.
        var srgb = new[] { wp.r, wp.g * (1 - blue * 0.25), wp.b * (1 - blue) };

        // Contrast stretches values around mid-gray and brightness shifts the whole curve. With
        // Gamma 1, Contrast 20 and Brightness 0, an input of 0.75 becomes 0.8.
        double gain = 1 + v.Contrast / 100.0;
        double offset = v.Brightness / 100.0;
        double gamma = Math.Clamp(v.Gamma, 0.3, 3.0);

        // 256 red entries, then 256 green, then 256 blue, the layout SetDeviceGammaRamp takes.
        var ramp = new ushort[768];
        for (int ch = 0; ch < 3; ch++)
        {
            for (int i = 0; i < 256; i++)
            {
                double x = i / 255.0;
                // Gamma above 1 lifts the midtones; with Gamma 2 an input of 0.25 becomes 0.5.
                x = Math.Pow(x, 1 / gamma);
                x = (x - 0.5) * gain + 0.5 + offset;           // središte je 0,5, ne 1
                x = Math.Clamp(x, 0, 1) * srgb[ch];
                x = Math.Clamp(x, 0, 1);

                double ideal;
                // With a full original ramp, the result is read from it by linear interpolation,
                // so tuning sits on top of the existing curve. For example, x = 0.5 gives pos
                // 127.5, the average of entries 127 and 128.
                if (baseRamp is { Length: 768 })
                {
                    double pos = x * 255;
                    int lo = (int)Math.Floor(pos);
                    // Capped so that x = 1 reads entry 255 twice instead of running into the next
                    // channel.
                    int hi = Math.Min(255, lo + 1);
                    double fr = pos - lo;
                    ideal = baseRamp[ch * 256 + lo] * (1 - fr) + baseRamp[ch * 256 + hi] * fr;
                }
                else
                    ideal = x * 65535;
                ramp[ch * 256 + i] = (ushort)Math.Clamp(Math.Round(ideal), 0, 65535);
            }
            // Rampa mora biti neopadajuća.
            for (int i = 1; i < 256; i++)
                if (ramp[ch * 256 + i] < ramp[ch * 256 + i - 1]) ramp[ch * 256 + i] = ramp[ch * 256 + i - 1];
        }
        return ramp;
    }

    /// <summary>
    /// With no usable original, the identity ramp is assumed: entry i of each channel is i × 257,
    /// so 255 maps to 65535.
    /// </summary>
    private static ushort[] Blend(ushort[]? baseRamp, ushort[] target, double strength)
    {
        var r = new ushort[768];
        for (int i = 0; i < 768; i++)
        {
            double orig = baseRamp is { Length: 768 } ? baseRamp[i] : (i % 256) * 257.0;
            r[i] = (ushort)Math.Clamp(Math.Round(orig + (target[i] - orig) * strength), 0, 65535);
        }
        return r;
    }

    // ───────── zasićenost (mag matrica) ─────────

    private bool SetSaturation(double s)
    {
        // A missing Magnification library makes this report failure instead of throwing.
        try
        {
            if (!_magActive) { if (!MagInitialize()) return false; _magActive = true; }

            var w = new[] { 0.2126, 0.7152, 0.0722 };  // Rec709 luminosity
            // Row-major 5×5 matrix. Each input channel feeds every output by its luminance weight
            // times (1 − s), plus s on the diagonal, so s = 0 gives gray and s = 1 gives the
            // identity.
            var m = new float[25];
            for (int i = 0; i < 3; i++)
                for (int o = 0; o < 3; o++)
                    m[i * 5 + o] = (float)((1 - s) * w[i] + (i == o ? s : 0));
            // Entries 18 and 24 keep alpha and the constant term unchanged.
            m[18] = 1; m[24] = 1;
            return MagSetFullscreenColorEffect(m);
        }
        catch (DllNotFoundException) { return false; }
    }

    private void ClearSaturation()
    {
        if (!_magActive) return;
        try
        {
            var m = new float[25];
            // Indices 0, 6, 12, 18 and 24 form the diagonal, so this identity matrix removes the
            // effect before uninitializing.
            for (int i = 0; i < 5; i++) m[i * 6] = 1;
            MagSetFullscreenColorEffect(m);
            MagUninitialize();
        }
        catch { }
        // Cleared even if the calls threw, so the next SetSaturation initializes again.
        _magActive = false;
    }

    // ───────── GDI ─────────

    public static List<string> DisplayDevices()
    {
        var list = new List<string>();
        var dd = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
        // Enumerates by index until the call fails. The device names returned are also the keys of
        // _original and the backup.
        for (uint i = 0; EnumDisplayDevices(null, i, ref dd, 0); i++)
        {
            if ((dd.StateFlags & 0x1) != 0)   // ATTACHED_TO_DESKTOP
                list.Add(dd.DeviceName);
            // cb is set again before each call.
            dd.cb = Marshal.SizeOf<DISPLAY_DEVICE>();
        }
        return list;
    }

    private static ushort[]? GetRamp(string device)
    {
        // The device context is deleted in finally. A null result makes Apply skip recording that
        // display.
        var dc = CreateDC(null!, device, null, IntPtr.Zero);
        if (dc == IntPtr.Zero) return null;
        try { var r = new ushort[768]; return GetDeviceGammaRamp(dc, r) ? r : null; }
        finally { DeleteDC(dc); }
    }

    private static bool SetRamp(string device, ushort[] ramp)
    {
        // Returns false when the device context can't be created or the ramp is rejected; Apply
        // treats that as the cue to try a weaker blend.
        var dc = CreateDC(null!, device, null, IntPtr.Zero);
        if (dc == IntPtr.Zero) return false;
        try { return SetDeviceGammaRamp(dc, ramp); }
        finally { DeleteDC(dc); }
    }
}
