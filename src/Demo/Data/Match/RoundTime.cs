namespace SourceUtils.Demo.Data.Match;

/// <summary>
/// Round timings from the server's convars: round times in minutes, the rest in seconds.
/// </summary>
public class RoundTime
{
    public float FreezeTime { get; set; }
    public float Default { get; set; }
    public float Defuse { get; set; }
    public float Hostage { get; set; }
    public float C4Timer { get; set; }
    public float RoundRestartDelay { get; set; }
}
