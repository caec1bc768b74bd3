using DemoInfo;
using Serilog;

namespace SourceUtils.Demo.Analyzers;

/// <summary>
/// Base of every analyzer: the caller sets Parser, then calls Setup before parsing and TearDown
/// after it.
/// </summary>
public abstract class GenericDemoAnalyzer
{
    public DemoParser Parser { get; set; } = default!;

    protected ILogger Logger => Log.ForContext(GetType());

    public abstract void Setup();

    public abstract void TearDown();
}
