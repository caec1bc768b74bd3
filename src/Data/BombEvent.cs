/*
 * Round event at a tick with a type and optional Steam ID, kit flag and site.
 */
namespace SourceUtils.Data;

public record BombEvent(int Tick, BombEventType Type, long? SteamId, bool? HasKit, char? BombSite) : RoundEvent(Tick)
{
    
}
