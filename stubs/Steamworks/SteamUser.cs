// Stand-in for the Steamworks API's SteamUser and AuthTicket: a ticket is random bytes that stay
// valid until cancelled.
using System.Security.Cryptography;

namespace Steamworks;

public static class SteamUser
{
    public static AuthTicket GetAuthSessionTicket()
    {
        SteamClient.EnsureValid();
        return new AuthTicket(RandomNumberGenerator.GetBytes(234));
    }
}

public sealed class AuthTicket
{
    internal AuthTicket(byte[] data) => Data = data;

    public byte[]? Data { get; private set; }

    public void Cancel() => Data = null;
}
