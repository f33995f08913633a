/*
 * Enumerates blood quantities from four liters down to one deciliter.
 */
namespace GameEngine.TextureGeneration
{
    public enum BloodAmount
    {
        FourLiter,
        TwoLiter,
        OneLiter,
        HalfLiter,
        QuarterLiter,
        OneDeciliter,
    }
}
