namespace SourceUtils.Demo.Data.Match;

public class MatchGameMode
{
    public int GameType { get; set; }

    public int GameMode { get; set; }

    /// <summary>
    /// The mode code GameType * 16 + GameMode, or Unknown where no member has that code.
    /// </summary>
    public MatchGameModes MatchGameModes
    {
        get
        {
            var code = (MatchGameModes)(GameType * 16 + GameMode);
            return Enum.IsDefined(code) ? code : MatchGameModes.Unknown;
        }
    }
}
