/*
 * Categorizes a position as kill, death, assist, flash or flash-assist related.
 */
namespace SourceUtils.Demo.Analyzers;

public enum PositionType
{
    Kill,
    Death,
    Assist,
    Flash,
    FlashAssist
}
