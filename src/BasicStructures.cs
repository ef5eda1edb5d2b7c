/*
 * Two small mutable holders, with four and two double components in public fields that the
 * constructors fill from their arguments in order.
 */
namespace InterOpVALMEVIO
{
    /// <summary>
    /// 基础的几个数据结构
    /// </summary>
    public class Vector4d
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Vector4d(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    };

    public class Vector2d
    {
        public double X;
        public double Y;

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    };
}
