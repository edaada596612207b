/*
 * Holds one process-wide account service. Initialize disposes the previous service's API client
 * before replacing it, and Shutdown disposes it and clears Current to null.
 */
namespace FendeZa.Platform.Account;

public static class AccountServices
{
    private static FoundationAccountService? _current;

    public static FoundationAccountService? Current => _current;

    public static FoundationAccountService Initialize(string gameRoot)
    {
        _current?.Api.Dispose();
        _current = new FoundationAccountService(gameRoot);
        return _current;
    }

    public static void Shutdown()
    {
        _current?.Api.Dispose();
        _current = null;
    }
}
