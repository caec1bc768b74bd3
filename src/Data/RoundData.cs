/*
 * Collects one round's number, starting tick, end, winner and reason, with its player movements,
 * grenade events, bomb events and kill events. Winner and Reason stay null until set, and RoundEnd
 * stays zero until set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using DemoInfo;
using SourceUtils.Demo.Analyzers;
using SourceUtils.Demo.Data;

namespace SourceUtils.Data;

public class RoundData
{
    public RoundData(int round, int startingTick)
    {
        Round = round;
        StartingTick = startingTick;
    }

    /// <summary>
    /// Keeps the three given lists as passed, while PlayerKilledEvents starts empty here as in the
    /// other constructor.
    /// </summary>
    [JsonConstructor]
    public RoundData(
        int round,
        int startingTick,
        List<PlayerRoundMovement> roundLocations,
        List<GrenadeEvent> grenadeEvents,
        List<BombEvent> bombEvents)
    {
        Round = round;
        StartingTick = startingTick;
        RoundLocations = roundLocations;
        GrenadeEvents = grenadeEvents;
        BombEvents = bombEvents;
    }

    public MatchTeamSide? Winner { get; set; }

    public RoundEndReason? Reason { get; set; }

    public int Round { get; }

    public int RoundEnd { get; set; }

    public int StartingTick { get; }

    public List<PlayerRoundMovement> RoundLocations { get; } = new();

    public List<GrenadeEvent> GrenadeEvents { get; } = new();

    public List<BombEvent> BombEvents { get; } = new();

    /// <summary>
    /// IsEmpty ignores this list, so a round holding only kill events still counts as empty.
    /// </summary>
    public List<PlayerKilledStatsEventArgs> PlayerKilledEvents { get; } = new();

    public bool IsEmpty()
    {
        // Returns true only when none of the three lists has an item.
        return !RoundLocations.Any() && !GrenadeEvents.Any() && !BombEvents.Any();
    }
}
