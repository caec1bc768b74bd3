namespace SourceUtils.Demo.Generic;

/// <summary>
/// One entry per player, keyed by SteamId and made on first use.
/// </summary>
public class PlayerCollection<T> where T : new()
{
    private readonly Dictionary<long, T> _players = new();

    public T this[long steamId] => Get(steamId);

    public T Get(long steamId)
    {
        if (!_players.TryGetValue(steamId, out T? player))
        {
            _players.Add(steamId, player = new T());
        }
        return player;
    }

    public IReadOnlyDictionary<long, T> GetAll() => _players;
}
