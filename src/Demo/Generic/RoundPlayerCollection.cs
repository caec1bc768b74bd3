namespace SourceUtils.Demo.Generic;

/// <summary>
/// Per round, one entry per player.
/// </summary>
public class RoundPlayerCollection<T> : RoundCollection<PlayerCollection<T>> where T : new()
{
    public RoundPlayerCollection(bool createMissing, Func<int> currentRound) : base(createMissing, currentRound)
    {
    }
}
