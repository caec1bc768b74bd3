/*
 * Marks a round as ordinary (None, the default) or hero weapon.
 */
namespace SourceUtils.Demo.Data;

public enum SpecialRoundType
{
    None,
    HeroWeapon
}
