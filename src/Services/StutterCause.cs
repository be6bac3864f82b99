/*
 * Names a likely stutter cause with its stutter count and advice text.
 */
namespace Lorvavo.Services;

public sealed class StutterCause
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public int Stutters { get; set; }
    public string Advice { get; set; } = "";
}
