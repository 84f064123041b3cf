/// <summary>
/// The saved state of one window, sent as the settings of app_update_state. isLoaded marks a
/// window that is open, so a closing save leaves it false and the window is not restored.
/// </summary>
[System.Serializable]
public class WindowSettings
{
    public string workspaceId { get; set; } = "";
    public string appId { get; set; } = "";
    public string guid { get; set; } = "";
    public float[] position { get; set; }
    public float[] scale { get; set; }
    public int[] contentResolution { get; set; }
    public string url { get; set; } = "";
    public string title { get; set; } = "";
    public bool isLoaded { get; set; }
}
