// Runs every analyzer over an event script, or reads a KeyValues overview file, and prints what
// they collect as JSON: dotnet run --project example -- FILE
using System.Text.Json;
using System.Text.Json.Serialization;
using DemoInfo;
using SourceUtils.Data.Generic;
using SourceUtils.Demo.Analyzers;
using SourceUtils.Serializer;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE (an event script, or a .txt overview file)");
    return 1;
}

// IncludeFields lets members exposed as fields serialize, and enums print as their names.
var jsonOptions = new JsonSerializerOptions
{
    WriteIndented = true,
    IncludeFields = true,
    Converters = { new JsonStringEnumConverter() }
};

// A .txt file is bound as a KeyValues overview; every other path is replayed as an event script.
if (Path.GetExtension(args[0]) == ".txt")
{
    try
    {
        var overview = VdfSerializer.Deserialize(File.ReadAllText(args[0])).SerializeTo<OverviewDescription>();
        Console.WriteLine(JsonSerializer.Serialize(overview, jsonOptions));
        return 0;
    }
    catch (VdfSerializerException e)
    {
        // Only serializer errors become a message and exit code 1; other exceptions propagate.
        Console.Error.WriteLine(e.Message);
        return 1;
    }
}

using var stream = File.OpenRead(args[0]);
var parser = new DemoParser(stream);
var match = new MatchAnalyzer();
var stats = new StatsAnalyzer(match);
var economy = new EconomyAnalyzer(match);
var positions = new PositionAnalyzer(match, stats);
var roundEvents = new RoundEventAnalyzer(match, stats);
var chat = new ChatExtractor();
var endOfMatch = new EndOfMatchAnalyzer();
// Setup runs in array order, with match ahead of the analyzers built on it.
GenericDemoAnalyzer[] analyzers = { match, stats, economy, positions, roundEvents, chat, endOfMatch };
foreach (var analyzer in analyzers)
{
    analyzer.Parser = parser;
    analyzer.Setup();
}
// The header is parsed first, then ParseToEnd replays every later line; TearDown follows only once
// parsing is done.
parser.ParseHeader();
parser.ParseToEnd();
foreach (var analyzer in analyzers)
{
    analyzer.TearDown();
}

// An anonymous object whose member names become the JSON keys; Economy is the per-round
// dictionary.
var report = new
{
    Map = match.Map.Name,
    match.Source,
    match.TickRate,
    GameMode = match.MatchGameMode.MatchGameModes,
    RoundsPlayed = stats.Rounds,
    stats.TeamA,
    stats.TeamB,
    Players = stats.Stats,
    Economy = economy.RoundEconomies.GetAll(),
    positions.KillPositions,
    roundEvents.RoundData,
    chat.Messages,
    endOfMatch.RankUpdates,
    endOfMatch.MatchParties
};
Console.WriteLine(JsonSerializer.Serialize(report, jsonOptions));
return 0;
