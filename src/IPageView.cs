namespace Lorvavo;

/// <summary>
/// Opcionalni hook za stranice: poziva se kad tab postane aktivan
/// i kad tab više nije aktivan.
/// </summary>
public interface IPageView
{
    /// <summary>
    /// Called when the tab becomes active; OnHidden is called when it stops being active.
    /// </summary>
    void OnShown();
    void OnHidden();
}
