namespace Lorvavo.Services;

/// <summary>
/// One line of the system check. Every check yields the same shape, so CheckView lists these
/// without knowing which check produced them.
/// </summary>
public sealed class CheckResult
{
    public required string Id { get; init; }
    public required CheckStatus Status { get; init; }
    public required string Title { get; init; }
    /// <summary>The honest reading: the number, or why it can't be given.</summary>
    public string Detail { get; init; } = "";
    /// <summary>Why this line matters — what to do, or why it's fine.</summary>
    public string? HowTo { get; init; }
    /// <summary>The offered fix's button, when there is one.</summary>
    public string? FixLabel { get; init; }
    /// <summary>The fix, as a function: performs it and says whether it's done. <c>null</c> for
    /// every line the app can't or won't change by itself.</summary>
    public Func<(bool Ok, string Message, Func<(bool Ok, string)> Undo)>? Fix { get; init; }
    /// <summary>An outside page for the line, as a link.</summary>
    public string? LinkLabel { get; init; }
    /// <summary>
    /// Link and LinkLabel are independent properties; nothing here ties one to the other.
    /// </summary>
    public string? Link { get; init; }
    /// <summary>The page that LinkLabel's button opens, as a MainWindow.NavigateTo key such as
    /// "maintenance".</summary>
    public string? Navigate { get; init; }
}
