/*
 * A per-round record of the end reason, which is null while unset.
 */
using DemoInfo;

namespace SourceUtils.Demo.Data;

public class Round
{
    public RoundEndReason? Reason { get; set; }
}
