/*
 * Enumerations for the boost feature: app categories, protection levels and the outcomes of trying
 * to close an app.
 */
namespace Lorvavo.Models;

public enum AppCategory
{
    Browser,
    Chat,
    Launcher,
    Startup,
    OpenApp,
    HardwareUtility,
    GamingRelated,
    Unknown,
    ActiveGame,
    Protected,
    System
}

public enum Protection { Normal, Warning, NeedsAdmin, Protected, System, Critical }

public enum CloseStatus { Closed, ForceClosed, Partial, NotClosed, NoWindow, Failed, Cancelled, AlreadyClosed, Skipped }
