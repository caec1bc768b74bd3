/*
 * Checks chat, rank updates and party grouping from scripted frames. SayText counts as a server
 * message and SayText2 with IsChatAll false as team-only. A reservation must list ten accounts.
 */
using SourceUtils.Demo.Data;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class ChatAndEndOfMatchTests
{
    /// <summary>
    /// Account ids in a reservation are added to this base to give the 64-bit Steam ids that
    /// parties list.
    /// </summary>
    private const ulong SteamIdBase = 76561197960265728;

    private static string Reservation(string accountIds, string partyIds) =>
        Frame("ServerRankRevealAll", "'ServerRankRevealAll':{'Reservation':{'AccountIds':[" + accountIds + "],'PartyIds':[" + partyIds + "]}}");

    [Fact]
    public void CollectsChatRankUpdatesAndPartiesPerTeam()
    {
        var match = Run([.. Teams, Frame("SayText", "'Text':'warmup ends'"), Frame("SayText2", "'Sender':1,'Text':'glhf','IsChatAll':true"),
            Frame("SayText2", "'Sender':2,'Text':'rush b','IsChatAll':false"),
            Frame("RankUpdate", "'SteamId':1,'RankOld':5,'RankNew':6,'WinCount':40,'RankChange':1.5"),
            Frame("ServerRankRevealAll", "'ServerRankRevealAll':{}"), Reservation("1,2,3,4,5,6,7,8,9,10", "4,0,4,9,9,4,4,0,0,0")]);

        Assert.Equal([new ChatMessage(true, false, "warmup ends"), new ChatMessage(false, false, "glhf"), new ChatMessage(false, true, "rush b")], match.Chat.Messages);
        var rank = Assert.Single(match.EndOfMatch.RankUpdates);
        Assert.Equal((1UL, 5, 6, 40, 1.5f), (rank.SteamId, rank.RankOld, rank.RankNew, rank.WinCount, rank.RankChange));
        // Party ids 4,0,4,9,9 cover the first five accounts (TeamA) and 4,4,0,0,0 the rest
        // (TeamB). Id 0 forms no party, and the shared id 4 gives one party per side.
        Assert.Equal([(4u, MatchTeamSide.TeamA), (9, MatchTeamSide.TeamA), (4, MatchTeamSide.TeamB)], match.EndOfMatch.MatchParties.Select(p => (p.PartyId, p.TeamSide)));
        Assert.Equal([SteamIdBase + 1, SteamIdBase + 3], match.EndOfMatch.MatchParties[0].Players);
        Assert.Equal([SteamIdBase + 6, SteamIdBase + 7], match.EndOfMatch.MatchParties[2].Players);
    }

    [Fact]
    public void AReservationWithoutTenPlayersIsRejected()
    {
        // Assert.Throws requires the thrown type to be exactly Exception.
        var error = Assert.Throws<Exception>(() => Run(Reservation("1,2,3,4,5,6,7,8,9", "0,0,0,0,0,0,0,0,0")));

        Assert.Contains("Count != 10", error.Message);
    }
}
