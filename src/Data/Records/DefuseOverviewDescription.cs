/*
 * Positional record that mirrors the defuse-map overview fields. The property: target puts each
 * path attribute on the generated property rather than on the constructor parameter. Unlike
 * OverviewDescription, every coordinate except Zoom is a non-nullable double, and there are no
 * hostage dictionaries.
 */
using SourceUtils.Attributes;
using SourceUtils.Data.Generic;

namespace SourceUtils.Data.Records;

/// <summary>
/// Zoom is the only nullable number here, so it alone can be left without a value.
/// </summary>
public record DefuseOverviewDescription(
    [property:OverviewPath("")]
    string MapName,
    
    [property:OverviewPath("pos_x")]
    double PosX,
    
    [property:OverviewPath("pos_y")]
    double PosY,
    
    [property:OverviewPath("scale")]
    double Scale,
    
    [property:OverviewPath("zoom")]
    double? Zoom,
    
    [property:OverviewPath("CTSpawn_x")]
    double CTSpawnX,
    
    [property:OverviewPath("CTSpawn_y")]
    double CTSpawnY,
    
    [property:OverviewPath("TSpawn_x")]
    double TSpawnX,
    
    [property:OverviewPath("TSpawn_y")]
    double TSpawnY,
    
    [property:OverviewPath("bombA_x")]
    double BombAX,
    
    [property:OverviewPath("bombA_y")]
    double BombAY,
    
    [property:OverviewPath("bombB_x")]
    double BombBX,
    
    [property:OverviewPath("bombB_y")]
    double BombBY,
    
    [property:OverviewPath("verticalsections/default/")]
    VerticalSection Default,
    
    [property:OverviewPath("verticalsections/lower/")]
    VerticalSection Lower
);
