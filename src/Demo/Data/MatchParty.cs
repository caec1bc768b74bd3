namespace SourceUtils.Demo.Data;

/// <summary>
/// Players who queued together, on one side of the match.
/// </summary>
public class MatchParty
{
    public uint PartyId { get; set; }
    public MatchTeamSide TeamSide { get; set; }
    /// <summary>
    /// 64-bit Steam ids.
    /// </summary>
    public List<ulong> Players { get; } = new();
}
