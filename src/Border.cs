/// <summary>
/// None, then the borders in BorderHelper.sideDirections order, so (int)border is that border's
/// cursor index.
/// </summary>
public enum Border
{
    None, Left, Right, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight
}
