/*
 * Holds a player's steam id and a position kept as three separate floats; Position builds a new
 * Vector3 from them on every read, so changing X, Y or Z shows up in the next read.
 */
using System.ComponentModel.DataAnnotations;
using DemoInfo;
using System.Numerics;

namespace SourceUtils.Demo.Analyzers
{
    public class MatchPlayer
    {
        [Key]
        public int Id { get; set; }
        public long SteamId { get; set; }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3 Position { get => new(X, Y, Z); }

        /// <summary>
        /// Copies the player's position at the moment of the call, so later movement does not
        /// change this record.
        /// </summary>
        public static MatchPlayer FromPlayer(Player p)
        {
            return new MatchPlayer { SteamId = p.SteamId, X = p.Position.X, Y = p.Position.Y, Z = p.Position.Z };
        }

        public static MatchPlayer FromVector(DemoInfo.Vector v, long steamId)
        {
            return new MatchPlayer { SteamId = steamId, X = v.X, Y = v.Y, Z = v.Z };
        }
    }
}
