/*
 * Game mode codes with explicit values; related modes share blocks such as 16–18 and 64–65, and
 * Unknown is 255.
 */
namespace SourceUtils.Demo.Data.Match;

public enum MatchGameModes
{
    Casual = 0,
    Competitive = 1,
    ScrimComp2V2 = 2,
    ScrimComp5V5 = 3,
    GunGameProgressive = 16,
    GunGameTrBomb = 17,
    Deathmatch = 18,
    Training = 32,
    Custom = 48,
    Cooperative = 64,
    Coopmission = 65,
    Skirmish = 80,
    FreeForAll = 96,
    Unknown = 255
}
