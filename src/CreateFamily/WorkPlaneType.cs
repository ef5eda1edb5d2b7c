/*
 * Kinds of host that an element's resolved work plane id names.
 */
namespace InterOpVALMEVIO.CreateFamily
{
    public enum WorkPlaneType
    {
        None = 0,
        Level = 1,
        GeneralElement = 2,
        RefPlane = 3
    }
}
