/*
 * Holds a minimum and maximum altitude, each bound to a same-named overview path.
 */
using SourceUtils.Attributes;

namespace SourceUtils.Data.Records;

public record VerticalSection([OverviewPath("AltitudeMin")] double AltitudeMin, [OverviewPath("AltitudeMax")] double AltitudeMax);
