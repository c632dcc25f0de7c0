/*
 * Layers audio sources in over totalTime: Update advances elapsedTime, and UpdateVolumes fades in
 * one more source per timePerTrack slice. Start begins playback itself only when there is no
 * ARController instance.
 */
using UnityEngine;

public class PuzzleAudioController : MonoBehaviour {

	const float MAX_STEP = 5f;
	const float GLOBAL_VOLUME = 0.2f;

	public AudioSource[] audioSources;
	public float totalTime;
	public float elapsedTime;

	bool playing;
	float timePerTrack;

	// Use this for initialization
	void Start () {
		playing = false;
		timePerTrack = totalTime / audioSources.Length;

		if (ARController.Instance == null) {
			StartPlaying ();
		}

		UpdateVolumes ();
	}
	
	// Update is called once per frame
	void Update () {
		if (playing && elapsedTime < totalTime) {
			elapsedTime += Time.deltaTime;
			UpdateVolumes ();
		}
	}

	public void StartPlaying() {
		playing = true;
		elapsedTime = 0;
		foreach (AudioSource source in audioSources) {
			source.Play ();
		}
	}

	public void StopPlaying() {
		playing = false;
		foreach (AudioSource source in audioSources) {
			source.volume = 0;
            source.Stop();
		}
	}

	void UpdateVolumes() {
		for (int i = 0; i < audioSources.Length; i++) {
			// With 3 sources over 30 seconds and elapsed at 5, source 0 gets 1.5 clamped to 1,
			// source 1 gets 0.5 and source 2 gets 0, each then scaled by 0.2.
			audioSources [i].volume = Mathf.Clamp01 ( (elapsedTime / timePerTrack) - (i - 1)) * GLOBAL_VOLUME;
		}
	}
}
