/*
 * Keeps one persistent registry that maps names to prefabs and effect objects. Awake fills it from
 * inspector lists, and static methods query it. Prefabs with an IPeg component anywhere in their
 * hierarchy go into a separate peg list, so GetPeg searches pegs first and then falls back to
 * GetObject. GetObject searches the remaining prefabs and effects and finally tries
 * Resources.Load. Awake also starts a coroutine that waits for the CFX spawn system and preloads
 * any effect it lacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*GameLibrary: Registry of prefabs and effects looked up by name*/
public class GameLibrary : SweetMonoBehaviour
{
    /// <summary>
    /// This is the single live instance. Lookups call Init when it is null and then read it,
    /// relying on the instantiated object's Awake to assign it.
    /// </summary>
    static GameLibrary library;
    public CFX_SpawnSystem particleSpawnSystem;
    public List<GameObject> prefabs;
    public List<GameObject> effects;
    private List<Entry> entries;
    private List<Entry> pegEntries;

    private void Awake()
    {
        if (library != null)
        {
            // A second copy destroys itself, so the first registry and its lists stay the only
            // ones in use.
            Destroy(this.gameObject);
            return;
        }

        library = this;
        DontDestroyOnLoad(gameObject);

        this.entries = new List<Entry>(prefabs.Count + effects.Count);
        this.pegEntries = new List<Entry>();
        particleSpawnSystem.ForceStart();
        foreach (GameObject prefab in prefabs)
        {
            if (prefab.GetComponentInChildren(typeof(IPeg)) != null)
            {
                pegEntries.Add(new Entry(prefab.name, prefab));
            }
            else
            {
                entries.Add(new Entry(prefab.name, prefab));
            }
        }

        foreach (GameObject go in effects)
        {
            this.entries.Add(new Entry(go.name, go));
        }
			
        // The entries already hold the prefab references, so the inspector list is emptied;
        // effects is kept until CheckFXPreload has read it.
        prefabs.Clear();

        this.StartCoroutine(this.CheckFXPreload());
    }

    private IEnumerator CheckFXPreload()
    {
        while (!CFX_SpawnSystem.AllObjectsLoaded)
        {
            yield return null;
        }

        foreach (GameObject go in effects)
        {
            // Each effect the spawn system has not preloaded gets 10 pooled copies.
            if (!CFX_SpawnSystem.ObjectIsPreloaded(go))
            {
                print("GameObject " + go.name + " is not preloaded in CFX_SpawnSystem. Adding 10 preloaded objects now.");
                CFX_SpawnSystem.PreloadObject(go, 10);
            }
        }

        effects.Clear();
			
        yield break;
				
    }

    public static void Init()
    {
        if (library == null)
        {

            var temp = (GameObject)Instantiate((GameObject)ResourceHandler.Load("GameLibrary/GameLibrary_object"));
        }
    }
	
    public static GameObject GetPeg(string name)
    {
        if (library == null)
        {
            Init();
        }

        foreach (Entry entry in library.pegEntries)
        {
            if (name == entry.name)
            {
                return entry.Value;
            }
        }
        return GetObject(name);
    }

    public static GameObject GetObject(string name)
    {
        if (library == null)
        {
            Init();
        }
			
        // there's some potential for performance enhancements here
        // but as this is likely called most at loading time, there's
        // no easy advantage to be found.
        foreach (Entry entry in library.entries)
        {
            // Names compare exactly and case-sensitively, and the first entry with a matching name
            // wins.
            if (name == entry.name)
            {
                return entry.Value;
            }
        }
        // Resources.Load gives null when no asset has that name, so callers can receive null.
        return (GameObject)Resources.Load(name);

    }
}

[System.Serializable]
public class Entry
{
    public string name;
    public GameObject Value;
	
    public Entry(string eName, GameObject _eValue)
    {
        this.name = eName;
        this.Value = _eValue;
    }
}
