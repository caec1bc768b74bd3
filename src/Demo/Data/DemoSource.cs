/*
 * Where a demo came from; None, value zero, is the default.
 */
namespace SourceUtils.Demo.Data;

public enum DemoSource
{
    None,
    Valve,
    FaceIt
}
