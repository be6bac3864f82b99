/*
 * Holds one immutable GPU reading and derives VRAM percentage and gigabyte figures from the raw
 * counts.
 */
namespace Lorvavo.Services;

/// <summary>Immutable snimak GPU stanja: opterećenje i VRAM.</summary>
public readonly record struct GpuSample(
    bool Available,
    double Usage,          // 0–100
    ulong VramUsed,
    ulong VramTotal)
{
    /// <summary>
    /// A zero total returns 0 instead of dividing by zero; 2 of 8 GiB gives 25.
    /// </summary>
    public double VramPercent => VramTotal == 0 ? 0 : VramUsed * 100.0 / VramTotal;
    /// <summary>
    /// Divides by 2^30, so 1_073_741_824 becomes 1.0.
    /// </summary>
    public double VramUsedGb => VramUsed / 1_073_741_824.0;
    public double VramTotalGb => VramTotal / 1_073_741_824.0;
}
