/*
 * Kinds of MEP fitting template: elbow, tee, cross, transition or none.
 */
namespace InterOpVALMEVIO
{
    public enum MEPTemplateType : int
    {
        None = 0,
        MEPElbowComponent = 1,
        MEPTeeComponent = 2,
        MEPCrossComponent = 3,
        MEPTransitionComponent = 4
    }
}
