/*
 * Keeps one T per side, made once and never replaced; the indexer gives TeamA's for TeamA and
 * TeamB's for any other side.
 */
namespace SourceUtils.Demo.Data.Generic;

/// <summary>
/// One T for each MatchTeamSide.
/// </summary>
public class TeamSelector<T> where T : new()
{
    public T TeamA { get; } = new();

    public T TeamB { get; } = new();

    public T this[MatchTeamSide side] => side == MatchTeamSide.TeamA ? TeamA : TeamB;

    public void ForEach(Action<T, MatchTeamSide> action)
    {
        action(TeamA, MatchTeamSide.TeamA);
        action(TeamB, MatchTeamSide.TeamB);
    }
}
