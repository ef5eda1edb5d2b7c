/*
 * Tags which kind of form a curve belongs to and whether it is a profile or a sweep path.
 */
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    public enum CurveType : int
    {
        ExtrusionProfileCurve = 0,
        SweepProfileCurve = 1,
        SweptBlendProfileCurve = 2,
        SweepPathCurve = 3,
        RevolutionProfileCurve = 4,
        BlendProfileCurve = 5,
        FloorProfileCurve = 6,
    }
}
