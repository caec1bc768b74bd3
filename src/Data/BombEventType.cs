/*
 * Lists the bomb plant and defuse stages, including cancellations, plus explosion.
 */
namespace SourceUtils.Data;

public enum BombEventType
{
    BombPlanting,
    BombPlantingCancelled,
    BombPlanted,
    
    BombDefusing,
    BombDefusingCancelled,
    BombDefused,
    BombExploded
}
