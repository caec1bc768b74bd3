/*
 * Checks the per-round data that RoundEventAnalyzer collects in RoundData[1]: player movement and
 * view angles keyed by tick, projectile and grenade tracks, bomb events, and the round result.
 * Frames carry CurrentTick in their state, so each record lands at a known tick.
 */
using System.Numerics;
using DemoInfo;
using SourceUtils.Data;
using SourceUtils.Demo.Data;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class RoundEventAnalyzerTests
{
    /// <summary>
    /// Builds a position frame for one player at the given tick, with X equal to the tick. For
    /// example, Moved(11, 1) places player 1 at (11, 1, 2). The members argument appends player
    /// fields such as IsAlive.
    /// </summary>
    private static string Moved(int tick, long player, string members = "") =>
        Frame("PlayerPositionChanged", $"'Player':{player}", $"'CurrentTick':{tick},'Players':[{P(player, $"'Position':{{'X':{tick},'Y':1,'Z':2}}{members}")}],");

    [Fact]
    public void RecordsMovementOfLivingPlayersAndTheTrackOfAProjectile()
    {
        string projectile = "'EntityId':7,'ServerClassName':'CSmokeGrenadeProjectile','ModelIndex':505";
        // Only player 1 is expected to get a movement record; the dead player 3 and steam id 0
        // leave none. The view-direction frame sets no tick, so its angles land at the last tick,
        // 11.
        var round = Run([.. Start, Moved(10, 1), Moved(11, 1), Moved(11, 3, ",'IsAlive':false"), Moved(11, 0),
            Players(P(1, "'ViewDirectionX':90,'ViewDirectionY':5")), Frame("PlayerViewDirectionChanged", "'Player':1"),
            Frame("NewProjectile", "'NewProjectile':{" + projectile + "}"),
            Frame("ProjectilePositionChanged", "'Projectile':{" + projectile + ",'Position':{'X':4,'Y':5,'Z':6}}", "'CurrentTick':12,"),
            Frame("ProjectileLeft", "'NewProjectile':{'EntityId':7}")]).RoundEvents.RoundData[1];

        var movement = Assert.Single(round.RoundLocations);
        Assert.Equal(1, movement.SteamId);
        Assert.Equal([10, 11], movement.Positions.Keys);
        Assert.Equal(new Vector3(11, 1, 2), movement.Positions[11]);
        Assert.Equal(new Vector2(90, 5), movement.Angles[11]);
        // The projectile is followed from NewProjectile to ProjectileLeft by its EntityId 7, and
        // its position is stored at tick 12.
        var grenade = Assert.Single(round.GrenadeEvents);
        Assert.Equal(("CSmokeGrenadeProjectile", 505), (grenade.ServerClassName, grenade.ModelIndex));
        Assert.Equal(new Vector3(4, 5, 6), grenade.Positions[12]);
        // Two positions for the same player at the same tick make the run throw.
        Assert.Throws<Exception>(() => Run([.. Start, Moved(10, 1), Moved(10, 1)]));
    }

    [Fact]
    public void PairsASmokeWithItsEndAndClosesALoneFireAtTheOfficialRoundEnd()
    {
        string At(int tick) => $"'CurrentTick':{tick},";
        // The smoke start at tick 20 pairs with its end at 30. The molotov never ends, so it is
        // closed at the official round end, tick 60, at its start position; the RoundEnd at 50
        // does not close it. The flash sent as SmokeNadeStarted keeps only its start tick, 41.
        var round = Run([.. Start, Frame("SmokeNadeStarted", "'NadeType':'Smoke','Position':{'X':1,'Y':1,'Z':1}", At(20)),
            Frame("SmokeNadeEnded", "'NadeType':'Smoke','Position':{'X':1,'Y':1,'Z':1}", At(30)),
            Frame("FireNadeStarted", "'NadeType':'Molotov','Position':{'X':2,'Y':2,'Z':2}", At(40)),
            Frame("SmokeNadeStarted", "'NadeType':'Flash','Position':{'X':3,'Y':3,'Z':3}", At(41)),
            Frame("RoundEnd", "'Winner':'Terrorist'", At(50)), Frame("RoundOfficiallyEnd", "", At(60))]).RoundEvents.RoundData[1];

        Assert.Equal([20, 30], round.GrenadeEvents[0].Positions.Keys);
        Assert.Equal([40, 60], round.GrenadeEvents[1].Positions.Keys);
        Assert.Equal(new Vector3(2, 2, 2), round.GrenadeEvents[1].Positions[60]);
        Assert.Equal([41], round.GrenadeEvents[2].Positions.Keys);
    }

    [Fact]
    public void RecordsBombEventsAndTheRoundsResult()
    {
        // The End frames set no tick, so the round end is expected at 90, the tick of the defuse.
        // The CT win goes to side A because Alpha is on CT.
        var round = Run([.. Start, Frame("BombBeginPlant", "'Player':3,'Site':'A'", "'CurrentTick':60,"),
            Frame("BombPlanted", "'Player':3,'Site':'A'", "'CurrentTick':70,"), Frame("BombBeginDefuse", "'Player':1,'HasKit':true", "'CurrentTick':80,"),
            Frame("BombDefused", "'Player':1,'Site':'A'", "'CurrentTick':90,"), .. End("CounterTerrorist", "BombDefused")]).RoundEvents.RoundData[1];

        Assert.Equal(
        [
            new BombEvent(60, BombEventType.BombPlanting, 3, null, 'A'), new BombEvent(70, BombEventType.BombPlanted, 3, null, 'A'),
            new BombEvent(80, BombEventType.BombDefusing, 1, true, null), new BombEvent(90, BombEventType.BombDefused, 1, null, 'A'),
        ], round.BombEvents);
        Assert.Equal((MatchTeamSide.TeamA, RoundEndReason.BombDefused, 90), (round.Winner, round.Reason, round.RoundEnd));
        Assert.False(round.IsEmpty());
        // A RoundData that holds no events counts as empty.
        Assert.True(new RoundData(2, 0).IsEmpty());
    }
}
