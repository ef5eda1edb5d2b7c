/*
 * Re-exports Utility.DOUBLE_EPS as a constant, so both tolerances always agree.
 */
namespace InterOpVALMEVIO.CreateFamily
{
    public static class MathHelper
    {
        //坐标比较的容差(英尺)
        public const double EpsilonEx = Utility.DOUBLE_EPS;
    }
}
