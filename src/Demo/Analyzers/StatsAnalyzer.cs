/*
 * Counts per-player and per-team match statistics from demo parser events, but only after the
 * MatchAnalyzer reports that the match has started. Setup subscribes the handlers and TearDown
 * removes them, then logs an error if either side's counted score differs from the parser's score.
 * Parser_PlayerKilled classifies each kill as a suicide, team kill, trade or entry kill and hands
 * it to ProcessPlayerKilledStats, which updates Stats and raises PlayerKilledStats. The per-round
 * KAST and trade state is used and then cleared at each round end. A round that ends before the
 * match starts only records its winner's clan name, which is applied to TeamA or TeamB at match
 * start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DemoInfo;
using SourceUtils.Demo.Data;

namespace SourceUtils.Demo.Analyzers
{
    public class StatsAnalyzer : GenericDemoAnalyzer
    {
        /// <summary>
        /// Static and mutable, so it is shared by all instances. It is measured in
        /// Parser.CurrentTime units: a victim's earlier kill at 30.0 makes a death at 34.5 a trade
        /// (4.5 &lt; 5), but a death at 35.0 is not.
        /// </summary>
        public static float TradeTime = 5f;

        /// <summary>
        /// Per-round KAST flags keyed by long steam id. An entry appears when a player dies, kills
        /// or assists, and a player without an entry at round end counts as KAST.
        /// </summary>
        private readonly Dictionary<long, KastOptions> _kastStats = new();

        /// <summary>
        /// Every enemy kill of the current round, searched by killer to find out whether a new
        /// victim's own kill is being avenged.
        /// </summary>
        private readonly List<TradeOption> _tradeOptions = new();

        /// <summary>
        /// Only Reason is written, at every round end, and Parser_WinPanelMatch reads it to detect
        /// a surrender.
        /// </summary>
        private readonly Round _lastRound = new();
        /// <summary>
        /// Receives stats for steam id 0, so those players never appear in Stats.
        /// </summary>
        private readonly PlayerStats _untrackedPlayerStats = new();

        /// <summary>
        /// Set by the first enemy kill of a round and reset only at the official round end.
        /// </summary>
        private bool _entryKillHappened;

        /// <summary>
        /// Clan name of the last pre-match round winner. It is consumed and cleared when the match
        /// starts.
        /// </summary>
        private string? _knifeRoundWinner;

        private readonly MatchAnalyzer _matchAnalyzer;

        public StatsAnalyzer(MatchAnalyzer matchAnalyzer)
        {
            _matchAnalyzer = matchAnalyzer;
        }

        /// <summary>
        /// Example: scores 13 and 9 give 4.
        /// </summary>
        public int RoundDifference => Math.Abs(TeamA.Score - TeamB.Score);

        /// <summary>
        /// Counts only match rounds whose winner is not Team.Spectate.
        /// </summary>
        public int Rounds { get; private set; }

        /// <summary>
        /// True from RoundEnd until the next RoundStart, whether or not the match has started.
        /// </summary>
        public bool RoundEnded { get; private set; }

        /// <summary>
        /// Keyed by ulong while _kastStats and TradeOption use long, so the code casts between the
        /// two.
        /// </summary>
        public Dictionary<ulong, PlayerStats> Stats { get; } = new();

        public MatchTeam TeamA { get; } = new();

        public MatchTeam TeamB { get; } = new();

        public Team TeamASide { get; private set; }

        public event EventHandler<PlayerKilledStatsEventArgs> PlayerKilledStats;

        public override void Setup()
        {
            _matchAnalyzer.MatchStarted += MatchAnalyzer_MatchStarted;

            // Indicators
            Parser.PlayerKilled += Parser_PlayerKilled;
            Parser.RoundMVP += Parser_RoundMVP;
            Parser.PlayerHurt += Parser_PlayerHurt;

            // General
            Parser.RoundStart += Parser_RoundStart;
            Parser.WinPanelMatch += Parser_WinPanelMatch;
            Parser.RoundEnd += Parser_RoundEnd;
            Parser.RoundOfficiallyEnd += Parser_RoundOfficiallyEnd;
            Parser.TeamScoreChange += Parser_TeamScoreChange;
        }

        public override void TearDown()
        {
            _matchAnalyzer.MatchStarted -= MatchAnalyzer_MatchStarted;

            // Indicators
            Parser.PlayerKilled -= Parser_PlayerKilled;
            Parser.RoundMVP -= Parser_RoundMVP;
            Parser.PlayerHurt -= Parser_PlayerHurt;

            // General
            Parser.RoundStart -= Parser_RoundStart;
            Parser.WinPanelMatch -= Parser_WinPanelMatch;
            Parser.RoundEnd -= Parser_RoundEnd;
            Parser.RoundOfficiallyEnd -= Parser_RoundOfficiallyEnd;
            Parser.TeamScoreChange -= Parser_TeamScoreChange;

            // GetTeam maps through MatchAnalyzer's current side assignment and throws
            // InvalidDataException for an unmapped side.
            if (GetTeam(Team.CounterTerrorist).Score != Parser.CTScore)
            {
                Logger.Error(
                    "Failed to count Score of {Team}, Counted: {CountedScore}, Actual: {ActualScore}",
                    Team.CounterTerrorist,
                    GetTeam(Team.CounterTerrorist).Score,
                    Parser.CTScore
                );
            }

            if (GetTeam(Team.Terrorist).Score != Parser.TScore)
            {
                Logger.Error(
                    "Failed to count Score of {Team}, Counted: {CountedScore}, Actual: {ActualScore}",
                    Team.Terrorist,
                    GetTeam(Team.Terrorist).Score,
                    Parser.TScore
                );
            }
        }

        private void MatchAnalyzer_MatchStarted(object? sender, MatchStartedEventArgs e)
        {
            Logger.Debug("Match Started");

            // TeamA is defined as whichever clan is on the CT side at match start.
            TeamASide = Team.CounterTerrorist;

            TeamA.Name = Parser.CTClanName;
            TeamB.Name = Parser.TClanName;

            // If the stored name matches neither clan, an error is logged and the name is still
            // discarded.
            if (_knifeRoundWinner is not null)
            {
                if (TeamA.Name == _knifeRoundWinner)
                {
                    TeamA.WonKnifeRound = true;
                }
                else if (TeamB.Name == _knifeRoundWinner)
                {
                    TeamB.WonKnifeRound = true;
                }
                else
                {
                    Logger.Error("Couldn't find knife round winner");
                }

                _knifeRoundWinner = null;
            }
        }

        private void Parser_PlayerKilled(object sender, PlayerKilledEventArgs e)
        {
            // Kills before the match starts are ignored entirely, including for KAST.
            if (!_matchAnalyzer.IsMatchStarted)
            {
                return;
            }

            Logger.Debug("Player {@Killer} killed {@Victim}", e.Killer, e.Victim);

            // The victim's KAST entry is created even for kills by the world, and marked as not
            // survived before they return.
            if (!_kastStats.ContainsKey(e.Victim.SteamId))
            {
                _kastStats.Add(e.Victim.SteamId, new KastOptions());
            }
            _kastStats[e.Victim.SteamId].Survive = false;

            if (e.Killer is null)
            {
                return; // No stats possible. Could be a worlddamage or something
            }

            // Creates the killer's entry here because ProcessPlayerKilledStats indexes it directly
            // and would throw KeyNotFoundException without it.
            if (!_kastStats.ContainsKey(e.Killer.SteamId))
            {
                _kastStats.Add(e.Killer.SteamId, new KastOptions());
            }

            var eventArgs =
                new PlayerKilledStatsEventArgs(e.Killer, e.Victim)
                {
                    Assister = e.Assister, IsHeadshot = e.Headshot, KillTime = Parser.CurrentTime,
                    IsAttackerBlind = e.AttackerBlind, IsNoScope = e.NoScope,
                    IsThroughSmoke = e.ThroughSmoke, IsFlashAssist = e.AssistedFlash,
                };

            // Only the flag is decided here; ProcessPlayerKilledStats updates the counters that
            // belong to each kind of kill.
            if (e.Killer == e.Victim)
            {
                eventArgs.IsSuicide = true;
            }
            else if (e.Killer.Team == e.Victim.Team)
            {
                eventArgs.IsTeamKill = true;
            }
            else
            {
                // Marks the kill as a trade if the victim had killed someone within TradeTime.
                // ProcessPlayerKilledStats runs the same search again to credit the trade stats.
                foreach (TradeOption tradeOption in _tradeOptions.Where(val => val.Killer == e.Victim.SteamId))
                {
                    if (Parser.CurrentTime - tradeOption.KillTime < TradeTime)
                    {
                        eventArgs.IsTradeKill = true;
                        break;
                    }
                }

                // Suicides and team kills do not use up the round's entry kill.
                if (!_entryKillHappened)
                {
                    _entryKillHappened = true;
                    eventArgs.IsEntryKill = true;
                }
            }

            ProcessPlayerKilledStats(eventArgs);
        }

        private void Parser_RoundMVP(object sender, RoundMVPEventArgs e)
        {
            if (!_matchAnalyzer.IsMatchStarted)
            {
                return;
            }

            // GetStats creates the player's entry on demand.
            GetStats(e.Player).MVPs++;
        }

        private void Parser_PlayerHurt(object sender, PlayerHurtEventArgs e)
        {
            if (!_matchAnalyzer.IsMatchStarted)
            {
                return;
            }

            // Negative health is only logged, and processing continues.
            if (e.Health < 0)
            {
                Logger.Error("Trying to analyze PlayerHurt with below 0 health {e}", e);
            }

            // Damage is capped at the victim's current Hp: Hp 30 with HealthDamage 80 credits 30.
            int damage = e.Player.Hp < e.HealthDamage ? e.Player.Hp : e.HealthDamage;

            // Only logged; the damage is still credited.
            if (damage > 100)
            {
                Logger.Error("Damage exceeds 100 {e}", e);
            }

            if (e.Attacker is not null)
            {
                // Self-damage also lands here, because the player and the attacker share a team.
                if (e.Player.Team == e.Attacker.Team)
                {
                    GetStats(e.Attacker).TotalTeamDamage += damage;
                }
                else
                {
                    GetStats(e.Attacker).TotalDamage += damage;
                }
            }
            else
            {
                // Damage without an attacker is credited to nobody.
                Logger.Debug("Omitting Damage Round: {Round}, Tick: {Tick} {@e}", Parser.CurrentRound,
                    Parser.CurrentTick, e);
            }
        }

        private void Parser_RoundStart(object sender, RoundStartedEventArgs e)
        {
            Logger.Debug("Round started {@e}", e);

            RoundEnded = false;
        }

        private void Parser_WinPanelMatch(object sender, WinPanelMatchEventArgs e)
        {
            // There could be a team reconnect, so the team winner doesn't get a win
            if (_lastRound.Reason is RoundEndReason.CTSurrender)
            {
                GetTeam(Team.CounterTerrorist).Surrender = true;
                GetTeam(Team.Terrorist).Win = true;
            }
            else if (_lastRound.Reason is RoundEndReason.TerroristsSurrender)
            {
                GetTeam(Team.Terrorist).Surrender = true;
                GetTeam(Team.CounterTerrorist).Win = true;
            }
            else
            {
                // Without a surrender the higher counted score wins, and a tie sets no Win flag.
                if (TeamA.Score > TeamB.Score)
                {
                    TeamA.Win = true;
                }
                else if (TeamB.Score > TeamA.Score)
                {
                    TeamB.Win = true;
                }
            }
        }

        private void Parser_TeamScoreChange(object? sender, TeamScoreChangeEventArgs e)
        {
            Logger.Debug("TeamScoreChange {@e}", e);

            if (!_matchAnalyzer.IsMatchStarted)
            {
                return;
            }

            MatchTeam team = GetTeam(e.Team);

            // Reconciles the counted score with the parser's score. With a count of 7, old 7 and
            // new 8, a round end was missed, so the count becomes 8. A count of 8 already matches.
            // A count of 6 throws.
            if (team.Score == e.OldScore)
            {
                Logger.Warning("Missing Round End in Demo");
                team.Score = e.NewScore;
            }
            else if (team.Score != e.NewScore)
            {
                Logger.Error("Invalid counted Score {Score} != {NewScore}", team.Score, e.NewScore);
                throw new Exception("Counted Score is invalid to the internal parser Score");
            }
        }

        private MatchTeam GetTeam(Team team)
        {
            // Maps the parser side to TeamA or TeamB through MatchAnalyzer, and any other result
            // throws.
            return _matchAnalyzer.GetTeamSide(team) switch
            {
                MatchTeamSide.TeamA => TeamA,
                MatchTeamSide.TeamB => TeamB,
                _ => throw new InvalidDataException()
            };
        }

        public MatchTeam? GetKnifeRoundWinner()
        {
            // TeamA is checked first if both flags are set.
            if (TeamA.WonKnifeRound)
            {
                return TeamA;
            }

            if (TeamB.WonKnifeRound)
            {
                return TeamB;
            }

            return null;
        }

        private void Parser_RoundEnd(object sender, RoundEndedEventArgs e)
        {
            Logger.Debug("Round ended {@e}", e);

            RoundEnded = true;

            // Recorded before the match-start check, so the surrender check always sees the latest
            // round's reason.
            _lastRound.Reason = e.Reason;

            if (!_matchAnalyzer.IsMatchStarted)
            {
                // Any other winner keeps the previously stored name.
                if (e.Winner == Team.Terrorist)
                {
                    _knifeRoundWinner = Parser.TClanName;
                }
                else if (e.Winner == Team.CounterTerrorist)
                {
                    _knifeRoundWinner = Parser.CTClanName;
                }

                return;
            }

            // A Spectate winner adds no score and no round, but the player loop below still runs.
            if (e.Winner != Team.Spectate)
            {
                Rounds++;

                MatchTeam winner = GetTeam(e.Winner);

                winner.Score++;

                Logger.Debug("{TeamName} scored {Score}", winner.Name, winner.Score);
            }

            Logger.Debug("TeamA: {A}, TeamB: {B}", TeamA.Score, TeamB.Score);

            foreach (KeyValuePair<ulong, PlayerStats> playerStats in Stats)
            {
                // Assigned rather than incremented, so each tracked player ends with the match's
                // round total; players not yet in Stats get neither rounds nor KAST.
                playerStats.Value.Rounds = Rounds; // count that player played this round

                if (_kastStats.TryGetValue((long)playerStats.Key, out KastOptions? kastOptions))
                {
                    // A player who died still counts if they killed, assisted or were traded this
                    // round.
                    if (kastOptions.IsKast)
                    {
                        GetStats(playerStats.Key).KastCounter++;
                    }
                }
                else
                {
                    // if empty = player was not killed or killed someone => Survived
                    GetStats(playerStats.Key).KastCounter++;
                }
            }

            // Clearing these keeps trades and KAST from carrying into the next round.
            _tradeOptions.Clear();
            _kastStats.Clear();
        }

        private void Parser_RoundOfficiallyEnd(object sender, RoundOfficiallyEndedEventArgs e)
        {
            // Reset here rather than at RoundEnd, so kills made after RoundEnd but before the
            // official end cannot become the next round's entry kill.
            _entryKillHappened = false;
        }

        private PlayerStats GetStats(Player p)
        {
            return GetStats((ulong)p.SteamId);
        }

        private PlayerStats GetStats(ulong steamId)
        {
            // Steam id 0 shares one untracked entry that is never added to Stats.
            if (steamId == 0)
            {
                return _untrackedPlayerStats;
            }

            if (!Stats.ContainsKey(steamId))
            {
                Stats.Add(steamId, new PlayerStats());
            }

            if (Stats.ContainsKey(steamId))
            {
                return Stats[steamId];
            }

            throw new Exception($"Unable to provide stats for SteamId {steamId}");
        }

        private void ProcessPlayerKilledStats(PlayerKilledStatsEventArgs e)
        {
            // Only the killer's side is recorded here, from MatchAnalyzer at the moment of the
            // kill. A warning is logged when an existing value changes.
            if (GetStats(e.Killer).Team != _matchAnalyzer.GetTeamSide(e.Killer.Team))
            {
                if (GetStats(e.Killer).Team != null)
                {
                    Logger.Warning("Player {Name} with invalid Team {InvalidTeam} previously set, killed with {ValidTeam}", e.Killer.Name, GetStats(e.Killer).Team,
                        _matchAnalyzer.GetTeamSide(e.Killer.Team));
                }

                GetStats(e.Killer).Team = _matchAnalyzer.GetTeamSide(e.Killer.Team);
            }

            // The three counters exclude each other. KAST, trade, entry and assist processing
            // happen only for enemy kills.
            if (e.IsSuicide)
            {
                GetStats(e.Killer).Suicides++;
            }
            else if (e.IsTeamKill)
            {
                GetStats(e.Killer).TeamKills++;
            }
            else
            {
                GetStats(e.Killer).PlayerKills++;

                if (e.IsHeadshot)
                {
                    GetStats(e.Killer).Headshots++;
                }

                // Relies on Parser_PlayerKilled having created the killer's entry.
                _kastStats[e.Killer.SteamId].Kill = true;

                foreach (TradeOption tradeOption in _tradeOptions.Where(val => val.Killer == e.Victim.SteamId))
                {
                    // Example: if the victim killed A at 20.0 and dies at 23.0, the killer gets
                    // TradeKills and A gets TradedDeaths.
                    if (e.KillTime - tradeOption.KillTime < TradeTime)
                    {
                        GetStats(e.Killer).TradeKills++;
                        GetStats((ulong)tradeOption.Victim).TradedDeaths++;

                        // The earlier victim's entry exists because every victim gets one on death
                        // and entries last until round end.
                        _kastStats[tradeOption.Victim].Traded = true;

                        // Only the first matching earlier kill is credited, even if the victim had
                        // made several.
                        break;
                    }
                }

                // Added after the search, so this kill cannot match itself.
                _tradeOptions.Add(
                    new TradeOption() { Victim = e.Victim.SteamId, Killer = e.Killer.SteamId, KillTime = e.KillTime });

                if (e.IsEntryKill)
                {
                    // A killer on neither T nor CT counts no entry stats.
                    if (e.Killer.Team == Team.Terrorist)
                    {
                        GetStats(e.Killer).EntryTKills++;
                        GetStats(e.Victim).EntryCTDeaths++;
                    }
                    else if (e.Killer.Team == Team.CounterTerrorist)
                    {
                        GetStats(e.Killer).EntryCTKills++;
                        GetStats(e.Victim).EntryTDeaths++;
                    }
                }

                if (e.Assister is not null)
                {
                    if (e.IsFlashAssist is true)
                    {
                        // A flash assist by an enemy of the killer counts as TeamFlashAssists, and
                        // flash assists never set KAST Assist.
                        if (e.Assister.Team == e.Killer.Team)
                        {
                            GetStats(e.Assister).FlashAssists++;
                        }
                        else
                        {
                            GetStats(e.Assister).TeamFlashAssists++;
                        }
                    }
                    else if (e.Assister.Team != e.Victim.Team)
                    {
                        GetStats(e.Assister).Assists++;

                        if (!_kastStats.ContainsKey(e.Assister.SteamId))
                        {
                            _kastStats.Add(e.Assister.SteamId, new KastOptions());
                        }

                        _kastStats[e.Assister.SteamId].Assist = true;
                    }
                }
            }

            // Every kill with a killer counts a death for the victim, including suicides and team
            // kills.
            GetStats(e.Victim).Deaths++;

            // Names are refreshed on every kill, so the latest in-game name is kept.
            GetStats(e.Killer).Name = e.Killer.Name;
            GetStats(e.Victim).Name = e.Victim.Name;

            PlayerKilledStats?.Invoke(this, e);
        }

        public class KastOptions
        {
            /// <summary>
            /// Survive defaults to true and becomes false on death.
            /// </summary>
            public bool IsKast => Kill || Assist || Survive || Traded;

            public bool Kill { get; set; }

            public bool Assist { get; set; }

            public bool Survive { get; set; } = true;

            public bool Traded { get; set; }
        }

        public class TradeOption
        {
            public long Victim { get; set; }

            public long Killer { get; set; }

            public float KillTime { get; set; }
        }

        public bool PlayerWon(long steamId)
        {
            // Win is set only in Parser_WinPanelMatch, so this returns false before then.
            return GetMatchTeam(steamId).Win;
        }

        public MatchTeam GetMatchTeam(long steamId)
        {
            // Uses the steam-id overload of GetTeamSide and throws InvalidOperationException for
            // an unmapped player.
            return _matchAnalyzer.GetTeamSide(steamId) switch
            {
                MatchTeamSide.TeamA => TeamA,
                MatchTeamSide.TeamB => TeamB,
                _ => throw new InvalidOperationException()
            };
        }
    }
}
