namespace SourceUtils.Demo.Generic;

/// <summary>
/// One entry per round, keyed by the round that the given function reports.
/// </summary>
public class RoundCollection<T> where T : new()
{
    private readonly Dictionary<int, T> _rounds = new();
    private readonly bool _createMissing;
    private readonly Func<int> _currentRound;

    /// <param name="createMissing">Makes a round's entry on first use; otherwise a missing round throws.</param>
    public RoundCollection(bool createMissing, Func<int> currentRound)
    {
        _createMissing = createMissing;
        _currentRound = currentRound;
    }

    public T GetCurrentRound()
    {
        int round = _currentRound();
        if (_createMissing && !_rounds.ContainsKey(round))
        {
            _rounds.Add(round, new T());
        }
        return _rounds[round];
    }

    public IReadOnlyDictionary<int, T> GetAll() => _rounds;
}
