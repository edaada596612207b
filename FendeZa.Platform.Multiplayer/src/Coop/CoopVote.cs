/*
 * Runs simple majority votes. StartVote sets the yes threshold from the number of online voters
 * and an expiry one game minute of ticks away. TryCast records one ballot per player. TryResolve
 * settles a vote early once the result is certain. Expire settles votes whose time has run out.
 * Ballots are kept apart from the serializable CoopVoteState so only the counts are exposed.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Coop;

[MessagePackObject]
public sealed class CoopVoteState
{
    [Key(0)] public required string VoteId { get; set; }

    [Key(1)] public required string Topic { get; set; }

    [Key(2)] public required string InitiatorPlayerId { get; set; }

    [Key(3)] public int YesCount { get; set; }

    [Key(4)] public int NoCount { get; set; }

    [Key(5)] public int RequiredYes { get; set; }

    [Key(6)] public long ExpiresTick { get; set; }

    [Key(7)] public bool Resolved { get; set; }

    [Key(8)] public bool? Passed { get; set; }
}

public sealed class CoopVoteManager(float passRatio = 0.51f, int ticksPerSecond = 20)
{
    public float PassRatio { get; } = passRatio;

    public int TicksPerSecond { get; } = ticksPerSecond;

    private readonly Dictionary<string, CoopVoteState> _votes = new(StringComparer.Ordinal);
    /// <summary>
    /// Per-vote ballots, from player ID to their yes or no choice, used to reject repeat votes and
    /// to recount.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, bool>> _ballots = new(StringComparer.Ordinal);

    /// <summary>
    /// Returns a new list on each call, so later changes to the votes do not add or remove items
    /// from a list already returned.
    /// </summary>
    public IReadOnlyCollection<CoopVoteState> PendingVotes =>
        _votes.Values.Where(v => !v.Resolved).ToList();

    public CoopVoteState StartVote(string voteId, string topic, string initiatorId, int onlineVoters, long currentTick)
    {
        // Worked example: 3 online voters times 0.51 gives 1.53, rounded up to 2. With 0 voters
        // the floor of 1 still requires one yes. With default settings, ExpiresTick lands 20 × 60
        // = 1200 ticks later.
        var required = Math.Max(1, (int)Math.Ceiling(onlineVoters * PassRatio));
        var vote = new CoopVoteState
        {
            VoteId = voteId,
            Topic = topic,
            InitiatorPlayerId = initiatorId,
            RequiredYes = required,
            ExpiresTick = currentTick + TicksPerSecond * 60
        };
        // Reusing a vote ID replaces the earlier vote and clears its ballots.
        _votes[voteId] = vote;
        _ballots[voteId] = new Dictionary<string, bool>(StringComparer.Ordinal);
        return vote;
    }

    public bool TryCast(string voteId, string playerId, bool yes, out CoopVoteState? vote)
    {
        vote = null;
        if (!_votes.TryGetValue(voteId, out var v) || v.Resolved)
            return false;
        if (!_ballots.TryGetValue(voteId, out var ballots))
            return false;
        // A player cannot change or repeat a ballot; the second cast returns false.
        if (ballots.ContainsKey(playerId))
            return false;
        ballots[playerId] = yes;
        v.YesCount = ballots.Values.Count(x => x);
        v.NoCount = ballots.Values.Count(x => !x);
        vote = v;
        return true;
    }

    public CoopVoteState? TryResolve(string voteId, int onlineVoters)
    {
        if (!_votes.TryGetValue(voteId, out var v) || v.Resolved)
            return null;

        // The threshold is recomputed from the current online count, so players leaving can lower
        // it.
        v.RequiredYes = Math.Max(1, (int)Math.Ceiling(onlineVoters * PassRatio));
        if (v.YesCount >= v.RequiredYes)
        {
            v.Resolved = true;
            v.Passed = true;
            return v;
        }

        // Fails early when the no votes exceed the voters left over after the yes threshold.
        // Example: with 4 online, 3 yes are needed and 1 is left over, so 2 no votes settle the
        // vote as failed.
        var remainingVoters = onlineVoters - v.RequiredYes;
        if (v.NoCount > remainingVoters)
        {
            v.Resolved = true;
            v.Passed = false;
            return v;
        }

        return null;
    }

    public void Expire(long currentTick)
    {
        // On timeout the vote passes only if the yes count reached the most recently computed
        // RequiredYes.
        foreach (var v in _votes.Values.Where(x => !x.Resolved && currentTick >= x.ExpiresTick))
        {
            v.Resolved = true;
            v.Passed = v.YesCount >= v.RequiredYes;
        }
    }
}
