/*
 * A settable record of one side's name, score and outcome flags.
 */
namespace SourceUtils.Demo.Data;

public class MatchTeam
{
    public string? Name { get; set; }
    public int Score { get; set; }
    public bool Win { get; set; }
    public bool Surrender { get; set; }
    public bool WonKnifeRound { get; set; }
}
