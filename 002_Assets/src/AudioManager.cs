/*
 * A persistent singleton that plays named clips, either as fire-and-forget sounds at a point or
 * through a fixed pool of AudioSources, with a global mute flag. Start builds a name-to-clip map
 * that every play method depends on, then sets the pool volume to 0.25. Muting stops the pool and
 * silences the temporary "One shot audio" objects that PlayClipAtPoint creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class AudioManager : SweetMonoBehaviour {
    public AudioClip[] AudioClips;
    public static bool IsMuted = false;
    private static AudioManager instance = null;
    public static AudioManager Instance {
        get {
            if (instance == null) {
               // The getter does not assign instance itself. The Awake of the instantiated prefab
               // sets it while Instantiate runs, and the getter then returns it.
               AudioManager go = ((GameObject)GameObject.Instantiate(ResourceHandler.Load("Audio/AudioManager_object"))).GetComponent<AudioManager>();
            }
            return instance;
        }
    }
 
    public AudioSource[] sources;
    private Dictionary<string, AudioClip> audioClips;
 
    public void Awake() {
		// If an object named "AudioManager" already exists, its component becomes the instance and
		// any other copy destroys itself. The surviving copy is kept across scene loads.
		GameObject existingObject = GameObject.Find("AudioManager");

		if(existingObject != null) {
			instance = existingObject.GetComponent<AudioManager>();
		}
		
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    public void SetAudio(bool on) {
        if (instance == null)
            return;

        if(!on) {
            mute();
        } else {
            // Unmuting only clears the flag. Stopped pool sources are not restarted, and silenced
            // one-shots keep volume 0.
            IsMuted = false;
        }
    }

    private void mute() {
        foreach (var source in sources) {
            if (source.isPlaying) {
                source.Stop();
            }
        }

        var audioSources = GameObject.FindObjectsOfType(typeof(AudioSource));
        if (audioSources != null) {
            foreach (var t in audioSources) {
                // "One shot audio" is the name Unity gives to the temporary objects that
                // AudioSource.PlayClipAtPoint spawns.
                if (t.name == "One shot audio") {
                    ((AudioSource)t).volume = 0;
                }
            }
        }

        IsMuted = true;
    }

    public void SetVolume(float volume) {
        foreach (var source in sources) {
            source.volume = volume;
        }
        
        // Pool volumes are always updated, but one-shot objects keep their silenced volume while
        // muted.
        if (IsMuted)
            return;
        var audioSources = GameObject.FindObjectsOfType(typeof(AudioSource));
        if (audioSources != null) {
            foreach (var t in audioSources) {
                if (t.name == "One shot audio") {
                    ((AudioSource)t).volume = volume;
                }
            }
        }
    }
    
    public void Start() {
        if (instance == null)
            return;
    
        audioClips = new Dictionary<string, AudioClip>();
        foreach (var a in AudioClips) {
            // Dictionary.Add throws if two clips share a name.
            audioClips.Add(a.name, a);
        }

        SetVolume(.25f);
    
    }

    public void PlaySound(string sound) {
        PlaySound(sound, new Vector3(0f, 0f, 49f));
    }

    public void PlaySound(string sound, Vector3 position, float volume = .25f) {
        if (instance == null)
            return;

        if (IsMuted)
            return;
        
        // An unknown sound name throws KeyNotFoundException from the dictionary indexer.
        AudioClip clip = audioClips[sound];
        AudioSource.PlayClipAtPoint(clip, position, volume);
    }

    public AudioSource PlaySoundPersistent(string sound) {
        if (instance == null)
            return null;

        if (IsMuted)
            return null;

        AudioSource source = getAudioSource();
        source.clip = audioClips[sound];
        source.pitch = 1f;
        source.volume = 0.25f;
        source.Play();
        return source;
    }

    public void PlaySoundDelayed(string sound, float delay) {
        if (instance == null)
            return;

        if (IsMuted)
            return;
        
        AudioSource source = getAudioSource();
        source.clip = audioClips[sound];
        source.volume = 0.25f;
        source.pitch = 1f;
        source.PlayDelayed(delay);
    }

    public void PlaySoundPitched(string sound, float pitch) {
        if (instance == null)
            return;

        if (IsMuted)
            return;
        
        AudioSource source = getAudioSource();
        source.clip = audioClips[sound];
        source.volume = 0.25f;
        source.pitch = pitch;
        source.Play();
    }

    public void PlaySoundPitched(string sound, float pitch, float delay, float volume = .25f) {
        if (instance == null)
            return;

        if (IsMuted)
            return;
        
        AudioSource source = getAudioSource();
        source.clip = audioClips[sound];
        source.volume = volume;
        source.pitch = pitch;
        source.PlayDelayed(delay);
    }
    
    public int GetFreeAudioSources() {
        var result = 0;
        foreach (var source in sources) {
            if (!source.isPlaying) {
                result += 1;
            }
        }
        return result;      
    }

    private AudioSource getAudioSource() {
        // Returns null while muted. Every caller checks IsMuted before this, so they never receive
        // that null.
        if (IsMuted)
            return null;

        foreach (var source in sources) {
            if (!source.isPlaying) {
                return source;
            }
        }
        // When every pool source is busy, a random one is reused and its current sound is cut off.
        return sources[UnityEngine.Random.Range(0, sources.Length)];
    }
}
