/*
 * Derives used memory, its percentage (0 when Total is 0) and GiB figures from byte counts.
 */
namespace Lorvavo.Services;

public readonly record struct MemoryInfo(ulong Total, ulong Available)
{
    public ulong Used => Total - Available;
    public double Percent => Total != 0 ? Used * 100.0 / Total : 0;
    public double UsedGb => Used / 1073741824.0;
    public double TotalGb => Total / 1073741824.0;
}
