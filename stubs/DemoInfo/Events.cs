// Stand-in for the DemoInfo demo parser: the event arguments, with the members that SourceUtils reads.
namespace DemoInfo;

public class HeaderParsedEventArgs : EventArgs
{
    public DemoHeader Header { get; set; }
}

public class MatchStartedEventArgs : EventArgs { }
public class RoundAnnounceMatchStartedEventArgs : EventArgs { }
public class RoundStartedEventArgs : EventArgs { }
public class RoundOfficiallyEndedEventArgs : EventArgs { }
public class LastRoundHalfEventArgs : EventArgs { }
public class FreezetimeEndedEventArgs : EventArgs { }
public class WinPanelMatchEventArgs : EventArgs { }
/// <summary>
/// This is empty here, while DemoInfo's WeaponFiredEventArgs also names the weapon and the shooter.
/// </summary>
public class WeaponFiredEventArgs : EventArgs { }

public class RoundEndedEventArgs : EventArgs
{
    public Team Winner { get; set; }
    public RoundEndReason Reason { get; set; }
}

public class ConVarChangeEventArgs : EventArgs
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class TeamScoreChangeEventArgs : EventArgs
{
    public Team Team { get; set; }
    public int OldScore { get; set; }
    public int NewScore { get; set; }
}

public class SayTextEventArgs : EventArgs
{
    public string Text { get; set; }
}

public class SayText2EventArgs : EventArgs
{
    public Player Sender { get; set; }
    public string Text { get; set; }
    public bool IsChatAll { get; set; }
}

public class PlayerTeamEventArgs : EventArgs
{
    public Player Swapped { get; set; }
    public Team NewTeam { get; set; }
}

/// <summary>
/// The base of every event about one player; PlayerBind, RoundMVP, PlayerPositionChanged and
/// PlayerViewDirectionChanged carry nothing else.
/// </summary>
public class PlayerEventArgs : EventArgs
{
    public Player Player { get; set; }
}

public class PlayerBindEventArgs : PlayerEventArgs { }
public class RoundMVPEventArgs : PlayerEventArgs { }
public class PlayerPositionChangedEventArgs : PlayerEventArgs { }
public class PlayerViewDirectionChangedEventArgs : PlayerEventArgs { }

public class PlayerKilledEventArgs : EventArgs
{
    public Player Killer { get; set; }
    public Player Victim { get; set; }
    public Player Assister { get; set; }
    public bool Headshot { get; set; }
    public bool AttackerBlind { get; set; }
    public bool NoScope { get; set; }
    public bool ThroughSmoke { get; set; }
    public bool AssistedFlash { get; set; }
}

public class PlayerHurtEventArgs : PlayerEventArgs
{
    public Player Attacker { get; set; }
    public int Health { get; set; }
    public int HealthDamage { get; set; }
}

public class PlayerMoneyChangedEventArgs : PlayerEventArgs
{
    public int OldAccount { get; set; }
    public int NewAccount { get; set; }
}

public class EquipmentValueChangedEventArgs : PlayerEventArgs
{
    public int NewValue { get; set; }
}

/// <summary>
/// A weapon dropped or picked up by a player.
/// </summary>
public class WeaponEventArgs : PlayerEventArgs
{
    public Equipment Weapon { get; set; }
}

public class BombEventArgs : PlayerEventArgs
{
    public char Site { get; set; }
}

public class BombDefuseEventArgs : PlayerEventArgs
{
    public bool HasKit { get; set; }
}

/// <summary>
/// A projectile appearing (NewProjectile) or leaving (ProjectileLeft).
/// </summary>
public class NewProjectileEventArgs : EventArgs
{
    public Projectile NewProjectile { get; set; }
}

public class ProjectilePositionChangedEventArgs : EventArgs
{
    public Projectile Projectile { get; set; }
}

/// <summary>
/// A grenade's detonation or effect: smoke and fire start and end.
/// </summary>
public class NadeEventArgs : EventArgs
{
    public EquipmentElement NadeType { get; set; }
    public Vector Position { get; set; }
    public Player ThrownBy { get; set; }
}

public class FlashEventArgs : NadeEventArgs { }

public class RankUpdateEventArgs : EventArgs
{
    public long SteamId { get; set; }
    public int RankOld { get; set; }
    public int RankNew { get; set; }
    public int WinCount { get; set; }
    public float RankChange { get; set; }
}

public class ServerRankRevealAllEventArgs : EventArgs
{
    public ServerRankRevealAll ServerRankRevealAll { get; set; }
}
