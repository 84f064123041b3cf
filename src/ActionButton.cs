/// <summary>
/// The header's control buttons in their hierarchy order.
/// </summary>
public enum ActionButton
{
    TrueToSize, FullScreen, Close
}
