/*
 * User-facing message strings for the update flow and for failed app downloads, kept as constants
 * so every caller shows the same text.
 */
using System;
using UnityEngine;

/// <summary>
/// All notifications description
/// </summary>

public class NotificationDescription
{
    /* Update Service */
    public const string UP_TO_DATE = "Your app is up to date.";
    public const string DOWNLOADING_THE_APP = "Downloading the app";
    public const string NEW_VERSION_AVAILABLE = "New Version Available";
    public const string CHECKING_FOR_UPDATES = "Checking for updates";
    public const string UPDATE_AVAILABLE = "Update Available";
    public const string UPDATE_NOW = "Update Now";
    /// <summary>
    /// The two newlines show the question, then a blank line, then the restart note.
    /// </summary>
    public const string UPDATE_PROMPT_TITLE = "An update is available. Do you want to download and install it now?\n\nThe application will close and restart after the update.";
    public const string LATEST_VERSION_FETCH_FAILED = "Failed to get latest version.";
    public const string FAILED_TO_DOWNLOAD = "Failed to download update.";
    public const string UPDATE_CANCELLED = "Update cancelled.";
    /// <summary>
    /// Same wording as the message in InitHttp's install and update error logs.
    /// </summary>
    public const string FAILED_TO_DOWNLOAD_APPS = "Maximum retries reached and unable to connect to the server. Click Restart to try again.";
}
