namespace FendeZa.UI;

/// <summary>
/// Text shared by the top bars of the desktop and mobile chrome.
/// </summary>
public static class UiChromeLayout
{
    /// <summary>Product title shown at the left of the top bar, the same as the desktop bar's.</summary>
    public const string CorporateSiteTopTitle = "站点主管：收容协议";
}
