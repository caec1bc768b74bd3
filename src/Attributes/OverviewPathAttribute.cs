/*
 * Tags a property or parameter with a path name. The three-argument constructor chains to the
 * one-argument one, then adds a Min/Max range and switches Type from Default to Dictionary.
 */
using System;

namespace SourceUtils.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class OverviewPathAttribute : Attribute
{
    public string Name { get; }

    public int? Min { get; }
    public int? Max { get; }

    public OverviewPathType Type { get; }

    public OverviewPathAttribute(string name)
    {
        Name = name;
    }
    
    public OverviewPathAttribute(string name, int min, int max)
        : this(name)
    {
        Min = min;
        Max = max;
        Type = OverviewPathType.Dictionary;
    }
}

public enum OverviewPathType
{
    Default,
    Dictionary
}
