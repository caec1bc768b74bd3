using System.Collections.Generic;
using System.Linq;

namespace SourceUtils.Demo.Data.Economy;

public class PlayerEconomy
{
    /// <summary>
    /// Money at the start of the round (including previous purchases)
    /// </summary>
    public int StartingMoney { get; set; }
    /// <summary>
    /// Equipment Value at time of respawn
    /// </summary>
    public int StartingEquipmentValue { get; set; }
    /// <summary>
    /// Equipment Value at time of freeze time end, 0 if not available
    /// </summary>
    public int FreezeTimeEndEquipmentValue { get; set; }
    /// <summary>
    /// Correlates with drop weapon event where weapon is the default pistol
    /// </summary>
    public bool DroppedDefaultPistol { get; set; }
    /// <summary>
    /// All Money Spent, until buy phase has ended
    /// </summary>
    public List<int> MoneySpent { get; } = new();
    /// <summary>
    /// Tick Equipment Value
    /// </summary>
    public List<int> PlayerEquipmentValues { get; } = new();
    /// <summary>
    /// Spent amounts plus respawn equipment value, less 200 when the default pistol was dropped in
    /// the buy zone. Refunds (negative entries) are ignored. Example: spends 2700 and 1000,
    /// starting value 200, pistol dropped gives 3700.
    /// </summary>
    public int TotalEquipmentValue => MoneySpent.Where(i => i > 0).Sum() + StartingEquipmentValue - (DroppedDefaultPistol ? 200 : 0);
}
