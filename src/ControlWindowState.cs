/// <summary>
/// Three states, default, hovered and selected; Default is value 0.
/// </summary>
public enum ControlWindowState
{
    Default, Hovered, Selected
}
