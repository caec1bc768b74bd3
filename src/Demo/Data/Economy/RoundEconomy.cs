/*
 * Holds one round's TeamEconomy for each side and the side marked troubled.
 */
using SourceUtils.Demo.Data.Generic;

namespace SourceUtils.Demo.Data.Economy;

public class RoundEconomy
{
    public MatchTeamSide TroubledTeam { get; set; }
    public TeamSelector<TeamEconomy> TeamEconomy { get; set; } = new ();
}
