/*
 * Outline of a measurement; Polygon reads the shape points, the others read the bounds.
 */
namespace Melbelor.ZAF.Base.Service
{
    public enum ShapeType
    {
        Rectangle,
        Ellipse,
        Polygon
    }
}
