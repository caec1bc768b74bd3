using DemoInfo;
using SourceUtils.Demo.Data;
using SourceUtils.Demo.Data.Match;
using SourceUtils.Demo.Generic;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SourceUtils.Demo.Analyzers
{
    public class MatchAnalyzer : GenericDemoAnalyzer
    {
        private readonly Regex _faceItKnifeRegex = new Regex(@"\[FACEIT\^\] KNIFE!$", RegexOptions.Compiled);
        private readonly Regex _faceItLiveRegex = new Regex(@"\[FACEIT\^\] LIVE!$", RegexOptions.Compiled);

        #region Public Properties
        // match state

        public bool IsMatchStarted { get; private set; } = false;

        public bool KnifeRoundStarted { get; private set; } = false;

        public DemoSource Source { get; private set; }

        // game time

        public bool OvertimeEnabled { get; private set; } = false;

        public int BuyTime { get; private set; }

        public float TotalDuration { get; private set; } = 0;

        public int CurrentRound { get; private set; } = 0;

        public bool RoundOngoing { get; private set; } = false;

        public bool IsFreezetime { get; private set; }

        /// <summary>
        /// True only for the first round of each half, when both halves are the same length. With
        /// MaxRounds 30 that is round 1 and round 16. Rounds at or beyond MaxRounds never count, so
        /// overtime halves are excluded.
        /// </summary>
        public bool IsPistolRound => CurrentRound < MaxRounds && CurrentRound % (MaxRounds / 2) == 1;

        // player states

        public bool HasSwitched { get; private set; } = false;

        public bool Switched { get; private set; } = false;

        // server settings and convars

        public int MaxRounds { get; private set; } = 30;

        public int OvertimeMaxRounds { get; private set; } = 6;

        public float TickRate { get; private set; }

        public MatchMap Map { get; } = new MatchMap();

        public RoundTime RoundTime { get; } = new RoundTime();

        public MatchGameMode MatchGameMode { get; } = new MatchGameMode();

        public int StartingMoney { get; private set; } = 800;

        public RoundState RoundState { get; private set; } = RoundState.None;

        // computed match state

        public bool IsHalftime => CurrentRound == HalftimeRound;

        /// <summary>
        /// With MaxRounds 30 this gives 16, the first round of the second half. Integer division
        /// means an odd MaxRounds rounds down, so 29 gives 15.
        /// </summary>
        public int HalftimeRound => (MaxRounds / 2) + 1;

        // player store

        /// <summary>
        /// player teams and info stored by normalized (T and CT) instead of ingame team (switches every half)
        /// </summary>
        public PlayerCollection<MatchPlayerInfo> PlayerInfos { get; private set; } = new();

        #endregion
        #region Events

        public event EventHandler<MatchStartedEventArgs> MatchStarted;

        #endregion

        public override void Setup()
        {
            Parser.MatchStarted += Parser_MatchStarted;
            Parser.RoundAnnounceMatchStarted += Parser_RoundAnnounceMatchStarted;
            Parser.SayText += Parser_SayText;
            Parser.RoundStart += Parser_RoundStart;
            Parser.RoundEnd += Parser_RoundEnd;
            Parser.RoundOfficiallyEnd += Parser_RoundOfficiallyEnd;
            Parser.HeaderParsed += Parser_HeaderParsed;
            Parser.ConVarChange += Parser_ConVarChange;
            Parser.LastRoundHalf += Parser_LastRoundHalf;
            Parser.PlayerTeam += Parser_PlayerTeam;
            Parser.PlayerBind += Parser_PlayerBind;
            // Anonymous handler, so TearDown cannot unsubscribe it.
            Parser.FreezetimeEnded += delegate (object sender, FreezetimeEndedEventArgs e) { RoundState = RoundState.Running; IsFreezetime = false; };

            // Subscribed after the parser handlers, so this runs whenever the match start fires.
            // It resets CurrentRound to 1 and clears an officially ended warmup or knife round, so
            // the next RoundStart does not count the first live round as round 2.
            MatchStarted += delegate (object sender, MatchStartedEventArgs e) { CurrentRound = 1; if (RoundState == RoundState.RoundEnded) { RoundState = RoundState.None; } Logger.Information("Match Started at Tick {Tick}", Parser.CurrentTick); };
        }

        public override void TearDown()
        {
            Parser.MatchStarted -= Parser_MatchStarted;
            Parser.RoundAnnounceMatchStarted -= Parser_RoundAnnounceMatchStarted;
            Parser.SayText -= Parser_SayText;
            Parser.RoundStart -= Parser_RoundStart;
            Parser.RoundEnd -= Parser_RoundEnd;
            Parser.RoundOfficiallyEnd -= Parser_RoundOfficiallyEnd;
            Parser.HeaderParsed -= Parser_HeaderParsed;
            Parser.ConVarChange -= Parser_ConVarChange;
            Parser.LastRoundHalf -= Parser_LastRoundHalf;
            Parser.PlayerTeam -= Parser_PlayerTeam;
            Parser.PlayerBind -= Parser_PlayerBind;
        }

        #region Parser Events

        /// <summary>
        /// This event is generated when the game sends the start game event or if the match is "restarted" from "round_start" event.
        /// This event can be called multiple times (once per parser restart)
        /// </summary>
        private void Parser_MatchStarted(object sender, MatchStartedEventArgs e)
        {
            // Both the game's start event and the announce event route here. The guard makes
            // MatchStarted fire at most once, and a knife round in progress suppresses it until
            // that round ends.
            if (!KnifeRoundStarted && !IsMatchStarted)
            {
                MatchStarted?.Invoke(this, new MatchStartedEventArgs());
                IsMatchStarted = true;
            }

            Logger.Debug("MatchStarted Event {@E}", e);
        }

        /// <summary>
        /// This event is generated when the game announces the match start which is an announcement to players in console that the match starting next round
        /// This event can be called multiple times (once per parser restart)
        /// </summary>
        private void Parser_RoundAnnounceMatchStarted(object sender, RoundAnnounceMatchStartedEventArgs e)
        {
            Parser_MatchStarted(sender, new MatchStartedEventArgs());
        }

        /// <summary>
        /// Captures faceit live/knife events which indicate match has started
        /// </summary>
        private void Parser_SayText(object sender, SayTextEventArgs e)
        {
            if (_faceItKnifeRegex.Match(e.Text).Success)
            {
                if (Source != DemoSource.FaceIt)
                {
                    Logger.Warning("Received Faceit Knife Round Start from {DemoSource} Demo", Source);
                }
                KnifeRoundStarted = true;
            }

            // The knife check above runs even after the match has started, but the live message is
            // only acted on once.
            if (IsMatchStarted) { return; }

            if (_faceItLiveRegex.Match(e.Text).Success)
            {
                if (Source != DemoSource.FaceIt)
                {
                    Logger.Warning("Received Match Start from {DemoSource} Demo", Source);
                }
                MatchStarted?.Invoke(this, new MatchStartedEventArgs());
                IsMatchStarted = true;
            }
        }

        /// <summary>
        /// This event is generated when a round has started which is after a countdown when buytime/freeze time starts for the players
        /// </summary>
        private void Parser_RoundStart(object sender, RoundStartedEventArgs e)
        {
            // update state
            IsFreezetime = true;
            RoundOngoing = true;
            // The round counter only advances after RoundOfficiallyEnd has run. Repeated
            // RoundStart events, or the first one after MatchStarted set the round to 1, therefore
            // do not increment it.
            if (RoundState == RoundState.RoundEnded)
            {
                CurrentRound++;
            }
            RoundState = RoundState.Freezetime;
        }

        /// <summary>
        /// This event is generated when round is ended which is before the scoreboard is updated
        /// </summary>
        private void Parser_RoundEnd(object sender, RoundEndedEventArgs e)
        {
            RoundOngoing = false;
            // Ending any round clears the knife flag, so a later game start event can begin the
            // match.
            KnifeRoundStarted = false;
            RoundState = RoundState.RoundEnding;
        }

        /// <summary>
        /// This event is generated when round is finally ended after scoreboard was updated (tournament logic)
        /// </summary>
        private void Parser_RoundOfficiallyEnd(object sender, RoundOfficiallyEndedEventArgs e)
        {
            RoundOngoing = false;
            KnifeRoundStarted = false;

            // LastRoundHalf only marks the switch as pending. Switched is flipped once the round
            // has officially ended, so GetTeamSide stays consistent until the scoreboard has
            // updated.
            if (HasSwitched)
            {
                HasSwitched = false;
                Switched = !Switched;
                Logger.Debug("Teams switched {Switched}", Switched);
            }

            RoundState = RoundState.RoundEnded;
        }

        private void Parser_HeaderParsed(object sender, HeaderParsedEventArgs e)
        {
            TotalDuration = Parser.Header.PlaybackTime;

            // Source stays at its default when the server name contains neither marker.
            string serverName = e.Header.ServerName.ToLower();
            if (serverName.Contains("faceit"))
            {
                Source = DemoSource.FaceIt;
            }
            else if (serverName.Contains("valve"))
            {
                Source = DemoSource.Valve;
            }

            Map.SetName(Parser.Map);

            TickRate = Parser.TickRate;
        }

        private void Parser_ConVarChange(object sender, ConVarChangeEventArgs e)
        {
            // Floats are parsed with the invariant culture so a value like "1.75" reads the same
            // on every machine. Int parsing uses the current culture. A value that does not parse
            // for the expected type is ignored and the previous setting is kept.
            bool floatParsed = float.TryParse(e.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue);
            bool intParsed = int.TryParse(e.Value, out int intValue);
            // rounds
            if (e.Name == "mp_maxrounds" && intParsed)
            {
                MaxRounds = intValue;
            }
            else if (e.Name == "mp_overtime_enable" && intParsed)
            {
                OvertimeEnabled = intValue != 0;
            }
            else if (e.Name == "mp_overtime_maxrounds" && intParsed)
            {
                OvertimeMaxRounds = intValue;
            }
            // round times
            else if (e.Name == "mp_freezetime" && floatParsed)
            {
                RoundTime.FreezeTime = floatValue;
            }
            else if (e.Name == "mp_roundtime" && floatParsed)
            {
                RoundTime.Default = floatValue;
            }
            else if (e.Name == "mp_roundtime_defuse" && floatParsed)
            {
                RoundTime.Defuse = floatValue;
            }
            else if (e.Name == "mp_roundtime_hostage" && floatParsed)
            {
                RoundTime.Hostage = floatValue;
            }
            // game modes
            else if (e.Name == "game_mode" && intParsed)
            {
                MatchGameMode.GameMode = intValue;
            }
            else if (e.Name == "game_type" && intParsed)
            {
                MatchGameMode.GameType = intValue;
            }
            else if (e.Name == "mp_c4timer" && floatParsed)
            {
                RoundTime.C4Timer = floatValue;
            }
            else if (e.Name == "mp_round_restart_delay" && floatParsed)
            {
                RoundTime.RoundRestartDelay = floatValue;
            }
            else if (e.Name == "mp_buytime" && intParsed)
            {
                BuyTime = intValue;
            }
            else if (e.Name == "mp_startmoney" && intParsed)
            {
                StartingMoney = intValue;
            }
        }

        private void Parser_LastRoundHalf(object sender, LastRoundHalfEventArgs e)
        {
            HasSwitched = true;
        }

        /// <summary>
        /// triggers whenever a player joins terrorist or counter terrorist team
        /// New Team property indicates player's new team
        /// Old Team indicates team before	switch
        /// 
        /// In GOTV Only one event is generated for all existing players at every startup tick around (~5000) which makes it easier to track first joining team
        /// </summary>
        private void Parser_PlayerTeam(object sender, PlayerTeamEventArgs e)
        {
            Logger.Debug("Player Team {@e}", e);

            // Spectators are never given a side.
            if (e.Swapped != null && e.NewTeam != Team.Spectate)
            {
                JoinTeam(e.Swapped, e.NewTeam);
            }
        }

        /// <summary>
        /// triggers whenever a player joins terrorist or counter terrorist team in thhis tick
        /// </summary>
        private void Parser_PlayerBind(object sender, PlayerBindEventArgs e)
        {
            Logger.Debug("Player Bind {@e}", e);

            if (e.Player != null && e.Player.Team != Team.Spectate)
            {
                JoinTeam(e.Player);
            }
        }
        #endregion

        #region Team Methods

        /// <summary>
        /// Called whenever we receive a player team event for a player or when joining a demo directly
        /// assigns team side to player if possible paired with normalizing
        /// </summary>
        private void JoinTeam(Player p, Team? newTeam = null)
        {
            // With no explicit team, the player's current in-game team is used. Both overloads
            // store the side by SteamId.
            Team team = newTeam ?? p.Team;
            MatchTeamSide teamSide = GetTeamSide(team);

            MatchPlayerInfo pi = PlayerInfos.Get(p.SteamId);
            // A player's first observed team fixes their side.
            if (pi.TeamSide == null)
            {
                JoinTeam(p, teamSide);
                return;
            }

            // Before the match starts, side changes during warmup are accepted. After the start, a
            // mismatch is only logged and the stored side is kept.
            if (pi.TeamSide != teamSide)
            {
                if (IsMatchStarted)
                {
                    Logger.Warning("{@Player} trying to join different team {TeamSide}", p, teamSide);
                }
                else
                {
                    JoinTeam(p, teamSide);
                }
            }
            else
            {
                Logger.Debug("{@Player} rejoined {TeamSide}", p, teamSide);
            }
        }

        /// <summary>
        /// Called whenever we identify which side player should be on, so we can normalize regardless of ingame teams
        /// </summary>
        private void JoinTeam(Player p, MatchTeamSide teamSide)
        {
            var pi = PlayerInfos.Get(p.SteamId);

            pi.TeamSide = teamSide;

            Logger.Debug("{@Player} joined {TeamSide}", p, teamSide);
        }

        #endregion
        #region Utils
        public float GetRoundTime()
        {
            if (Map.IsDefuse)
            {
                return RoundTime.Defuse;
            }
            else if (Map.IsHostage)
            {
                return RoundTime.Hostage;
            }
            return RoundTime.Default;
        }

        /// <summary>
        /// Returns current TeamSide of the provided team e.g: CounterTerroristSide
        /// </summary>
        public MatchTeamSide GetTeamSide(Team team)
        {
            // The comparison is evaluated before the XOR. Before any switch, CT maps to TeamA.
            // Once Switched is set, CT maps to TeamB, so a side keeps its label for the whole
            // match.
            return team == Team.CounterTerrorist ^ Switched
                ? MatchTeamSide.TeamA
                : MatchTeamSide.TeamB;
        }

        public Team GetTeam(MatchTeamSide matchTeamSide)
        {
            return matchTeamSide == MatchTeamSide.TeamA ^ Switched ? Team.CounterTerrorist : Team.Terrorist;
        }

        public Team GetTeam(MatchTeamSide matchTeamSide, int round)
        {
            // The side is worked out from the round number rather than the live Switched flag, so
            // it stays correct for past rounds. It assumes exactly one switch, at HalftimeRound;
            // overtime switches are not reflected.
            return matchTeamSide == MatchTeamSide.TeamA ^ round >= HalftimeRound ? Team.CounterTerrorist : Team.Terrorist;
        }

        public Team? GetTeam(long steamId, int round)
        {
            MatchTeamSide? matchSide = GetTeamSide(steamId);
            if(matchSide == null)
            {
                return null;
            }
            return GetTeam(matchSide.Value, round);
        }

        public MatchTeamSide? GetTeamSide(long steamId)
        {
            return PlayerInfos.Get(steamId).TeamSide;
        }

        /// <summary>
        /// Returns most probable team name for a team side
        /// e.g: Cloud9
        /// </summary>
        public string GetTeamName(MatchTeamSide matchTeamSide)
        {
            Team t = GetTeam(matchTeamSide);
            string teamName = t == Team.CounterTerrorist ? Parser.CTClanName : Parser.TClanName;
            // Falls back to the side's enum name when no clan name is set.
            return String.IsNullOrEmpty(teamName) ? t.ToString() : teamName;
        }
        #endregion
    }
}
