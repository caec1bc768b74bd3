/*
 * Holds the map name; a de_ or cs_ prefix marks a defuse or hostage map, and no name gives
 * neither.
 */
namespace SourceUtils.Demo.Data.Match;

public class MatchMap
{
    public string? Name { get; private set; }

    public bool IsDefuse => Name?.StartsWith("de_") == true;

    public bool IsHostage => Name?.StartsWith("cs_") == true;

    public void SetName(string name)
    {
        Name = name;
    }
}
