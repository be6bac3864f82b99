/*
 * Holds one finding of a session report: its level, title and detail text.
 */
namespace Lorvavo.Services;

public sealed class SessionFinding
{
    public FindingLevel Level { get; set; }
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
}
