/*
 * An immutable login token record with its owner and UTC expiry. IsValid needs a non-blank token
 * and a current time before ExpiresAtUtc.
 */
using System;

namespace FendeZa.Platform.Account;

public sealed class AccountSession
{
    public required string Token { get; init; }
    public required DateTime ExpiresAtUtc { get; init; }
    public required string UserId { get; init; }
    public required string Username { get; init; }
    public required string DisplayName { get; init; }
    public string? SessionId { get; init; }

    /// <summary>
    /// The check uses &gt;=, so a session counts as expired at exactly ExpiresAtUtc.
    /// </summary>
    public bool IsExpired => DateTime.UtcNow >= ExpiresAtUtc;
    public bool IsValid => !string.IsNullOrWhiteSpace(Token) && !IsExpired;
}
