/*
 * Integer codes telling the point category from the line category.
 */
namespace InterOpVALMEVIO
{
    public enum RevitCategory : int
    {
        PointCategory = 0,
        LineCategory = 1
    }
}
