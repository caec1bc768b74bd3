using System.Reflection;
using SourceUtils.Attributes;

namespace SourceUtils.Demo.Extensions;

public static class OverviewPathExtensions
{
    public static OverviewPathAttribute? GetOverviewPathAttribute(this PropertyInfo property) =>
        property.GetCustomAttribute<OverviewPathAttribute>();

    /// <summary>
    /// A record's key may stand on the parameter or, through [property: ...], only on the
    /// property of the same name.
    /// </summary>
    public static OverviewPathAttribute? GetOverviewPathAttribute(this ParameterInfo parameter) =>
        parameter.GetCustomAttribute<OverviewPathAttribute>()
        ?? parameter.Member.DeclaringType?.GetProperty(parameter.Name!)?.GetOverviewPathAttribute();
}
