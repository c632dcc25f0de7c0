/*
 * Layers looping sources by proximity. ARController writes currentDistance each frame, Update
 * eases distance toward it, and UpdateVolumes turns that distance into per-source volumes plus a
 * final source near arrival.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
	const float MAX_STEP = 5f;
	const float DIFF_PER_SECOND = 1f;
	const float MIN_DISTANCE = 25f;
	
	
    public AudioSource[] audioSources;
    public float[] maxVolumes;
    public AudioSource finalSource;
    public float finalMaxVolume;
    public float maxDistance;
    public float currentDistance;
    public float distance;
    float soundStep;
    
    void Start()
    {
        currentDistance = maxDistance;
        distance = currentDistance;
        UpdateVolumes();
    }

    void Update()
    {
        var diff = Mathf.Abs(distance - currentDistance);
        // Only moves while the gap exceeds 1 m, closing a deltaTime fraction of the gap each
        // frame.
        if (diff > DIFF_PER_SECOND)
        {
            distance += (currentDistance - distance) * Time.deltaTime * DIFF_PER_SECOND;
            UpdateVolumes();
        }
    }

    public void SetInitialDistance(float value)
    {
        distance = value;
        UpdateVolumes();
    }

    private void UpdateVolumes()
    {
        if (distance < maxDistance)
        {
            float clampedDistance = Mathf.Max(0, distance - MIN_DISTANCE);
            // Example: maxDistance 500, distance 275 and 5 sources give clamped 250 and soundStep
            // 2, so sources 0 to 2 play at their max volume and sources 3 and 4 are silent. At 25
            // m or less, every source is full.
            soundStep = (maxDistance - clampedDistance) / maxDistance * (audioSources.Length-1);
        }
        else
        {
            soundStep = 0f;
        }

        for (int i=0; i < audioSources.Length; i++)
        {
            audioSources[i].volume = Mathf.Clamp01 ( soundStep - (i-1) ) * maxVolumes[i];
        }
				
				// Between 25 and 27 m the final volume is left unchanged, so small jitter near 25
				// m does not toggle it.
				if ( distance < MIN_DISTANCE && finalSource != null )
						finalSource.volume = finalMaxVolume;
				else if ( distance > 27 && finalSource != null )
						finalSource.volume = 0f;
    }
}
