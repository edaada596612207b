using FendeZa.Core.Modding;

namespace FendeZa.ModSDK;

/// <summary>
/// Convenience base — override Id and OnLoad to get started.
/// </summary>
public abstract class ModBase : IMod
{
    /// <summary>
    /// Subclasses must supply Id and OnLoad; OnUnload is the only member with a default, an empty
    /// body.
    /// </summary>
    public abstract string Id { get; }
    public abstract void OnLoad(IModContext context);
    public virtual void OnUnload() { }
}
