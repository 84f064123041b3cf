/// <summary>
/// Three zoom states: idle, in and out; ZoomIdle is value 0.
/// </summary>
public enum ZoomState
{
    ZoomIdle, ZoomIn, ZoomOut
}
