// Stand-in for the DemoInfo demo parser: a player whose members the event script sets.
namespace DemoInfo;

public class Player
{
    public long SteamId { get; set; }
    public string Name { get; set; } = "";
    public Team Team { get; set; }
    public Vector Position { get; set; }
    public bool IsAlive { get; set; }
    public int Hp { get; set; }
    public int Money { get; set; }
    public bool IsInBuyZone { get; set; }
    public int RoundStartEquipmentValue { get; set; }
    public int FreezetimeEndEquipmentValue { get; set; }
    public float ViewDirectionX { get; set; }
    public float ViewDirectionY { get; set; }

    /// <summary>
    /// A copy that later updates from the script don't reach.
    /// </summary>
    public Player Copy() => (Player)MemberwiseClone();
}
