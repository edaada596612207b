namespace FendeZa.Core.Modding;

/// <summary>Entry point a mod assembly exposes to the platform.</summary>
public interface IMod
{
    string Id { get; }

    /// <summary>
    /// LoadDeclarativeContent on the context must be called from inside this method.
    /// </summary>
    void OnLoad(IModContext context);
    void OnUnload();
}
