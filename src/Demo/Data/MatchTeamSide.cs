/*
 * Identifies one of two match teams as A or B.
 */
namespace SourceUtils.Demo.Data;

public enum MatchTeamSide
{
    TeamA,
    TeamB
}
