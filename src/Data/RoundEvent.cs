/*
 * Value-compared record carrying only the tick at which a round event happened.
 */
using DemoInfo;

namespace SourceUtils.Data;

public record RoundEvent(int Tick);
