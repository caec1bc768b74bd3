namespace SourceUtils.Serializer;

public class VdfSerializerOptions
{
    /// <summary>
    /// Binds members without an OverviewPath attribute by their own name.
    /// </summary>
    public bool IncludeAllProperties { get; set; }

    /// <summary>
    /// Matches keys regardless of case.
    /// </summary>
    public bool IgnoreCase { get; set; }
}
