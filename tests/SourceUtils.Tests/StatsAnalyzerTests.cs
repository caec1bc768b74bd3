/*
 * Checks the counters StatsAnalyzer keeps per player and per team: kills, damage, entries, trades,
 * KAST, scores and the winner. It also covers surrender, score-change frames and the knife round.
 * Kill frames set CurrentTime, which is the unit the trade window is measured in.
 */
using SourceUtils.Demo.Data;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class StatsAnalyzerTests
{
    [Fact]
    public void CountsKillsDamageAssistsMvpsAndTheWinner()
    {
        // The kill at time 0 comes before MatchStarted and is expected not to count. Damage of 120
        // to a player at 30 hp adds only 30, and the hit on teammate 2 adds 10 team damage. Player
        // 2 dies twice, once to player 4 and once by its own hand, and player 3 kills its teammate
        // 4.
        var match = Run([.. Teams, Kill(1, 3, 0), Frame("MatchStarted"), Frame("RoundStart"),
            Players(P(3, "'Hp':30")), Frame("PlayerHurt", "'Player':3,'Attacker':1,'Health':0,'HealthDamage':120"),
            Frame("PlayerHurt", "'Player':2,'Attacker':1,'HealthDamage':10"),
            Kill(1, 3, 1, ",'Headshot':true"), Kill(4, 2, 10, ",'Assister':3,'AssistedFlash':true"), Kill(1, 4, 20, ",'Assister':2"),
            Kill(2, 2, 21), Kill(3, 4, 22), .. End(), Frame("RoundMVP", "'Player':1"), Frame("WinPanelMatch")]);
        var stats = match.Stats.Stats;

        // Only the first kill of the round, 1 on 3, is an entry, so player 4's kill at time 10
        // gives no EntryTKills.
        Assert.Equal((2, 1, 30, 10, 1, 1, "a1"), (stats[1].PlayerKills, stats[1].Headshots, stats[1].TotalDamage, stats[1].TotalTeamDamage, stats[1].EntryCTKills, stats[1].MVPs, stats[1].Name));
        Assert.Equal((1, 1, 1), (stats[3].Deaths, stats[3].EntryTDeaths, stats[3].FlashAssists));
        Assert.Equal((1, 1, 2, 0), (stats[2].Assists, stats[2].Suicides, stats[2].Deaths, stats[2].PlayerKills));
        Assert.Equal((1, 0), (stats[3].TeamKills, stats[4].EntryTKills));
        Assert.Equal(MatchTeamSide.TeamA, stats[1].Team);
        Assert.Equal((1, 1, true, false, "Alpha"), (match.Stats.Rounds, match.Stats.TeamA.Score, match.Stats.TeamA.Win, match.Stats.TeamB.Win, match.Stats.TeamA.Name));
    }

    [Fact]
    public void TradesCountOnlyWithinTradeTimeAndOnlyTheFirstKillIsTheEntry()
    {
        // Player 4 kills player 1 four time units after 1 killed 3, which counts as a trade.
        // Player 2 kills 4 six units after 4 killed 1, which does not.
        var stats = Run([.. Start, Kill(1, 3, 10), Kill(4, 1, 14), Kill(2, 4, 20)]).Stats.Stats;

        Assert.Equal((1, 1), (stats[4].TradeKills, stats[3].TradedDeaths));
        Assert.Equal((0, 0), (stats[2].TradeKills, stats[1].TradedDeaths));
        Assert.Equal((1, 0, 0), (stats[1].EntryCTKills, stats[4].EntryTKills, stats[2].EntryCTKills));
    }

    [Fact]
    public void KastCountsAKillOrASurvivalButNotADeathByTheWorld()
    {
        // The kill in round 2 has no killer. Player 1 earns KAST in both rounds, first by a kill
        // and then by surviving, while player 3 earns it in neither.
        var stats = Run([.. Start, Kill(1, 3, 10), .. End(), Frame("RoundStart"),
            Frame("PlayerKilled", "'Victim':3"), .. End()]).Stats.Stats;

        Assert.Equal((2, 2), (stats[1].Rounds, stats[1].KastCounter));
        Assert.Equal((2, 0), (stats[3].Rounds, stats[3].KastCounter));
    }

    [Fact]
    public void ASurrenderGivesTheOtherTeamTheWin()
    {
        // The score ends 1 to 1, yet the CT surrender hands the win to side B.
        var stats = Run([.. Start, .. End(), Frame("RoundStart"), .. End("Terrorist", "CTSurrender"), Frame("WinPanelMatch")]).Stats;

        Assert.Equal((1, 1), (stats.TeamA.Score, stats.TeamB.Score));
        Assert.Equal((true, false), (stats.TeamA.Surrender, stats.TeamA.Win));
        Assert.Equal((false, true), (stats.TeamB.Surrender, stats.TeamB.Win));
    }

    [Fact]
    public void AScoreChangeFillsAMissedRoundEndAndRejectsAnyOtherMismatch()
    {
        string scoreChange = Frame("TeamScoreChange", "'Team':'CounterTerrorist','OldScore':0,'NewScore':1");

        // With no RoundEnd, the score change fills in the missing point. After two ended rounds, a
        // change from 0 to 1 does not match the counted score and throws.
        Assert.Equal(1, Run([.. Start, scoreChange]).Stats.TeamA.Score);
        var error = Assert.Throws<Exception>(() => Run([.. Start, .. End(), .. End(), scoreChange]));
        Assert.Contains("Counted Score is invalid", error.Message);
    }

    [Fact]
    public void TheKnifeRoundWinnerIsGivenToItsTeamAtTheMatchStart()
    {
        // No round is counted after MatchStarted, so Rounds stays 0, and the T win before it goes
        // to side B, Bravo.
        var stats = Run([.. Teams, Frame("RoundStart"), .. End("Terrorist", "TerroristWin"), Frame("MatchStarted")]).Stats;

        Assert.Same(stats.TeamB, stats.GetKnifeRoundWinner());
        Assert.Equal(0, stats.Rounds);
    }
}
