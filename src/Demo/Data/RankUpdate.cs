/*
 * One player's rank change, with the Steam id held as an unsigned 64-bit number.
 */
namespace SourceUtils.Demo.Data;

public class RankUpdate
{
    public ulong SteamId { get; set; }
    public int RankOld { get; set; }
    public int RankNew { get; set; }
    public int WinCount { get; set; }
    public float RankChange { get; set; }
}
