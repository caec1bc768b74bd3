namespace SourceUtils.Demo.Data;

/// <summary>
/// One player's counters over the match.
/// </summary>
public class PlayerStats
{
    public string? Name { get; set; }
    public MatchTeamSide? Team { get; set; }
    public int Rounds { get; set; }
    /// <summary>
    /// Rounds with a kill, an assist, a survival or a traded death.
    /// </summary>
    public int KastCounter { get; set; }
    public int PlayerKills { get; set; }
    public int Headshots { get; set; }
    public int Deaths { get; set; }
    public int Assists { get; set; }
    public int FlashAssists { get; set; }
    public int TeamFlashAssists { get; set; }
    public int Suicides { get; set; }
    public int TeamKills { get; set; }
    public int TradeKills { get; set; }
    public int TradedDeaths { get; set; }
    public int EntryTKills { get; set; }
    public int EntryTDeaths { get; set; }
    public int EntryCTKills { get; set; }
    public int EntryCTDeaths { get; set; }
    public int MVPs { get; set; }
    public int TotalDamage { get; set; }
    public int TotalTeamDamage { get; set; }
}
