/*
 * Event data for one kill, raised by StatsAnalyzer.PlayerKilledStats once its counters are
 * updated. The constructor stores the result of Copy() for killer and victim, not the objects
 * passed in, and the creator sets the flags afterwards; the nullable flags stay null unless they
 * are assigned.
 */
using System;
using DemoInfo;

namespace SourceUtils.Demo.Analyzers
{
    public class PlayerKilledStatsEventArgs : EventArgs
    {
        public PlayerKilledStatsEventArgs(Player killer, Player victim)
        {
            Killer = killer.Copy();
            Victim = victim.Copy();
        }

        public Player Killer { get; set; }

        public Player Victim { get; set; }

        public bool IsHeadshot { get; set; }

        public bool IsTradeKill { get; set; }

        public float KillTime { get; set; }

        public bool IsSuicide { get; set; }

        public bool? IsAttackerBlind { get; set; }

        public bool? IsNoScope { get; set; }

        public bool? IsThroughSmoke { get; set; }

        public bool? IsFlashAssist { get; set; }

        public bool IsTeamKill { get; set; }

        public bool IsEntryKill { get; set; }

        public Player? Assister { get; set; }
    }
}
