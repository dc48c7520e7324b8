/*
 * Enumerations configuring touch controls: drag and lock axes, screen anchors, sprite shapes,
 * touch sources, and units in percent or pixels.
 */
namespace InControl
{
    public enum DragAxis
    {
        Both,
        Horizontal,
        Vertical,
    }

    public enum LockAxis
    {
        None,
        Horizontal,
        Vertical,
    }

    /// <summary>
    /// Anchors run down the left column first, then the center column, then the right, each from
    /// top to bottom. TopLeft is 0, Center is 4 and BottomRight is 8.
    /// </summary>
    public enum TouchControlAnchor
    {
        TopLeft,
        CenterLeft,
        BottomLeft,
        TopCenter,
        Center,
        BottomCenter,
        TopRight,
        CenterRight,
        BottomRight,
    }

    public enum TouchSpriteShape
    {
        Oval,
        Rectangle,
    }

    public enum TouchType
    {
        Direct,
        Indirect,
        Stylus,
        Mouse,
    }

    public enum TouchUnitType
    {
        Percent,
        Pixels,
    }
}
