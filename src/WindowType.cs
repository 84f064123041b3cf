/// <summary>
/// Keys the window id counters; App alone yields titles like "App 1".
/// </summary>
public enum WindowType
{
    App
}
