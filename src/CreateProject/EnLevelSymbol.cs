/*
 * Numbers the three level symbol head styles, starting at one.
 */
namespace InterOpVALMEVIO.CreateProject
{
    public enum EnLevelSymbol
    {
        ES_UpperHeader = 1,
        ES_LowerHeader = 2,
        ES_NoHeader = 3,
    }
}
