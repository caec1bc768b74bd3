// Stand-in for the DemoInfo demo parser: the plain value types and enums that SourceUtils reads.
namespace DemoInfo;

/// <summary>
/// These are numbered from 0 here; DemoInfo numbers Spectate, Terrorist and CounterTerrorist 1, 2
/// and 3.
/// </summary>
public enum Team
{
    Spectate,
    Terrorist,
    CounterTerrorist
}

public enum RoundEndReason
{
    TargetBombed,
    BombDefused,
    CTWin,
    TerroristWin,
    CTSurrender,
    TerroristsSurrender
}

public enum EquipmentElement
{
    Unknown,
    Glock,
    USP,
    Molotov = 502,
    Incendiary = 503,
    Flash = 504,
    Smoke = 505
}

public struct Vector
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
}

public class DemoHeader
{
    public string ServerName { get; set; } = "";
    public string MapName { get; set; } = "";
    public float PlaybackTime { get; set; }
    public int PlaybackTicks { get; set; }
}

public class Equipment
{
    public EquipmentElement Weapon { get; set; }
}

public class Projectile
{
    public int EntityId { get; set; }
    public string ServerClassName { get; set; }
    public int ModelIndex { get; set; }
    public Vector Position { get; set; }
}

public class ServerRankRevealAll
{
    public Reservation Reservation { get; set; }
}

public class Reservation
{
    public List<uint> AccountIds { get; set; }
    public List<uint> PartyIds { get; set; }
}
