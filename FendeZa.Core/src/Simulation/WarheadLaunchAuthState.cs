/*
 * Holds the mutable state of a pending two-stage warhead launch authorisation, which runs from
 * CASSIE drafting through director confirmation to a final CASSIE co-sign or O5 codes. The only
 * logic is IsPending and Reset, so callers set fields step by step and Reset returns everything to
 * idle.
 */
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 毁灭协议两阶段授权中间态（Setup 阶段）：
/// CASSIE 起草/登记后进入待执行，导演确认，
/// 然后按模式（CASSIE 共同签署 或 O5 密码）完成最终授权，再真正执行。
/// </summary>
public sealed class WarheadLaunchAuthState
{
    public WarheadLaunchPendingKind PendingKind { get; set; }

    public WarheadType PendingWarheadType { get; set; }

    public string? PendingCommandId { get; set; }

    public string? TargetSectorKey { get; set; }

    public string? TargetScpId { get; set; }

    /// <summary>导演已确认（确认后无子步骤时可直接执行）。</summary>
    public bool DirectorConfirmed { get; set; }

    public bool CassieCoSigned { get; set; }

    /// <summary>当前会话生成的 O5-Alpha 密码。</summary>
    public string? O5CodeAlpha { get; set; }

    /// <summary>当前会话生成的 O5-Bravo 密码。</summary>
    public string? O5CodeBravo { get; set; }

    /// <summary>
    /// This is a game-minute value for when the generated O5 codes expire; Reset sets it to zero.
    /// </summary>
    public long CodesExpiresAtMinute { get; set; }

    public WarheadAuthMode AuthMode { get; set; }

    /// <summary>
    /// Pending depends only on PendingKind; other fields may still hold values from an earlier
    /// session.
    /// </summary>
    public bool IsPending => PendingKind != WarheadLaunchPendingKind.None;

    public void Reset()
    {
        PendingKind = WarheadLaunchPendingKind.None;
        PendingWarheadType = WarheadType.Alpha;
        PendingCommandId = null;
        TargetSectorKey = null;
        TargetScpId = null;
        DirectorConfirmed = false;
        CassieCoSigned = false;
        O5CodeAlpha = null;
        O5CodeBravo = null;
        CodesExpiresAtMinute = 0;
        // After Reset, the warhead type is Alpha and the mode is CassieCoSign, so a new pending
        // launch starts from these unless a caller sets them.
        AuthMode = WarheadAuthMode.CassieCoSign;
    }
}
