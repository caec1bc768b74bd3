/*
 * Checks round types and per-player money from scripted rounds. The asserted types put boundaries
 * at 5000, 10000 and 20000 of team equipment value, and each exact boundary value takes the higher
 * type.
 */
using SourceUtils.Demo.Data;
using SourceUtils.Demo.Data.Economy;
using static SourceUtils.Tests.TestMatch;

namespace SourceUtils.Tests;

public class EconomyAnalyzerTests
{
    /// <summary>
    /// A round in which player 1 (TeamA) and player 3 (TeamB) hold the given equipment values.
    /// </summary>
    private static string[] Round(int teamA, int teamB) =>
    [
        Frame("RoundStart"),
        Players(P(1, $"'RoundStartEquipmentValue':{teamA},'FreezetimeEndEquipmentValue':{teamA}"), P(3, $"'RoundStartEquipmentValue':{teamB},'FreezetimeEndEquipmentValue':{teamB}")),
        .. End()
    ];

    [Fact]
    public void RoundTypesFollowTheFreezeTimeEndValueOutsidePistolRounds()
    {
        // Rounds are keyed from 1: the first End() closes pistol round 1, then rounds 2 to 4 each
        // test one boundary from both sides.
        var rounds = Run([.. Start, .. End(), .. Round(4999, 5000), .. Round(9999, 10000), .. Round(20000, 19999)]).Economy.RoundEconomies.GetAll();

        Assert.Equal((RoundType.Pistol, RoundType.Pistol), (rounds[1].TeamEconomy.TeamA.Type, rounds[1].TeamEconomy.TeamB.Type));
        Assert.Equal((RoundType.Eco, RoundType.SemiEco), (rounds[2].TeamEconomy.TeamA.Type, rounds[2].TeamEconomy.TeamB.Type));
        Assert.Equal((RoundType.SemiEco, RoundType.SemiBuy), (rounds[3].TeamEconomy.TeamA.Type, rounds[3].TeamEconomy.TeamB.Type));
        Assert.Equal((RoundType.FullBuy, RoundType.SemiBuy), (rounds[4].TeamEconomy.TeamA.Type, rounds[4].TeamEconomy.TeamB.Type));
        // In these rounds TroubledTeam is the side with the lower type: TeamA's SemiEco against
        // SemiBuy in round 3, and TeamB's SemiBuy against FullBuy in round 4.
        Assert.Equal(MatchTeamSide.TeamA, rounds[3].TroubledTeam);
        Assert.Equal(MatchTeamSide.TeamB, rounds[4].TroubledTeam);
        Assert.Equal(20000, rounds[4].TeamEconomy.TeamA.TotalEquipmentValue);
    }

    [Fact]
    public void MoneySpentIsAddedBackToStartingMoneyAndADroppedDefaultPistolIsTakenOff()
    {
        string Money(int player, int oldAccount, int newAccount) =>
            Frame("PlayerMoneyChanged", $"'Player':{player},'OldAccount':{oldAccount},'NewAccount':{newAccount}");
        string Weapon(string eventName, int player, string weapon) => Frame(eventName, $"'Player':{player},'Weapon':{{'Weapon':'{weapon}'}}");

        var economy = Run([.. Start, Players(P(1, "'IsInBuyZone':true,'Money':300,'RoundStartEquipmentValue':200"), P(2, "'IsInBuyZone':true"), P(3, "'IsInBuyZone':true"), P(4)),
            Money(1, 800, 300), Money(2, 0, 800), Weapon("PlayerDropWeapon", 1, "USP"), Weapon("PlayerDropWeapon", 2, "Glock"),
            Weapon("PlayerDropWeapon", 3, "Glock"), Weapon("PlayerPickWeapon", 3, "Glock"), Weapon("PlayerDropWeapon", 4, "Glock"),
            Frame("FreezetimeEnded"), .. End()]).Economy;
        var players = economy.PlayerEconomies.GetAll()[1];

        // Player 1's move from 800 to 300 spends 500; the 300 left plus that 500 gives the
        // expected starting money of 800.
        Assert.Equal(800, players[1].StartingMoney);
        Assert.Equal(500, players[1].TotalEquipmentValue);
        Assert.Empty(players[2].MoneySpent);
        // Only player 1's USP drop is expected to count. The other drops differ by a later pickup
        // (player 3), no buy zone (player 4) or a Glock (player 2).
        Assert.Equal((true, false, false, false), (players[1].DroppedDefaultPistol, players[2].DroppedDefaultPistol, players[3].DroppedDefaultPistol, players[4].DroppedDefaultPistol));
    }
}
