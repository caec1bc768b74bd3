/*
 * Tracks spending and equipment value per player and per team for each round. Parser handlers are
 * attached only once MatchStarted fires, and they fill the current round's PlayerEconomy entries
 * while the round runs. At round end, equipment values are refreshed, summed per team side, and
 * used to classify each team's buy and pick the weaker side.
 */
using System;
using System.Linq;
using DemoInfo;
using Serilog;
using SourceUtils.Demo.Data;
using SourceUtils.Demo.Data.Economy;
using SourceUtils.Demo.Generic;

namespace SourceUtils.Demo.Analyzers;

public class EconomyAnalyzer : GenericDemoAnalyzer
{
    private readonly MatchAnalyzer _matchAnalyzer;

    public EconomyAnalyzer(MatchAnalyzer matchAnalyzer)
    {
        _matchAnalyzer = matchAnalyzer;

        // Both collections find the current round through this delegate on each access, so every
        // entry lands in whichever round _matchAnalyzer reports when the event fires.
        PlayerEconomies = new RoundPlayerCollection<PlayerEconomy>(true, () => _matchAnalyzer.CurrentRound);
        RoundEconomies = new RoundCollection<RoundEconomy>(true, () => _matchAnalyzer.CurrentRound);
    }

    public RoundPlayerCollection<PlayerEconomy> PlayerEconomies { get; }
    public RoundCollection<RoundEconomy> RoundEconomies { get; }

    public override void Setup()
    {
        _matchAnalyzer.MatchStarted += (_, _) =>
        {
            Parser.FreezetimeEnded += (sender, e) =>
            {
                foreach (var p in Parser.PlayingParticipants)
                {
                    // Starting money is rebuilt as the money left plus the positive spending
                    // logged so far; e.g. 300 left after spending 500 gives 800.
                    PlayerEconomies.GetCurrentRound()[p.SteamId].StartingMoney =
                        p.Money + PlayerEconomies.GetCurrentRound()[p.SteamId].MoneySpent.Where(ms => ms > 0).Sum();
                }
            };
            Parser.PlayerMoneyChanged += (sender, e) =>
            {
                // A positive value is spending and a negative value is income; both are stored,
                // but the sums over MoneySpent keep only values above zero.
                var moneySpent = e.OldAccount - e.NewAccount;

                // A change that lands exactly on the match starting money during pistol-round
                // freeze time is not counted as spending.
                if (e.NewAccount == _matchAnalyzer.StartingMoney && _matchAnalyzer.IsPistolRound && _matchAnalyzer.IsFreezetime)
                    return;

                Log.Debug("[{Tick}]: Spending {MoneySpent} in Round {Round} by {PlayerName} ({OldAccount}, {NewAccount})", Parser.IngameTick, moneySpent, _matchAnalyzer.CurrentRound, e.Player.Name, e.OldAccount, e.NewAccount);
                PlayerEconomies.GetCurrentRound()[e.Player.SteamId].MoneySpent.Add(moneySpent);
            };
            Parser.PlayerDropWeapon += (sender, e) =>
            {
                // Only the side's default pistol counts: the Glock for Terrorists and the USP for
                // Counter-Terrorists. Dropping it in the buy zone sets the flag, which makes
                // TotalEquipmentValue subtract 200, and picking one up clears it.
                if (!e.Player.IsInBuyZone)
                    return;
                if (e.Weapon.Weapon == EquipmentElement.Glock && e.Player.Team == Team.Terrorist || e.Weapon.Weapon == EquipmentElement.USP && e.Player.Team == Team.CounterTerrorist)
                    PlayerEconomies.GetCurrentRound()[e.Player.SteamId].DroppedDefaultPistol = true;
            };
            Parser.PlayerPickWeapon += (sender, e) =>
            {
                if (e.Weapon.Weapon == EquipmentElement.Glock && e.Player.Team == Team.Terrorist || e.Weapon.Weapon == EquipmentElement.USP && e.Player.Team == Team.CounterTerrorist)
                    PlayerEconomies.GetCurrentRound()[e.Player.SteamId].DroppedDefaultPistol = false;
            };
            Parser.EquipmentValueChanged += (sender, e) =>
            {
                PlayerEconomies.GetCurrentRound()[e.Player.SteamId].PlayerEquipmentValues.Add(e.NewValue);
            };
            Parser.RoundEnd += (sender, e) =>
            {
                // Must run first, because the team sums below read the per-player values that
                // UpdateEquipmentValues copies in.
                UpdateEquipmentValues();
                var roundEco = RoundEconomies.GetCurrentRound();
                roundEco.TeamEconomy.ForEach((t, matchTeamSide) =>
                {
                    var playersOnTeam = PlayerEconomies.GetCurrentRound().GetAll().Where(p => _matchAnalyzer.GetTeamSide(p.Key) == matchTeamSide).ToArray();
                    t.TotalEquipmentValue = playersOnTeam.Sum(kvp => kvp.Value.TotalEquipmentValue);
                    t.FreezeTimeEndEquipmentValue = playersOnTeam.Sum(kvp => kvp.Value.FreezeTimeEndEquipmentValue);
                    var eqVal = t.FreezeTimeEndEquipmentValue;
                    if (_matchAnalyzer.IsPistolRound)
                    {
                        t.Type = RoundType.Pistol;
                    }
                    else
                    {
                        // On non-pistol rounds, the buy type comes from the freeze-time-end value:
                        // below 5000 is Eco, below 10000 SemiEco, below 20000 SemiBuy, otherwise
                        // FullBuy; e.g. 7500 gives SemiEco.
                        if (eqVal < 5000)
                            t.Type = RoundType.Eco;
                        else if (eqVal < 10000)
                            t.Type = RoundType.SemiEco;
                        else if (eqVal < 20000)
                            t.Type = RoundType.SemiBuy;
                        else
                            t.Type = RoundType.FullBuy;
                    }

                    Log.Information("[{Round}] Round Economy {Type}, {Team}, Starting Money: {Money}", _matchAnalyzer.CurrentRound, t.Type, _matchAnalyzer.GetTeamName(matchTeamSide), playersOnTeam.Select(kvp => kvp.Value.StartingMoney).Sum());
                });
                // The side with the lower total equipment value is marked troubled, and a tie
                // marks TeamA.
                roundEco.TroubledTeam = roundEco.TeamEconomy[MatchTeamSide.TeamA].TotalEquipmentValue > roundEco.TeamEconomy[MatchTeamSide.TeamB].TotalEquipmentValue
                    ? MatchTeamSide.TeamB
                    : MatchTeamSide.TeamA;
            };
        };
    }

    public void UpdateEquipmentValues()
    {
        foreach (var player in Parser.PlayingParticipants)
        {
            PlayerEconomies.GetCurrentRound()[player.SteamId].StartingEquipmentValue =
                player.RoundStartEquipmentValue;

            PlayerEconomies.GetCurrentRound()[player.SteamId].FreezeTimeEndEquipmentValue =
                player.FreezetimeEndEquipmentValue;
        }
    }

    public override void TearDown()
    {
    }
}
