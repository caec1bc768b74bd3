/*
 * Holds a player's normalized match side, null until one is assigned.
 */
using SourceUtils.Demo.Data;

namespace SourceUtils.Demo.Analyzers
{
    public class MatchPlayerInfo
    {
        public MatchTeamSide? TeamSide { get; set; }
    }
}
