// Stand-in for the DemoInfo demo parser. The real parser reads binary .dem recordings; this one
// replays a recorded event script, one JSON object a line (see the README for the format).
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DemoInfo;

public class DemoParser
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly StreamReader _reader;
    private readonly Dictionary<long, Player> _players = new();

    public DemoParser(Stream input)
    {
        _reader = new StreamReader(input);
    }

    public DemoHeader Header { get; private set; }
    public string Map => Header.MapName;
    public float TickRate => Header.PlaybackTicks / Header.PlaybackTime;
    public int CurrentTick { get; set; }
    public int IngameTick { get; set; }
    public float CurrentTime { get; set; }
    public int CurrentRound { get; set; }
    public string CTClanName { get; set; }
    public string TClanName { get; set; }
    public int CTScore { get; set; }
    public int TScore { get; set; }

    public IEnumerable<Player> PlayingParticipants =>
        _players.Values.Where(p => p.Team is Team.Terrorist or Team.CounterTerrorist);

    public event EventHandler<HeaderParsedEventArgs> HeaderParsed;
    public event EventHandler<MatchStartedEventArgs> MatchStarted;
    public event EventHandler<RoundAnnounceMatchStartedEventArgs> RoundAnnounceMatchStarted;
    public event EventHandler<RoundStartedEventArgs> RoundStart;
    public event EventHandler<FreezetimeEndedEventArgs> FreezetimeEnded;
    public event EventHandler<RoundEndedEventArgs> RoundEnd;
    public event EventHandler<RoundOfficiallyEndedEventArgs> RoundOfficiallyEnd;
    public event EventHandler<LastRoundHalfEventArgs> LastRoundHalf;
    public event EventHandler<WinPanelMatchEventArgs> WinPanelMatch;
    public event EventHandler<TeamScoreChangeEventArgs> TeamScoreChange;
    public event EventHandler<ConVarChangeEventArgs> ConVarChange;
    public event EventHandler<SayTextEventArgs> SayText;
    public event EventHandler<SayText2EventArgs> SayText2;
    public event EventHandler<PlayerTeamEventArgs> PlayerTeam;
    public event EventHandler<PlayerBindEventArgs> PlayerBind;
    public event EventHandler<PlayerKilledEventArgs> PlayerKilled;
    public event EventHandler<PlayerHurtEventArgs> PlayerHurt;
    public event EventHandler<RoundMVPEventArgs> RoundMVP;
    public event EventHandler<PlayerMoneyChangedEventArgs> PlayerMoneyChanged;
    public event EventHandler<EquipmentValueChangedEventArgs> EquipmentValueChanged;
    public event EventHandler<WeaponEventArgs> PlayerDropWeapon;
    public event EventHandler<WeaponEventArgs> PlayerPickWeapon;
    public event EventHandler<WeaponFiredEventArgs> WeaponFired;
    public event EventHandler<PlayerPositionChangedEventArgs> PlayerPositionChanged;
    public event EventHandler<PlayerViewDirectionChangedEventArgs> PlayerViewDirectionChanged;
    public event EventHandler<NewProjectileEventArgs> NewProjectile;
    public event EventHandler<NewProjectileEventArgs> ProjectileLeft;
    public event EventHandler<ProjectilePositionChangedEventArgs> ProjectilePositionChanged;
    public event EventHandler<NadeEventArgs> SmokeNadeStarted;
    public event EventHandler<NadeEventArgs> SmokeNadeEnded;
    public event EventHandler<NadeEventArgs> FireNadeStarted;
    public event EventHandler<NadeEventArgs> FireNadeEnded;
    public event EventHandler<FlashEventArgs> FlashNadeExploded;
    public event EventHandler<BombEventArgs> BombBeginPlant;
    public event EventHandler<BombEventArgs> BombAbortPlant;
    public event EventHandler<BombEventArgs> BombPlanted;
    public event EventHandler<BombEventArgs> BombDefused;
    public event EventHandler<BombEventArgs> BombExploded;
    public event EventHandler<BombDefuseEventArgs> BombBeginDefuse;
    public event EventHandler<BombDefuseEventArgs> BombAbortDefuse;
    public event EventHandler<RankUpdateEventArgs> RankUpdate;
    public event EventHandler<ServerRankRevealAllEventArgs> ServerRankRevealAll;

    /// <summary>
    /// Reads the script's first line as the header and raises HeaderParsed with it.
    /// </summary>
    public void ParseHeader()
    {
        Header = JsonSerializer.Deserialize<DemoHeader>(_reader.ReadLine() ?? "{}", JsonOptions);
        HeaderParsed?.Invoke(this, new HeaderParsedEventArgs { Header = Header });
    }

    /// <summary>
    /// Replays every later line as one frame: parser state, player updates, then the event.
    /// </summary>
    public void ParseToEnd()
    {
        string line;
        while ((line = _reader.ReadLine()) != null)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Each line acts at once: its members set parser state or players in written order,
            // and only then is the named event raised. DemoInfo instead derives state and events
            // from the recording's binary packets.
            using var frame = JsonDocument.Parse(line);
            string eventName = null;
            JsonElement? args = null;
            foreach (var member in frame.RootElement.EnumerateObject())
            {
                if (member.Name == "Players")
                {
                    foreach (var update in member.Value.EnumerateArray())
                    {
                        Fill(GetPlayer(update.GetProperty("SteamId").GetInt64()), update);
                    }
                }
                else if (member.Name == "Event")
                {
                    eventName = member.Value.GetString();
                }
                else if (member.Name == "Args")
                {
                    args = member.Value;
                }
                else
                {
                    Fill(this, member);
                }
            }

            if (eventName != null)
            {
                Raise(eventName, args);
            }
        }
    }

    private Player GetPlayer(long steamId)
    {
        if (!_players.TryGetValue(steamId, out var player))
        {
            // A player exists from the first line naming its SteamId and never leaves, whereas
            // DemoInfo builds players from the recording's own data.
            _players.Add(steamId, player = new Player { SteamId = steamId });
        }
        return player;
    }

    private void Raise(string eventName, JsonElement? args)
    {
        // An event name without a matching public event throws InvalidDataException, as does an
        // unknown member in Fill; DemoInfo has no such script to check.
        var eventInfo = GetType().GetEvent(eventName)
            ?? throw new InvalidDataException($"Unknown event '{eventName}' in the event script");
        var argsType = eventInfo.EventHandlerType!.GetGenericArguments()[0];
        var eventArgs = Activator.CreateInstance(argsType)!;
        if (args != null)
        {
            Fill(eventArgs, args.Value);
        }

        var handler = (Delegate)GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(this);
        try
        {
            handler?.DynamicInvoke(this, eventArgs);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Throw(e.InnerException);
        }
    }

    private void Fill(object target, JsonElement values)
    {
        foreach (var member in values.EnumerateObject())
        {
            Fill(target, member);
        }
    }

    /// <summary>
    /// Sets the target's property of the member's name; a Player is given by its SteamId.
    /// </summary>
    private void Fill(object target, JsonProperty member)
    {
        var property = target.GetType().GetProperty(member.Name);
        if (property?.SetMethod?.IsPublic != true)
        {
            throw new InvalidDataException($"Unknown member '{member.Name}' of {target.GetType().Name} in the event script");
        }

        object value = property.PropertyType == typeof(Player) && member.Value.ValueKind == JsonValueKind.Number
            ? GetPlayer(member.Value.GetInt64())
            : member.Value.Deserialize(property.PropertyType, JsonOptions);
        property.SetValue(target, value);
    }
}
