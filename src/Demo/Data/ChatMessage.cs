namespace SourceUtils.Demo.Data;

/// <summary>
/// A server message, or a player's message to all or to the team only.
/// </summary>
public record ChatMessage(bool IsServerMessage, bool IsTeamOnly, string Text);
