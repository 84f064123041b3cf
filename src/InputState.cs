/// <summary>
/// Two input modes; Trackpad, value 0, is the default value.
/// </summary>
public enum InputState
{
    Trackpad, Mouse
}
