/*
 * Stores one player's positions and view angles, both keyed by integer and identified by a long
 * steam id. The plain constructor starts with empty dictionaries, while the JSON constructor keeps
 * the two dictionaries it is given.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Text.Json.Serialization;

namespace SourceUtils.Data;

public class PlayerRoundMovement
{
    public PlayerRoundMovement(long steamId)
    {
        SteamId = steamId;
    }

    [JsonConstructor]
    public PlayerRoundMovement(
        long steamId,
        Dictionary<int, Vector3> positions,
        Dictionary<int, Vector2> angles)
    {
        SteamId = steamId;
        Positions = positions;
        Angles = angles;
    }

    public long SteamId { get; }

    public Dictionary<int, Vector3> Positions { get; } = new();

    public Dictionary<int, Vector2> Angles { get; } = new();
}
