/*
 * Checks the per-player positions that PositionAnalyzer records from kills and flash detonations,
 * in the order the events occur.
 */
using SourceUtils.Demo.Analyzers;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class PositionAnalyzerTests
{
    [Fact]
    public void KillsRecordKillerVictimAndAssisterPositionsAndFlashbangsTheirDetonation()
    {
        // Each kill adds killer, victim and assister entries, and an assist that came from a flash
        // is typed FlashAssist. The self-kill of 4 and the later kill of 2 add no entries. Only
        // the Flash detonation adds one, which gives seven entries in all.
        var positions = Run([.. Start, Players(P(1, "'Position':{'X':1,'Y':2,'Z':3}")), Kill(1, 3, 1, ",'Assister':2"),
            Kill(4, 2, 2, ",'Assister':3,'AssistedFlash':true"), Kill(4, 4, 3), Kill(1, 2, 4),
            Frame("FlashNadeExploded", "'NadeType':'Flash','Position':{'X':7,'Y':8,'Z':9},'ThrownBy':2"),
            Frame("FlashNadeExploded", "'NadeType':'Smoke','ThrownBy':2")]).Positions.KillPositions;

        Assert.Equal([PositionType.Kill, PositionType.Death, PositionType.Assist, PositionType.Kill, PositionType.Death, PositionType.FlashAssist, PositionType.Flash],
            positions.Select(p => p.Type));
        Assert.Equal([1L, 3, 2, 4, 2, 3, 2], positions.Select(p => p.Player.SteamId));
        // The coordinates come from the Position set for player 1 in the Players frame, while the
        // flash entry takes the detonation point.
        Assert.Equal((1f, 2f, 3f), (positions[0].Player.X, positions[0].Player.Y, positions[0].Player.Z));
        Assert.Equal(new System.Numerics.Vector3(7, 8, 9), positions[6].Player.Position);
    }
}
