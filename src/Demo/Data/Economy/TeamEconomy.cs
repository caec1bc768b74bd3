/*
 * Holds one side's buy type, summed equipment values and special round type for a round.
 */
namespace SourceUtils.Demo.Data.Economy;

public class TeamEconomy
{
    public RoundType Type { get; set; }
    public int TotalEquipmentValue { get; set; }
    public int FreezeTimeEndEquipmentValue { get; set; }
    public SpecialRoundType SpecialType { get; set; }
}
