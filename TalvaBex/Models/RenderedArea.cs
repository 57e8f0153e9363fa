/*
 * Describes a drawing rectangle whose reported position and size are inset by a border on the axes
 * the display layout allows, while the outer rectangle stays available unchanged. The inset
 * applies horizontally unless the layout is Vertical, and vertically unless it is Horizontal, so
 * any other layout insets both axes.
 */
namespace TalvaBex.Models;

public struct RenderedArea
{
    private readonly double x;
    private readonly double y;
    private readonly double width;
    private readonly double height;

    private double borderWidth;

    /// <summary>
    /// With x 10, borderWidth 5 and a Horizontal layout, X is 15; a Vertical layout returns 10.
    /// </summary>
    public double X => DisplayLayout == Enumerations.DisplayLayout.Vertical ? x : (x + borderWidth);

    public double Y => DisplayLayout == Enumerations.DisplayLayout.Horizontal ? y : (y + borderWidth);

    public double Width
    {
        get
        {
            if (DisplayLayout == Enumerations.DisplayLayout.Vertical)
            {
                return width;
            }

            // Both sides lose the border; if the border is wider than half the size, the full
            // width is returned instead of a negative one, e.g. width 8 with border 5 gives 8.
            return (width - 2 * borderWidth) < 0 ? width : (width - 2 * borderWidth);
        }
    }

    public double Height
    {
        get
        {
            if (DisplayLayout == Enumerations.DisplayLayout.Horizontal)
            {
                return height;
            }

            return (height - 2 * borderWidth) < 0 ? height : (height - 2 * borderWidth);
        }
    }

    public double BorderWidth
    {
        get => borderWidth;
        set => borderWidth = value;
    }

    public Enumerations.DisplayLayout DisplayLayout { get; private set; }

    /// <summary>
    /// Outer rectangle from the raw constructor values, ignoring the border and layout.
    /// </summary>
    public System.Drawing.RectangleF BorderDimension =>
        new System.Drawing.RectangleF(
            new System.Drawing.PointF((float)x, (float)y),
            new System.Drawing.SizeF((float)width, (float)height));

    public RenderedArea(
        double x, double y, double width, double height, 
        Enumerations.DisplayLayout displayLayout,
        double borderWidth = 0)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
        this.borderWidth = borderWidth;

        DisplayLayout = displayLayout;
    }

    public override string ToString()
    {
        return $"X: {X}, Y: {Y}, Width: {Width}, Height: {Height}";
    }
}
