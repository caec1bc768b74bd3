using System.Text;
using DemoInfo;
using SourceUtils.Demo.Analyzers;

namespace SourceUtils.Tests;

/// <summary>
/// Joins every analyzer to a parser over an event script as a caller does. Frames are written
/// with single quotes, which stand for double quotes.
/// </summary>
internal class TestMatch
{
    public const string Header = "{'ServerName':'Valve EU','MapName':'de_test','PlaybackTime':10,'PlaybackTicks':1280}";

    /// <summary>
    /// Players 1 and 2 on CT (clan Alpha), 3 and 4 on T (clan Bravo), each bound to a team.
    /// </summary>
    public static readonly string[] Teams =
    [
        "{'CTClanName':'Alpha','TClanName':'Bravo','Players':[" + P(1, "'Name':'a1','Team':'CounterTerrorist'") + "," + P(2, "'Name':'a2','Team':'CounterTerrorist'")
            + "," + P(3, "'Name':'b3','Team':'Terrorist'") + "," + P(4, "'Name':'b4','Team':'Terrorist'") + "]}",
        Frame("PlayerBind", "'Player':1"), Frame("PlayerBind", "'Player':2"), Frame("PlayerBind", "'Player':3"), Frame("PlayerBind", "'Player':4"),
    ];

    public static readonly string[] Start = [.. Teams, Frame("MatchStarted"), Frame("RoundStart")];

    public MatchAnalyzer Match { get; } = new();
    public StatsAnalyzer Stats { get; }
    public EconomyAnalyzer Economy { get; }
    public PositionAnalyzer Positions { get; }
    public RoundEventAnalyzer RoundEvents { get; }
    public ChatExtractor Chat { get; } = new();
    public EndOfMatchAnalyzer EndOfMatch { get; } = new();

    private TestMatch()
    {
        Stats = new StatsAnalyzer(Match);
        Economy = new EconomyAnalyzer(Match);
        Positions = new PositionAnalyzer(Match, Stats);
        RoundEvents = new RoundEventAnalyzer(Match, Stats);
    }

    public static TestMatch Run(params string[] frames) => RunWithHeader(Header, frames);

    public static TestMatch RunWithHeader(string header, params string[] frames)
    {
        var match = new TestMatch();
        var script = string.Join("\n", [header, .. frames]).Replace('\'', '"');
        var parser = new DemoParser(new MemoryStream(Encoding.UTF8.GetBytes(script)));
        GenericDemoAnalyzer[] analyzers = [match.Match, match.Stats, match.Economy, match.Positions, match.RoundEvents, match.Chat, match.EndOfMatch];
        foreach (var analyzer in analyzers)
        {
            analyzer.Parser = parser;
            analyzer.Setup();
        }
        parser.ParseHeader();
        parser.ParseToEnd();
        foreach (var analyzer in analyzers)
        {
            analyzer.TearDown();
        }
        return match;
    }

    /// <summary>
    /// One frame raising an event; state sets parser members first, as in "'CurrentTick':5,".
    /// </summary>
    public static string Frame(string eventName, string args = "", string state = "") =>
        "{" + state + "'Event':'" + eventName + "','Args':{" + args + "}}";

    /// <summary>
    /// A living player with full health and the given members.
    /// </summary>
    public static string P(long steamId, string members = "") =>
        "{'SteamId':" + steamId + ",'Hp':100,'IsAlive':true" + (members == "" ? "" : "," + members) + "}";

    public static string Players(params string[] players) => "{'Players':[" + string.Join(",", players) + "]}";

    public static string Kill(int killer, int victim, int time, string extra = "") =>
        Frame("PlayerKilled", $"'Killer':{killer},'Victim':{victim}{extra}", $"'CurrentTime':{time},");

    public static string[] End(string winner = "CounterTerrorist", string reason = "CTWin") =>
        [Frame("RoundEnd", $"'Winner':'{winner}','Reason':'{reason}'"), Frame("RoundOfficiallyEnd")];
}
