/*
 * Round phases in order; None, value zero, is the default.
 */
namespace SourceUtils.Demo.Analyzers;

public enum RoundState
{
    None,
    Freezetime,
    Running,
    RoundEnding,
    RoundEnded
}
