/// <summary>
/// Five states, in order: installing, installed, updating, updated, failed.
/// </summary>
public enum AppInstallationStates
{
    Installing, Installed, Updating, Updated, Failed
}
