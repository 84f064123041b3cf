/*
 * Keeps one static instance holding a per-user JSON configuration, loaded when the instance is
 * built. If the file under the user's home folder is missing, it is first created from a bundled
 * Resources text asset. Load failures are only logged and leave the config null, after which most
 * getters throw. Getters insert the environment name into URL templates, and UpdateConfig replaces
 * the whole object and writes it back. The Environment enum and its helpers map lowercase names to
 * enum values.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;
using UnityEngine;
using System.Collections.Generic;

public class Configuration
{
    private static readonly Configuration _instance = new Configuration();
    private Config _config;

    public static Configuration Instance => _instance;

    private Configuration()
    {
        LoadConfig();
    }

    private void LoadConfig()
    {
        try
        {
            // SaveConfig builds this same path, so both must change together.
            string userConfigPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                "appstore",
                "AppStorage",
                "config.json"
            );

            // Ensure the directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(userConfigPath));

            // If config doesn't exist, create it from default
            if (!File.Exists(userConfigPath))
            {
                // Resources paths omit the extension, so this loads config.json from a
                // Resources/Config folder.
                TextAsset defaultConfig = Resources.Load<TextAsset>("Config/config");
                if (defaultConfig != null)
                {
                    File.WriteAllText(userConfigPath, defaultConfig.text);
                    Debug.Log($"Created default config at: {userConfigPath}");
                }
                else
                {
                    Debug.LogWarning("Default config.json not found in Resources/Config/");
                }
            }

            // Load the config
            if (File.Exists(userConfigPath))
            {
                string jsonContent = File.ReadAllText(userConfigPath);
                // Property names come from the JsonPropertyName attributes, and fields absent from
                // the file stay null.
                _config = JsonSerializer.Deserialize<Config>(jsonContent);
            }
            else
            {
                Debug.LogWarning($"Config file not found at: {userConfigPath}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to load config: {e.Message}");
        }
    }

    public Config GetConfig()
    {
        return _config;
    }

    /// <summary>
    /// The placeholder {env} is replaced with the configured environment name. For example, a
    /// template with /{env}/ and environment staging gives /staging/.
    /// </summary>
    public string GetReleaseUrl()
    {
        return _config.ReleaseUrl.Replace("{env}", _config.Environment);
    }

    public Environment GetEnvironment()
    {
        // Throws ArgumentException when the configured name matches no enum member.
        return EnumHelper.ParseEnvironment(_config.Environment);
    }

    public string GetDatabaseReleaseUrl()
    {
        return _config.DatabaseReleaseUrl.Replace("{env}", _config.Environment);
    }

    public string GetAppstoreReleaseUrl()
    {
        return _config.AppstoreReleaseUrl.Replace("{env}", _config.Environment);
    }

    /// <summary>
    /// Returns null for an environment with no entry. A null environment name or a missing
    /// app_versions section throws instead.
    /// </summary>
    public string GetAppVersion(string environment = null)
    {
        string env = environment ?? _config.Environment;
        return _config.AppVersions.ContainsKey(env) ? _config.AppVersions[env] : null;
    }

    /// <summary>
    /// The Enabled default of true applies only when an analytics section exists but omits enabled.
    /// </summary>
    public AnalyticsConfig GetAnalyticsConfig()
    {
        // Return analytics config or default if not configured
        return _config.Analytics ?? new AnalyticsConfig { Enabled = false };
    }

    public void SaveConfig()
    {
        try
        {
            string userConfigPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                "appstore",
                "AppStorage",
                "config.json"
            );

            // Writes every property, including nulls, with indentation.
            string jsonContent = JsonSerializer.Serialize(_config, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(userConfigPath, jsonContent);
            Debug.Log($"Config file updated successfully at: {userConfigPath}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save config: {e.Message}");
        }
    }
    
    /// <summary>
    /// If the save fails, the new config still stays in memory and the error is only logged.
    /// </summary>
    public void UpdateConfig(Config newConfig)
    {
        _config = newConfig;
        SaveConfig();
    }
}

public class Config
{
    [JsonPropertyName("appstore_api_url")]
    public string AppstoreApiUrl { get; set; }

    [JsonPropertyName("websocket_server_address")]
    public string WebSocketServerAddress { get; set; }

    [JsonPropertyName("environment")]
    public string Environment { get; set; }
    
    [JsonPropertyName("release_url")]
    public string ReleaseUrl { get; set; }
    
    [JsonPropertyName("database_release_url")]
    public string DatabaseReleaseUrl { get; set; }
    
    [JsonPropertyName("appstore_release_url")]
    public string AppstoreReleaseUrl { get; set; }

    [JsonPropertyName("app_versions")]
    public Dictionary<string, string> AppVersions { get; set; }

    [JsonPropertyName("appstore_version")]
    public string AppstoreVersion { get; set; }

    [JsonPropertyName("launcher_version")]
    public string LauncherVersion { get; set; }

    [JsonPropertyName("analytics")]
    public AnalyticsConfig Analytics { get; set; }
}

public class AnalyticsConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; } = true;

    [JsonPropertyName("posthog_api_key")]
    public string PosthogApiKey { get; set; }

    [JsonPropertyName("posthog_host")]
    public string PosthogHost { get; set; } = "https://app.posthog.com";
}

// Enum and helper class 

public enum Environment
{
    [EnumMember(Value = "development")] Development,
    [EnumMember(Value = "staging")] Staging,
    [EnumMember(Value = "production")] Production
}

public static class EnumExtensions
{
    /// <summary>
    /// Reads the EnumMember value and falls back to the member name; for example, Staging gives
    /// staging.
    /// </summary>
    public static string GetStringValue(this Environment value)
    {
        EnumMemberAttribute[] attributes = value.GetType()
            .GetField(value.ToString())
            .GetCustomAttributes(typeof(EnumMemberAttribute), false)
            as EnumMemberAttribute[];

        return attributes.Length > 0 ? attributes[0].Value : value.ToString();
    }
}

public static class EnumHelper
{
    /// <summary>
    /// The comparison ignores case, so Production and production both match.
    /// </summary>
    public static Environment ParseEnvironment(string value)
    {
        foreach (Environment env in Enum.GetValues(typeof(Environment)))
        {
            if (env.GetStringValue().Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return env;
            }
        }
        throw new ArgumentException($"Invalid environment string: {value}");
    }
}
