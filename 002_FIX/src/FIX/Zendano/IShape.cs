/*
 * Contract for anything whose shape type can be read and changed.
 */
namespace FIX.Zendano
{
    public interface IShape
    {
        EShapeType ShapeType { get; set; }
    }
}
