/*
 * Connects SCP-087 to the per-room behavior interface. Ticks forward knocking to
 * Scp087DescentSystem only while the room holds SCP-087 and is not breached, and breaches go to
 * its loose-breach handler.
 */
using System;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-087 stairwell knocking behavior.</summary>
public sealed class Scp087Behavior : IScpBehavior
{
    public string ScpId => "scp-087";

    public void OnTick(GameWorld world, PlacedStructure room, Random rng, int deltaMinutes)
    {
        if (room.AssignedScpId != ScpId) return;
        if (room.ContainmentStatus == ContainmentStatus.Breach) return;
        Scp087DescentSystem.TickKnocking(world, room, rng, deltaMinutes);
    }

    public void OnBreach(GameWorld world, PlacedStructure room) =>
        Scp087DescentSystem.OnLooseBreach(world, room);
}
