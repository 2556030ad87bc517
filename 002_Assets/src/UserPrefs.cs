using UnityEngine;

/// <summary>
/// PlayerPrefs kept per user: every key is stored under the current user id, which ChangeToNewId
/// switches and the next start reuses. A missing key reads as the default given, else 0 or "".
/// </summary>
public static class UserPrefs
{
    private const string IdKey = "UserPrefs.Id";
    private const string KeysKey = "UserPrefs.Keys";
    private static string Id
    {
        get { return PlayerPrefs.GetString(IdKey, string.Empty); }
    }

    private static string Key(string userId, string key)
    {
        return userId + "/" + key;
    }

    /// <summary>
    /// An id seen for the first time starts with a copy of the current keys, so the progress made
    /// before signing in and the server values stored just before the switch carry over.
    /// </summary>
    public static void ChangeToNewId(string newId)
    {
        if (newId == Id)
        {
            return;
        }
        if (!PlayerPrefs.HasKey(Key(newId, string.Empty)))
        {
            foreach (string key in PlayerPrefs.GetString(KeysKey, string.Empty).Split('|'))
            {
                if (key.Length > 0 && HasKey(key))
                {
                    PlayerPrefs.SetString(Key(newId, key), GetString(key));
                }
            }
            PlayerPrefs.SetString(Key(newId, string.Empty), newId);
        }
        PlayerPrefs.SetString(IdKey, newId);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(Key(Id, key));
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        int value;
        return int.TryParse(GetString(key), out value) ? value : defaultValue;
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    public static string GetString(string key, string defaultValue)
    {
        return HasKey(key) ? PlayerPrefs.GetString(Key(Id, key)) : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }

    /// <summary>
    /// Keys are stored as text and listed once in KeysKey, so a new id can copy them all.
    /// </summary>
    public static void SetString(string key, string value)
    {
        string keys = PlayerPrefs.GetString(KeysKey, string.Empty);
        if (("|" + keys + "|").IndexOf("|" + key + "|") < 0)
        {
            PlayerPrefs.SetString(KeysKey, keys + "|" + key);
        }
        PlayerPrefs.SetString(Key(Id, key), value);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
