/*
 * Holds screen colour adjustments, named built-in presets and the persisted colour settings that
 * contain them. ColorValues splits its work into two independent parts: NeedsRamp covers
 * brightness, contrast, gamma, temperature and blue light, while NeedsMatrix covers saturation
 * only. IsDefault is exactly the case where neither is needed. The computed flags carry
 * JsonIgnore, so only the raw values are serialised. ColorPresets.Get builds a new ColorValues on
 * each call, so callers may modify the result freely.
 */
using System.Text.Json.Serialization;

namespace Lorvavo.Models;

/// <summary>
/// Podešavanje boje ekrana za FPS overlay.
/// Podrazumevane vrednosti ne menjaju sliku: Gamma 1.0, Temperature 6500K, Saturation 100, ostalo 0.
/// </summary>
public sealed class ColorValues
{
    public double Brightness { get; set; } = 0;
    /// <summary>
    /// The neutral values are Gamma 1.0, Temperature 6500 and Saturation 100. Every other value is
    /// neutral at 0.
    /// </summary>
    public double Gamma { get; set; } = 1.0;

    public double Temperature { get; set; } = 6500;
    public double Contrast { get; set; } = 0;
    public double BlueLight { get; set; } = 0;

    public double Saturation { get; set; } = 100;

    [JsonIgnore]
    public bool IsDefault =>
        Math.Abs(Brightness) < 0.5 && Math.Abs(Contrast) < 0.5
        && Math.Abs(Gamma - 1.0) < 0.005 && Math.Abs(Temperature - 6500) < 50
        && BlueLight < 0.5 && Math.Abs(Saturation - 100) < 0.5;

    [JsonIgnore]
    public bool NeedsMatrix => Math.Abs(Saturation - 100) >= 0.5;

    /// <summary>Da li je potreban GammaRamp (Brightness/Contrast/Gamma/Temperature/BlueLight),
    /// nezavisno od Matrix-a (samo Saturation).</summary>
    [JsonIgnore]
    public bool NeedsRamp =>
        Math.Abs(Brightness) >= 0.5 || Math.Abs(Contrast) >= 0.5
        || Math.Abs(Gamma - 1.0) >= 0.005 || Math.Abs(Temperature - 6500) >= 50
        || BlueLight >= 0.5;

    /// <summary>
    /// A memberwise copy is fully independent here because every member is a double.
    /// </summary>
    public ColorValues Clone() => (ColorValues)MemberwiseClone();
}

/// <summary>Sačuvani profil boje.</summary>
public sealed class ColorProfileEntry
{
    public string Name { get; set; } = "";
    public ColorValues Values { get; set; } = new();

    public override string ToString() => Name;
}

/// <summary>
/// Predefinisani profili boje.
/// </summary>
public static class ColorPresets
{
    public const string Competitive = "Competitive Gaming";
    public const string Natural = "Natural Colors";
    public const string Vibrant = "Vibrant Colors";
    public const string Night = "Night Gaming";
    public const string Custom = "Custom";

    public static readonly string[] BuiltIn =
        { Competitive, Natural, Vibrant, Night };

    /// <summary>
    /// Natural returns plain defaults, so its IsDefault is true. Custom, and any name not matched
    /// here, returns null.
    /// </summary>
    public static ColorValues? Get(string name) => name switch
    {
        Competitive => new ColorValues { Gamma = 1.18, Contrast = 8, Saturation = 115 },
        Natural => new ColorValues(),
        Vibrant => new ColorValues { Contrast = 6, Saturation = 140 },
        Night => new ColorValues { Temperature = 5000, BlueLight = 25, Brightness = -5 },
        _ => null,   // Custom
    };
}

public sealed class ColorSettings
{
    public bool AutoApplyPerGame { get; set; }
    /// <summary>
    /// Custom holds the user's own values, separate from the named entries in SavedProfiles.
    /// </summary>
    public ColorValues Custom { get; set; } = new();

    public List<ColorProfileEntry> SavedProfiles { get; set; } = new();

    /// <summary>Ime aktivnog profila ili null.</summary>
    public string? ActiveProfile { get; set; }
}
