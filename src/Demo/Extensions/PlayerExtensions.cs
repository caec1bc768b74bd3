using DemoInfo;

namespace SourceUtils.Demo.Extensions;

public static class PlayerExtensions
{
    /// <summary>
    /// A bot has no Steam id.
    /// </summary>
    public static bool IsBot(this Player player) => player.SteamId == 0;
}
