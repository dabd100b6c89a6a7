/*
 * Keeps one persistent audio mixer controller that maps snapshot names to AudioMixerSnapshot
 * assets and blends to the snapshot named after each newly loaded scene. Awake fills the name
 * lookup from Snapshots. Start pools and spawns persistent music objects and subscribes to scene
 * loads, and the static helpers route through the lazily found or instantiated instance.
 * currentSnapshot and lastTransitionedTo record the last applied snapshot so doTransition can skip
 * repeats. The pause helpers jump instantly to a pause snapshot and later blend back to
 * currentSnapshot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MixerManager : MonoBehaviour
{

	private static MixerManager _instance;

	public AudioMixerSnapshot[] Snapshots;
	public Dictionary<string,AudioMixerSnapshot> items;
	public AudioMixer audioMixer;
	public AudioMixerSnapshot currentSnapshot;

	/// <summary>
	/// The getter looks for an existing component first. It instantiates the ResourcesManager
	/// prefab only when none exists, the game is playing and it is not quitting.
	/// </summary>
	public static MixerManager instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<MixerManager> ();

				//Tell unity not to destroy this object when loading a new scene!
				if (_instance == null && !isShuttingDown && Application.isPlaying) {
					var newObject = (GameObject)Instantiate (Resources.Load ("ResourcesManager"));
					newObject.name = "_MixerManager";

					_instance = newObject.GetComponent<MixerManager> ();
				}
				DontDestroyOnLoad (_instance.gameObject);
			}

			return _instance;
		}
	}

	public static bool isShuttingDown;
    public Transform[] musicsToSpawn;

    public void LevelWasLoaded (UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
	{
		executeTransition (SceneManagerHelper.ActiveSceneName);
	}

	void OnApplicationQuit ()
	{
		isShuttingDown = true;
	}

	void Awake ()
	{
		if (_instance == null) {
			//If I am the first instance, make me the Singleton
			_instance = this;
			DontDestroyOnLoad (this);
		} else {
			//If a Singleton already exists and you find
			//another reference in scene, destroy it!
			if (this != _instance)
				Destroy (this.gameObject);
		}
		//Mixers
		items = new Dictionary<string, AudioMixerSnapshot> ();
		for (var i = 0; i < Snapshots.Length; i++) {
			// Dictionary.Add throws on a duplicate key, so every snapshot name in Snapshots must
			// be unique.
			items.Add (Snapshots [i].name, Snapshots [i]);
		}
	}

	void Start ()
	{

		foreach(var toSpawn in musicsToSpawn) toSpawn.CreatePool();
	    
        spawnMusics();
		SceneManager.sceneLoaded += LevelWasLoaded;
	}

	void OnDestroy ()
	{
		SceneManager.sceneLoaded -= LevelWasLoaded;
	}

	public void spawnMusics ()
	{
	    foreach (var thing in musicsToSpawn)
	    {
	        var musicSpawn = thing.Spawn();
	        DontDestroyOnLoad(musicSpawn);
	    }
	}

	public void executeTransition (string snapshot, float time = 1f)
	{

		// Null or empty names return early, and unknown names are ignored, leaving currentSnapshot
		// unchanged.
		if (snapshot == null || snapshot.Length < 1) {
			return;
		}
		AudioMixerSnapshot mixerSnapshot = null;
		if (items.TryGetValue (snapshot, out mixerSnapshot)) {
			currentSnapshot = mixerSnapshot;
			lastTransitionedTo = snapshot;
			mixerSnapshot.TransitionTo (time);
		}

	}

	public static string lastTransitionedTo;

	public static void doTransition (string snapshot, float time = 1f)
	{
		if (instance.currentSnapshot.name == snapshot || lastTransitionedTo == snapshot) {
			return;
		}
		instance.executeTransition (snapshot, time);
	}

	public static void TransitionToPause (string pausesnapshot)
	{
		AudioMixerSnapshot mixerSnapshot = null;
		if (instance.items.TryGetValue (pausesnapshot, out mixerSnapshot)) {

			mixerSnapshot.TransitionTo (0);
		} else {
			Debug.Log ("Pause Transition " + pausesnapshot + " not found");
		}

	}

	public static void TransitionToUnpause (float timeToUnpause = 1f)
	{
		instance.currentSnapshot.TransitionTo (timeToUnpause);
	}


}
