/*
 * One recorded position with its kind. The kill constructor copies the headshot and trade flags
 * and the kill time from the stats event and takes the player's position at that moment. The flash
 * constructor leaves both flags false. The empty constructor keeps every default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DemoInfo;
using SourceUtils.Demo.Data;

namespace SourceUtils.Demo.Analyzers
{
    public class PositionEntry
    {
        [Key] public int Id { get; set; }
        public PositionType Type { get; set; }
        public MatchPlayer Player { get; set; } = default!;
        public bool IsHeadshot { get; set; } = false;
        public bool IsTradeKill { get; set; } = false;
        public float KillTime { get; set; } = 0;

        public PositionEntry() { }

        public PositionEntry(PlayerKilledStatsEventArgs e, Player p, PositionType type)
        {
            // Either argument being null throws ArgumentNullException before any field is set.
            ArgumentNullException.ThrowIfNull(e, nameof(e));
            ArgumentNullException.ThrowIfNull(p, nameof(p));

            Type = type;
            IsHeadshot = e.IsHeadshot;
            IsTradeKill= e.IsTradeKill;
            KillTime= e.KillTime;
            Player = MatchPlayer.FromPlayer(p);
        }

        public PositionEntry(FlashEventArgs e, float killTime)
        {
            ArgumentNullException.ThrowIfNull(e, nameof(e));

            Type = PositionType.Flash;
            // Here killTime is the detonation time passed in by the caller, not the time of a
            // kill.
            KillTime = killTime;

            // flash entry uses the detonation position together with the thrower's steam id
            Player = MatchPlayer.FromVector(e.Position, e.ThrownBy.SteamId);
        }
    }
}
