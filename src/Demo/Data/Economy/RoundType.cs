/*
 * Economy round categories, ordered from pistol and eco up to full buy.
 */
namespace SourceUtils.Demo.Data.Economy;

public enum RoundType
{
    Pistol,
    Eco,
    
    SemiEco,
    
    SemiBuy,

    FullBuy
}
