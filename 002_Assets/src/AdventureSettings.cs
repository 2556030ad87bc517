/*
 * Serves app settings from the Resources text asset JSON/AppSettings as static string properties,
 * each one a lookup of its own key in one shared dictionary that is loaded on demand.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class AdventureSettings
{
    private static Dictionary<string, string> settings = new Dictionary<string, string>();
    public static string Endpoint
    { get
      { return getSetting("Endpoint"); }}



    public static string HostName
    { get
      { return getSetting("HostName"); }}



    public static string StatsdServer
    { 
	  get
      { 
        return getSetting("StatsdServer"); 
      }
	}
    
    public static string FacebookPayURL
    {
        get
        {
            return getSetting("FacebookPayURL");
        }
    }

    public static string GoogleAccount
    {
        get
        {
            return getSetting("GoogleAccount");
        }
    }

    public static string GoogleDomain
    {
        get
        {
            return getSetting("GoogleDomain");
        }
    }

    public static string AssetBundlePath
    {
        get
        {
            return getSetting("AssetBundlePath");
        }
    }

    public static string FacebookAppURL
    {
        get
        {
            return getSetting("FacebookAppURL");
        }
    }

    public static string StudioName
    {
        get
        {
            return getSetting("StudioName");
        }
    }

    public static string AppName
    {
        get
        {
            return getSetting("AppName");
        }
    }

    public static string AppVersion
    {
        get
        {
            return getSetting("AppVersion");
        }
    }

    /// <summary>
    /// Clearing first lets a reload run without Add failing on keys already present; each JSON
    /// value is stored through ToString.
    /// </summary>
    static void fillSettings()
    {
        settings.Clear();
        var appSettingsJSON = Resources.Load("JSON/AppSettings") as TextAsset;
        var jObject = JObject.Parse(appSettingsJSON.text);
        foreach (var item in jObject)
        {
            settings.Add(item.Key, item.Value.ToString());
        }
    }

    /// <summary>
    /// The first lookup finds the dictionary empty and loads the whole file. A key absent from the
    /// file reloads it on every request and then throws KeyNotFoundException.
    /// </summary>
    static string getSetting(string key)
    {
        if (!settings.ContainsKey(key))
        {
            fillSettings();
        }
        return settings[key];
    }
}
