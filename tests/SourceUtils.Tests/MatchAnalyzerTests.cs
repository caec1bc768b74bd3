/*
 * Runs scripted event frames through TestMatch and checks what MatchAnalyzer derives. It covers
 * settings from the header and console variables, the round count and side switch at halftime,
 * player sides before and after the match starts, and how chat messages and a knife round decide
 * when the match counts as started. Each test builds a fresh TestMatch, so no state carries from
 * one test to the next.
 */
using DemoInfo;
using SourceUtils.Demo.Data;
using SourceUtils.Demo.Data.Match;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class MatchAnalyzerTests
{
    [Fact]
    public void HeaderAndConVarsSetTheMatchSettings()
    {
        string ConVar(string name, string value) => Frame("ConVarChange", $"'Name':'{name}','Value':'{value}'");
        // The tick rate is playback ticks over playback time: 640 / 10 = 64. The halftime round of
        // 13 is the round after the first 12 of 24 max rounds.
        var match = RunWithHeader("{'ServerName':'FACEIT.com server','MapName':'cs_test','PlaybackTime':10,'PlaybackTicks':640}",
            ConVar("mp_maxrounds", "24"), ConVar("mp_roundtime_hostage", "1.75"), ConVar("mp_roundtime_defuse", "long"),
            ConVar("game_type", "1"), ConVar("game_mode", "2"), ConVar("mp_startmoney", "1000")).Match;

        Assert.Equal(DemoSource.FaceIt, match.Source);
        Assert.Equal("cs_test", match.Map.Name);
        Assert.Equal(64, match.TickRate);
        Assert.Equal(13, match.HalftimeRound);
        // The defuse round time "long" is not a number, so Defuse stays 0, and GetRoundTime is
        // expected to give the hostage value 1.75.
        Assert.Equal(1.75f, match.GetRoundTime());
        Assert.Equal(0, match.RoundTime.Defuse);
        // Game type 1 with mode 2 maps to Deathmatch, while an unmapped pair such as type 1 with
        // mode 9 gives Unknown.
        Assert.Equal(MatchGameModes.Deathmatch, match.MatchGameMode.MatchGameModes);
        Assert.Equal(1000, match.StartingMoney);
        Assert.Equal(MatchGameModes.Unknown, new MatchGameMode { GameType = 1, GameMode = 9 }.MatchGameModes);
    }

    [Fact]
    public void RoundsCountThroughTheOfficialEndAndSidesSwitchAfterTheLastRoundOfTheHalf()
    {
        // After two RoundOfficiallyEnd frames the count is expected at 3, even though more
        // RoundStart frames appear. The clan names arrive swapped after the last round of the
        // half, so Alpha now plays T.
        var match = Run([.. Start, Frame("RoundStart"), .. End(), Frame("RoundStart"), Frame("RoundAnnounceMatchStarted"),
            Frame("LastRoundHalf"), Frame("RoundEnd", "'Winner':'Terrorist'"), Frame("RoundStart"), Frame("RoundOfficiallyEnd"),
            "{'CTClanName':'Bravo','TClanName':'Alpha'}", Frame("RoundStart")]).Match;

        Assert.Equal(3, match.CurrentRound);
        Assert.True(match.Switched);
        // After the switch, side B (Bravo) is expected on CT while player 1 keeps side A. GetTeam
        // maps that side back to CT for round 1 and to T from the halftime round on.
        Assert.Equal(MatchTeamSide.TeamB, match.GetTeamSide(Team.CounterTerrorist));
        Assert.Equal(MatchTeamSide.TeamA, match.GetTeamSide(1));
        Assert.Equal("Alpha", match.GetTeamName(MatchTeamSide.TeamA));
        Assert.Equal(Team.CounterTerrorist, match.GetTeam(1, 1));
        Assert.Equal(Team.Terrorist, match.GetTeam(1, match.HalftimeRound));
    }

    [Fact]
    public void SidesChangeInWarmupButNotOnceTheMatchStarted()
    {
        string Join(int player, string team) => Frame("PlayerTeam", $"'Swapped':{player},'NewTeam':'{team}'");
        // Player 5 goes to spectators and gets no side. Players 3 and 4 join CT during warmup, so
        // they become side A. Player 4's move to T after MatchStarted leaves it on side A.
        var match = Run([.. Teams, Players(P(5)), Join(5, "Spectate"), Join(3, "CounterTerrorist"), Join(4, "CounterTerrorist"),
            Frame("MatchStarted"), Join(4, "Terrorist")]).Match;

        Assert.Null(match.GetTeamSide(5));
        Assert.Equal(MatchTeamSide.TeamA, match.GetTeamSide(3));
        Assert.Equal(MatchTeamSide.TeamA, match.GetTeamSide(4));
    }

    [Fact]
    public void FaceitLiveMessageStartsTheMatchAndAKnifeRoundHoldsBackTheStartEvent()
    {
        string knife = Frame("SayText", "'Text':'[FACEIT^] KNIFE!'");

        // The knife chat message makes the next MatchStarted wait until a round has ended. In the
        // last run the knife round itself is not counted, so the first live round is 1.
        var live = Run(Frame("SayText", "'Text':'[FACEIT^] LIVE!'")).Match;
        var held = Run(knife, Frame("MatchStarted")).Match;
        var afterKnifeRound = Run(knife, Frame("MatchStarted"), Frame("RoundEnd"), Frame("MatchStarted")).Match;
        var firstLiveRound = Run([knife, Frame("RoundStart"), .. End(), Frame("MatchStarted"), Frame("RoundStart")]).Match;

        Assert.True(live.IsMatchStarted);
        Assert.Equal(1, live.CurrentRound);
        Assert.False(held.IsMatchStarted);
        Assert.True(afterKnifeRound.IsMatchStarted);
        Assert.Equal(1, firstLiveRound.CurrentRound);
    }
}
