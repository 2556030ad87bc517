/*
 * Holds the settings of every level, loaded once from LevelIO's map settings JSON into
 * numeric-keyed maps and string-keyed variants in abMaps. Instance builds it lazily, ResetAll
 * rebuilds it from the file, and Reset rereads a single level. GetLevelSettings prefers the user's
 * variant entry, then the numeric entry, and otherwise creates and caches a default. Changes made
 * with SetLevelSettings stay in memory; SaveMapSettings writes a level out separately.
 */
using System;
using System.Collections.Generic;
using LevelSerializer;
using Newtonsoft.Json.Linq;

public class MapSettingsManager
{
    private static MapSettingsManager instance;
    private Dictionary<int, MapSettings> maps = new Dictionary<int, MapSettings>();
    private Dictionary<string, MapSettings> abMaps = new Dictionary<string, MapSettings>();

    private MapSettingsManager()
    {
        // Import data from JSON file
        JObject allMaps = JObject.Parse(LevelIO.ReadMapSettings());
        // make dictionary out of them
        foreach (JProperty levelSettings in allMaps.Properties())
        {
            int key;
            if (Int32.TryParse(levelSettings.Name, out key))
            {
                // TryParse accepts a leading minus, so "-3" is stored under -3 while its default
                // name uses 3.
                if (levelSettings.Name.Contains("-"))
                {
                    maps.Add(key, new MapSettings((JObject) levelSettings.Value, -key));
                }
                else
                {
                    // Add throws if two property names parse to the same number, such as "5" and
                    // "05".
                    maps.Add(key, new MapSettings((JObject)levelSettings.Value, key));

                }
            }
            else
            {
                // A name that does not parse, such as "12a", is stored as given. The letters a, b
                // and c are stripped only to get 12 for the default name, and any other character
                // makes int.Parse throw.
                abMaps.Add(levelSettings.Name, new MapSettings((JObject)levelSettings.Value, int.Parse(levelSettings.Name.Replace("a", string.Empty).Replace("b", string.Empty).Replace("c", string.Empty))));
            }

        }
    }

    public static MapSettings Reset(int key)
    {
        JObject allMaps = JObject.Parse(LevelIO.ReadMapSettings());
        // Rereads the file and replaces only this key's entry; a key missing from the file gets the
        // same default settings as GetLevelSettings.
        JToken saved = allMaps["" + key];
        // Only the numeric entry is replaced; abMaps keeps its loaded values.
        Instance.maps[key] = saved != null
            ? new MapSettings((JObject) saved, key)
            : new MapSettings(5, "level " + key, new LevelStars(), LevelGoals.ClearBluePegs);
        return Instance.maps[key];
    }

    public static void ResetAll()
    {
        instance = new MapSettingsManager();
    }


    public static void SaveMapSettings(int key, MapSettings map)
    {
        // Writes the serialized map through LevelIO without touching the in-memory dictionaries.
        LevelIO.WriteMapSettings(map.Serialize(), key);
    }

    public MapSettings GetLevelSettings(int levelIndex)
    {
        // Adding an int to a string concatenates them, so level 12 with variant "b" looks up
        // "12b".
        if (AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null && this.abMaps.ContainsKey(levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant))
        {
            return this.abMaps[levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant];
        }

        if (maps.ContainsKey(levelIndex))
        {
            return maps[levelIndex];
        }

        // The default is cached, so later calls return the same object and Exists reports true for
        // it.
        maps.Add(levelIndex, new MapSettings(5, "level " + levelIndex, new LevelStars(), LevelGoals.ClearBluePegs));
        return maps[levelIndex];
    }

    public void SetLevelSettings(int levelIndex, MapSettings map)
    {
        // Replaces the in-memory entry only; nothing is passed to LevelIO.
        maps[levelIndex] = map;
    }

    public static bool Exists(int levelIndex)
    {
        // Checks numeric keys only, not abMaps.
        return Instance.maps.ContainsKey(levelIndex);
    }

    /// <summary>
    /// Returns the first gap after a run 1,2,3... in key enumeration order; a first key other than
    /// 1 returns 1, and an unbroken run returns the index after its last key.
    /// </summary>
    public int NewLevelIndex()
    {
        // Example: keys enumerated as 1, 2, 4 give 3, and keys 2, 3 give 1.
        int max = 0;
        foreach (int key in maps.Keys)
        {
            if (key > 0 && key - max == 1)
            {
                max = key;
            }
            else
            {
                return max + 1;
            }
        }

        return max + 1;
    }

    public static MapSettingsManager Instance
    {
        // The first access parses the whole map settings file.
        get { return instance ?? (instance = new MapSettingsManager()); }
    }
}
