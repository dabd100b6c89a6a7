/*
 * Starts a random results clip and then level music on each scene load, from one persistent
 * component. A few scenes keep their current music, two get fixed track indices and all others
 * draw a random track. Tracks are shuffled without repeats through hasntPlayedMusic and
 * alreadyPlayedMusic, skipping specialOccasion entries. SetMusic plays each version of the chosen
 * track on the audio source at the same position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
	private static MusicManager _instance;

	public AudioSource ScoreBoardSource;
	public List<AudioSource> audioSources;
	public List<MusicSystem> audioClipsList = new List<MusicSystem>();
	public List<AudioClip> resultsClips = new List<AudioClip>();
	public List<MusicSystem> hasntPlayedMusic = new List<MusicSystem>();
	public List<MusicSystem> alreadyPlayedMusic = new List<MusicSystem>();

	public static MusicManager instance
	{
		get {
			// Instance required for the first time
			if (_instance == null) 
			{
				_instance = FindObjectOfType<MusicManager> ();
	 
				// Tell unity not to destroy this object when loading a new scene!
				if (_instance == null && !isShuttingDown && Application.isPlaying) 
				{
					var newObject = (GameObject)Instantiate (Resources.Load ("ResourcesManager"));

					_instance = newObject.GetComponent<MusicManager> (); 
				}
					
				DontDestroyOnLoad (_instance.gameObject);
			}

			return _instance;
		}
	}
	
	public static bool isShuttingDown;

    public void LevelWasLoaded(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
	{
		// Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1 can be
		// picked.
		ScoreBoardSource.clip = resultsClips[Random.Range(0, resultsClips.Count)];
		ScoreBoardSource.Play();

		if(arg0.name=="Loader"||arg0.name=="Reload"||arg0.name=="LevelEditor")
		{
			return;
		}
		else if(arg0.name=="Cemetery")
		{
			SetMusic(4);
		}
		else if(arg0.name=="SnowyMountains")
		{
			SetMusic(5);
		}
		else
		{
			PlayRandomMusic();
		}
    }

    public void PlayRandomMusic()
    {
        // When the pool is empty, for example on the first call, it is refilled from every
        // non-special track.
        if (hasntPlayedMusic.Count <= 0)
        {
            alreadyPlayedMusic.Clear();
            for (int i = 0; i < audioClipsList.Count; i++)
            {
                if (!audioClipsList[i].specialOccasion)
                {
                    hasntPlayedMusic.Add(audioClipsList[i]);
                }
            }
        }

        MusicSystem music = hasntPlayedMusic[Random.Range(0, hasntPlayedMusic.Count)];

        if (hasntPlayedMusic.Contains(music))
        {
            hasntPlayedMusic.Remove(music);
        }
        if (!alreadyPlayedMusic.Contains(music))
        {
            alreadyPlayedMusic.Add(music);
        }
        
        int index = FindIndexMusic(music);
        Debug.Log("Setting new music to be " + music.musicName + " index " + index);
        SetMusic(index);

        // Once the last unplayed track is taken, the pool is refilled at once without the track
        // just chosen. With tracks A, B and C, after C plays the pool becomes A and B, so C cannot
        // come next unless it is the only non-special track.
        if (hasntPlayedMusic.Count <= 0)
        {
            alreadyPlayedMusic.Clear();
            alreadyPlayedMusic.Add(audioClipsList[index]);
            for (int i = 0; i < audioClipsList.Count; i++)
            {
                if (!audioClipsList[i].specialOccasion && i != index)
                {
                    hasntPlayedMusic.Add(audioClipsList[i]);
                }
            }
        }
    }

    public int FindIndexMusic(MusicSystem musicSystem)
    {
        for (int i = 0; i < audioClipsList.Count; i++)
        {
            if (musicSystem.musicName == audioClipsList[i].musicName)
            {
                return i;
            }
        }

        // A name with no match falls back to a random index instead of failing.
        return Random.Range(0, audioClipsList.Count);
    }

    public static int lastMusicTo;

    public void SetMusic(int musicNumber)
    {
        lastMusicTo = musicNumber;
        for (int n = 0; n < audioSources.Count; n++)
        {
            // Sources and versions are paired by position. With three audioSources and two
            // differentVersions, sources 0 and 1 get clips and play, and source 2 is left
            // untouched.
            if (lastMusicTo < audioClipsList.Count && n < audioSources.Count && n < audioClipsList[lastMusicTo].differentVersions.Count)
            {
                audioSources[n].clip = audioClipsList[lastMusicTo].differentVersions[n];
                audioSources[n].Play();
            }
        }
    }

    void OnApplicationQuit()
    {
        isShuttingDown = true;
    }

    void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            if(this != _instance)
                Destroy(this.gameObject);
        }

        SceneManager.sceneLoaded += LevelWasLoaded;
    }
    void OnDestroy()
    {
        SceneManager.sceneLoaded -= LevelWasLoaded;
    }
}

[System.Serializable]
public class MusicSystem
{
    public string musicName;
    public bool specialOccasion;
    public List<AudioClip> differentVersions = new List<AudioClip>();
}
