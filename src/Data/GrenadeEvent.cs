/*
 * Holds one grenade's id, optional server class name and model index, and positions keyed by
 * integer. The plain constructor starts with an empty dictionary, while the JSON constructor keeps
 * the dictionary it is given.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Text.Json.Serialization;

namespace SourceUtils.Data;

public class GrenadeEvent
{
    public GrenadeEvent(int id)
    {
        Id = id;
    }

    [JsonConstructor]
    public GrenadeEvent(int id, Dictionary<int, Vector3> positions)
    {
        Id = id;
        Positions = positions;
    }

    public int Id { get; }

    public string? ServerClassName { get; set; }

    public int? ModelIndex { get; set; }

    public Dictionary<int, Vector3> Positions { get; } = new();
}
