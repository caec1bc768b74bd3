/*
 * Describes weapon data with path-tagged members: a nullable price plus two TextureData groups,
 * each with font and character strings, under TextureData/weapon and TextureData/weapon_s.
 */
using SourceUtils.Attributes;

namespace SourceUtils.Data.Generic;

public class WeaponData
{
    [OverviewPath("WeaponPrice")]
    public int? WeaponPrice { get; set; }
    
    [OverviewPath("TextureData/weapon")]
    public TextureData Weapon { get; set; }
    
    [OverviewPath("TextureData/weapon_s")]
    public TextureData WeaponS { get; set; }
}

public class TextureData
{
    [OverviewPath("font")]
    public string Font { get; set; }
    
    [OverviewPath("character")]
    public string Character { get; set; }
}
