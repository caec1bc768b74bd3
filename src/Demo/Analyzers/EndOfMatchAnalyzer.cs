/*
 * Gathers end-of-match data from parser events. Each rank update is logged and appended to
 * RankUpdates. The server rank reveal turns the reservation's account and party id lists into
 * MatchParty groups through MatchPartyAnalyzer. That class splits the ten ids into two teams of
 * five and collects the players who share a nonzero party id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DemoInfo;
using Serilog;
using SourceUtils.Demo.Data;

namespace SourceUtils.Demo.Analyzers;

public class EndOfMatchAnalyzer : GenericDemoAnalyzer
{
    public EndOfMatchAnalyzer()
    {

    }

    public List<RankUpdate> RankUpdates { get; } = new();
    public List<MatchParty> MatchParties { get; private set; } = new();

    public override void Setup()
    {
        Parser.RankUpdate += Parser_RankUpdate;
        Parser.ServerRankRevealAll += Parser_ServerRankRevealAll;
    }

    public override void TearDown()
    {
        Parser.RankUpdate -= Parser_RankUpdate;
        Parser.ServerRankRevealAll -= Parser_ServerRankRevealAll;
    }

    private void Parser_RankUpdate(object? sender, RankUpdateEventArgs e)
    {
        var rankUpdate = new RankUpdate
        {
            SteamId = (ulong)e.SteamId,
            RankOld = e.RankOld,
            RankNew = e.RankNew,
            WinCount = e.WinCount,
            RankChange = e.RankChange
        };
        Logger.Debug("Rank Update {@RankUpdate}", rankUpdate);
        RankUpdates.Add(rankUpdate);
    }

    private void Parser_ServerRankRevealAll(object? sender, ServerRankRevealAllEventArgs e)
    {
        // Without a reservation the event is ignored and any earlier MatchParties list is kept;
        // otherwise the list is replaced, not merged.
        if (e.ServerRankRevealAll.Reservation == null)
            return;

        MatchParties =  MatchPartyAnalyzer.FromAccountPartyIds(
            e.ServerRankRevealAll.Reservation.AccountIds,
            e.ServerRankRevealAll.Reservation.PartyIds);
    }
    

}

public static class MatchPartyAnalyzer
{
    private const int TEAM_PLAYER_NUMBER = 5;
    private const ulong VALVE_MAGIC_NUMBER = 76561197960265728L;
    /// <summary>
    /// Throws when either list is null or does not hold exactly ten entries. The first five
    /// positions form TeamA's parties and the next five form TeamB's.
    /// </summary>
    public static List<MatchParty> FromAccountPartyIds(List<uint>? accountIds, List<uint>? partyIds)
    {
        if (accountIds == null)
            throw new ArgumentNullException(nameof(accountIds));
        if (partyIds == null)
            throw new ArgumentNullException(nameof(partyIds));
        // Must have total of 10 account ids and party ids
        if (accountIds.Count != 2 * TEAM_PLAYER_NUMBER || partyIds.Count != 2 * TEAM_PLAYER_NUMBER)
            throw new Exception("Invalid Server Rank Reveal All Event, Count != " + 2* TEAM_PLAYER_NUMBER);
        var matchParties = new List<MatchParty>();
        matchParties.AddRange(AddMatchParties(accountIds, partyIds, 0*TEAM_PLAYER_NUMBER, MatchTeamSide.TeamA));
        matchParties.AddRange(AddMatchParties(accountIds, partyIds, 1 * TEAM_PLAYER_NUMBER, MatchTeamSide.TeamB));
        return matchParties;
    }

    private static List<MatchParty> AddMatchParties(List<uint> accountIds, List<uint> partyIds, int start, MatchTeamSide teamSide)
    {
        var teamAccIds = accountIds.Skip(start).Take(TEAM_PLAYER_NUMBER).ToArray(); // player account ids
        var teamPartyIds = partyIds.Skip(start).Take(TEAM_PLAYER_NUMBER).ToArray(); // player party ids; 0 means no party
        var parties = new List<MatchParty>();

        // Groups positions by party id in order of first appearance; e.g. party ids 7,0,7,3,3 give
        // party 7 with positions 0 and 2 and party 3 with positions 3 and 4, while position 1
        // joins no party.
        for (int i = 0; i < teamAccIds.Length; i++)
        {
            uint partyId = teamPartyIds[i];

            if (partyId == 0) // skip 0 party ids
                continue;
            MatchParty? party = parties.FirstOrDefault(mp => mp.PartyId == partyId);
            if (party == null)
            {
                party = new MatchParty
                {
                    PartyId = partyId,
                    TeamSide = teamSide
                };
                parties.Add(party);
            }

            uint accId = teamAccIds[i];
            // The constant is a ulong, so the uint account id is widened before the addition.
            party.Players.Add(VALVE_MAGIC_NUMBER + accId);
        }

        return parties;
    }
}
