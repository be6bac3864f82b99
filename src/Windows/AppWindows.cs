/*
 * Window-level choices: which boost mode runs and which dialog button was picked.
 */
namespace Lorvavo.Windows
{
public enum BoostMode { Boost, Clean, GameMode, Net }

public enum DialogChoice { Primary, Secondary, Cancel }
}
