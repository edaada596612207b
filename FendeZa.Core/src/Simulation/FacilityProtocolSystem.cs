/*
 * Forwards facility protocol calls to WarheadProtocolSystem, fixing manual triggers to the Alpha
 * warhead; it holds no state of its own.
 */
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

public static class FacilityProtocolSystem
{
    public static void Update(GameWorld world, int deltaMinutes) =>
        WarheadProtocolSystem.Update(world, deltaMinutes);

    public static bool CanTriggerManual(GameWorld world, out string reason) =>
        WarheadProtocolSystem.CanTriggerManual(
            world,
            WarheadType.Alpha,
            out reason);

    /// <summary>
    /// The failure reason is thrown away; callers that need it should call CanTriggerManual first.
    /// </summary>
    public static bool TryTriggerManual(GameWorld world) =>
        WarheadProtocolSystem.TryTriggerManual(
            world,
            WarheadType.Alpha,
            out _);
}
