/*
 * Holds map overview values, each property tagged with the path key it corresponds to. Most values
 * are nullable doubles, which stay null until set. Hostage coordinates use a numbered key pattern
 * with a 1–6 range and are stored in dictionaries. The two vertical sections nest a further tagged
 * type under a path prefix.
 */
using System.Collections.Generic;
using SourceUtils.Attributes;

namespace SourceUtils.Data.Generic;

public class OverviewDescription
{
    [OverviewPath("")]
    public string MapName { get; set; }
    
    [OverviewPath("pos_x")]
    public double? PosX { get; set; }
    
    [OverviewPath("pos_y")]
    public double? PosY { get; set; }
    
    [OverviewPath("scale")]
    public double? Scale { get; set; }
    
    [OverviewPath("zoom")]
    public double? Zoom { get; set; }
    
    
    [OverviewPath("CTSpawn_x")]
    public double? CTSpawnX { get; set; }
    
    [OverviewPath("CTSpawn_y")]
    public double? CTSpawnY { get; set; }
    
    [OverviewPath("TSpawn_x")]
    public double? TSpawnX { get; set; }
    
    [OverviewPath("TSpawn_y")]
    public double? TSpawnY { get; set; }
    
    
    /// <summary>
    /// The {0} placeholder with min 1 and max 6 covers six numbered keys, from Hostage1_x to
    /// Hostage6_x; each string value is stored under its number.
    /// </summary>
    [OverviewPath("Hostage{0}_x", min: 1, max: 6)]
    public Dictionary<int, string> HostagesX { get; set; } = new();
    
    [OverviewPath("Hostage{0}_y", min: 1, max: 6)]
    public Dictionary<int, string> HostagesY { get; set; } = new();
    
    
    [OverviewPath("bombA_x")]
    public double? BombAX { get; set; }
    
    [OverviewPath("bombA_y")]
    public double? BombAY { get; set; }
    
    [OverviewPath("bombB_x")]
    public double? BombBX { get; set; }
    
    [OverviewPath("bombB_y")]
    public double? BombBY { get; set; }
    
    
    /// <summary>
    /// Unlike the leaf keys, this path ends in a slash, and its value is an object whose own
    /// properties carry further path names.
    /// </summary>
    [OverviewPath("verticalsections/default/")]
    public VerticalSection Default { get; set; }
    
    [OverviewPath("verticalsections/lower/")]
    public VerticalSection Lower { get; set; }
}

/// <summary>
/// Altitude bounds for one vertical section; either may be null.
/// </summary>
public class VerticalSection
{
    [OverviewPath("AltitudeMax")]
    public double? AltitudeMax { get; set; }
    
    [OverviewPath("AltitudeMin")]
    public double? AltitudeMin { get; set; }
}
