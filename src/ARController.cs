/*
 * Runs a location-based walk between an ordered list of GPS waypoints, and each frame switches
 * between a camera view with a heading marker and a map view, depending on how the device is held.
 * Progress is the index of the next unsolved waypoint, kept in PlayerPrefs. Awake reads it before
 * Start builds the map markers from it, and PuzzleCompleted advances and saves it. A coroutine
 * sends the latest GPS fix to MapController every two seconds, while Update computes distance and
 * bearing to the active waypoint and passes the distance to AudioController. OpenPuzzle switches
 * between puzzle mode and walking mode: opening a puzzle deactivates this object, which also stops
 * its Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

/// <summary>
/// Serializable so the waypoint list can be edited in the Inspector; the list order is the order in
/// which the waypoints are visited.
/// </summary>
[System.Serializable]
public class Waypoint
{
    /// <summary>
    /// GPS position with longitude as x and latitude as y, the order that every distance and
    /// bearing call in this code expects.
    /// </summary>
    public Vector2 gps;
    public GameObject puzzle;
    public Sprite monolithButton;
    public Sprite monolithButtonDown;
    /// <summary>
    /// Filled by Start with the marker spawned for this waypoint, so it is hidden from the
    /// Inspector.
    /// </summary>
    [HideInInspector]
    public MapMonolith mapMonolith;
}

public class ARController : MonoBehaviour
{
		/// <summary>
		/// PlayerPrefs key that holds the index of the next unsolved waypoint.
		/// </summary>
		const string SAVE_WAYPOINT = "SAVE_WAYPOINT";
    /// <summary>
    /// Set in Awake; BackButton reaches BackToMap through it.
    /// </summary>
    public static ARController Instance;

    public RawImage cameraRenderer;
    public GameObject mapView;
    public RectTransform canvas;
    public Text distanceText;
    public RectTransform cameraMarker;
    public RectTransform infoLabel;
    public Text infoText;

    public List<Waypoint> waypoints = new List<Waypoint>();

    public MapMonolith monolithPrefab;
    public RectTransform map;

    public Text statusText;

    public Image monolithButton;

    public GameObject restartDialog;

    public GameObject outro;
    public GameObject intro;

    public AudioSource outroAudio;

    public NoiseAndGrain noise;
    public Grayscale grayscale;
    public AudioController audioController;
    public PuzzleAudioController puzzleAudioController;

    public float distance;
    public float bearing;
    public float bearingDiff;
    public float compass;
    public bool puzzleOpen;
    public Waypoint activeWaypoint;
    /// <summary>
    /// Index of the next waypoint to solve; after the last puzzle it equals waypoints.Count, one
    /// past the end of the list.
    /// </summary>
    public int waypointIndex;

    WebCamTexture webcamTexture;
    
    Coroutine locationCoroutine;

    bool isOutro;

    void Awake()
    {
        
        Instance = this;
        
        Input.gyro.enabled = true;
        Input.compass.enabled = true;
        
        waypointIndex = 0;
        
        if ( PlayerPrefs.HasKey ( SAVE_WAYPOINT ) )
           	waypointIndex = PlayerPrefs.GetInt ( SAVE_WAYPOINT );
        
        if  (waypointIndex == 0)
        	intro.SetActive ( true );
        else
        	intro.SetActive ( false );
        
        // Clamped because a finished game saves waypoints.Count: with 5 waypoints, a saved 5
        // selects index 4. An empty list makes the index -1 and throws.
        activeWaypoint = waypoints[Mathf.Min(waypointIndex, waypoints.Count-1)];
        
        // Writes the key back so it exists from the first launch on.
        PlayerPrefs.SetInt ( SAVE_WAYPOINT, waypointIndex );
        PlayerPrefs.Save ();
    }

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // Setup webcam
        webcamTexture = new WebCamTexture();
        cameraRenderer.material.mainTexture = webcamTexture;
        // Asks the camera for the canvas size; the device may choose another resolution.
        webcamTexture.requestedWidth = (int)canvas.rect.width;
        webcamTexture.requestedHeight = (int)canvas.rect.height;
        webcamTexture.Play();
        
        // Setup camera marker
        cameraMarker.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(canvas.rect.height, canvas.rect.width));
        
        // Spawn map monoliths and setup puzzles for waypoints
        for (int i = 0; i < waypoints.Count; i++)
        {
            // Spawns one marker per waypoint under the map, positioned with MapController's
            // GPS-to-map mapping, whose scale is computed in MapController's Awake.
            var monolith = Instantiate<MapMonolith>(monolithPrefab);
            monolith.transform.SetParent(map.transform, true);
            
            var monolithRectTransform = monolith.GetComponent<RectTransform>();
            monolithRectTransform.localScale = Vector3.one;
            monolithRectTransform.anchoredPosition = MapController.Instance.GetPositionRelativeToMap(waypoints[i].gps);
            // Resets local z so the marker lies in the map's plane after SetParent kept its world
            // position.
            monolithRectTransform.localPosition = new Vector3(monolithRectTransform.localPosition.x, monolithRectTransform.localPosition.y, 0);
            
            // Example: with waypointIndex 2, markers 0 and 1 are shown and solved and the rest are
            // hidden; the current target's marker is revealed after the loop.
            if ( i >= waypointIndex )
            	monolith.gameObject.SetActive ( false );
            else
            	monolith.gameObject.SetActive ( true );
            
            if ( i < waypointIndex )
            	monolith.Solve ();
            
            waypoints[i].mapMonolith = monolith;
            
            if ( waypoints[i].puzzle != null )
            	waypoints[i].puzzle.SetActive(false);
        }
        
        // Reveals the current target's marker, which is the last one once every waypoint is
        // solved.
        activeWaypoint.mapMonolith.gameObject.SetActive(true);
        
        // Requests 5 m desired accuracy and a 5 m update distance, but only if the user has
        // enabled location.
        if (Input.location.isEnabledByUser)
            Input.location.Start(5f, 5f);

        // The handle is stored so OpenPuzzle can stop the coroutine and later start it again.
        locationCoroutine = StartCoroutine(LocationCoroutine());
        
        // Enters walking mode: hides every puzzle and sets the white background. No second
        // coroutine is started, because locationCoroutine is already set.
        OpenPuzzle ( false );
    }
    
    public void OpenRestartDialog ()
    {
    	restartDialog.SetActive(true);
    }
    
    public void DontRestart ()
    {
    	restartDialog.SetActive(false);
    }
    
    public void RestartGame ()
    {
    	restartDialog.SetActive(false);
    	// Clears every saved pref, SAVE_WAYPOINT included, so the reloaded scene's Awake starts
    	// again at waypoint 0 with the intro.
    	PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    	SceneManager.LoadScene("game");
    }
    
    IEnumerator LocationCoroutine()
    {
        // Sends the last fix as (longitude, latitude) every 2 seconds, until it is stopped in
        // OpenPuzzle or this object is deactivated.
        while (true)
        {
            MapController.Instance.SetMapPosition(new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude));
            yield return new WaitForSeconds(2f);
        }
    }

    void Update()
    {
        // Setup camera render texture rotation depending on webcam rotation
        cameraRenderer.rectTransform.rotation = Quaternion.Euler(0, 0, webcamTexture.videoRotationAngle);

        // In portrait, this replaces the rotation just set with the opposite angle.
        if (Input.deviceOrientation == DeviceOrientation.Portrait)
        {
            cameraRenderer.rectTransform.rotation = Quaternion.Euler(0, 0, -webcamTexture.videoRotationAngle);
        }

        // Setup distance to next location
        distance = MapController.GetGPSDistance(activeWaypoint.gps, new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude));
        
        // Holding V forces a zero distance, which brings up the arrival label and the monolith
        // button wherever the user is.
        if ( Input.GetKey (KeyCode.V) )
        	distance = 0;
        
        // Get cameramarker angle offset
        bearing = MapController.Bearing(new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude), activeWaypoint.gps);
        // Unity's trueHeading has bug, that rotates it by 180 deg, when the phone is upside down, correcting this error:
        compass = Input.compass.trueHeading;
        // An attitude x above 0.5 is taken as the upside-down pose; Repeat keeps the flipped
        // heading within 0..360.
        if (Input.gyro.attitude.x > 0.5f)
            compass = Mathf.Repeat(compass - 180, 360);

        // Wrapped into -180..180 (bearing 10 with compass 350 gives 20).
        bearingDiff = Mathf.Repeat(bearing - compass + 180, 360) - 180;
        
        // AudioController eases its own distance toward this value.
        audioController.currentDistance = distance;

        // The distance is already floored to whole meters, so this prints text such as "143 M".
        distanceText.text = distance.ToString() + " M";


        // A ±90 degree video rotation turns the image sideways, so width and height are swapped to
        // fill the canvas after rotating.
        if (Mathf.Abs(webcamTexture.videoRotationAngle) == 90)
        {
            cameraRenderer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvas.rect.height);
            cameraRenderer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvas.rect.width);
        }
        else
        {
            cameraRenderer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvas.rect.width);
            cameraRenderer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvas.rect.height);
        }

        // Camera mode is used whenever the device is not face up or unknown, or while C is held;
        // lying flat shows the map.
        if ( (Input.deviceOrientation != DeviceOrientation.FaceUp && Input.deviceOrientation != DeviceOrientation.Unknown) || Input.GetKey (KeyCode.C) )
        {
            // Restarts a camera that the map branch stopped.
            if (!webcamTexture.isPlaying)
            {
                webcamTexture.requestedWidth = (int)canvas.rect.width;
                webcamTexture.requestedHeight = (int)canvas.rect.height;
                webcamTexture.Play();
            }
            
            cameraRenderer.gameObject.SetActive(true);
            grayscale.enabled = true;
			noise.enabled = true;
			mapView.SetActive(false);
			
			// Setup AR camera marker
            if (Mathf.Abs(webcamTexture.videoRotationAngle) == 90)
            {
                // With a sideways feed, the marker is hidden and a prompt to rotate is shown
                // instead.
                infoLabel.gameObject.SetActive(true);
                infoText.text = "TURN YOUR DEVICE\nTO LANDSCAPE";
                cameraMarker.gameObject.SetActive(false);
            }
            else
            {
                infoLabel.gameObject.SetActive(false);
                cameraMarker.gameObject.SetActive(true);
                cameraMarker.localRotation = Quaternion.identity;
                // Maps bearingDiff -30..30 onto the canvas from its left edge to its right edge;
                // Mathf.Lerp clamps t, so beyond ±30 degrees the marker stays pinned to an edge.
                // Example: width 800 and bearingDiff 15 give t 0.75 and target x 200, which the
                // marker approaches by a deltaTime*5 fraction each frame.
                cameraMarker.anchoredPosition = Vector2.Lerp(cameraMarker.anchoredPosition, new Vector2(Mathf.Lerp(-canvas.rect.width * 0.5f, canvas.rect.width * 0.5f, (bearingDiff + 30f) / (60f)), 0f), Time.deltaTime * 5f);
            }

            // Within 20 m, the arrival text takes over the label, including any rotate prompt.
            if (distance < 20)
            {
                infoLabel.gameObject.SetActive(true);
                infoText.text = "YOU ARE HERE\nLOOK AROUND";
            }
            else if (Mathf.Abs (webcamTexture.videoRotationAngle) != 90)
            {
                // Hidden only for an upright feed, so the rotate prompt set above stays visible.
                infoLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            if (webcamTexture.isPlaying)
            {
                // Stops the camera while the map is shown.
                webcamTexture.Stop();
            }

            cameraRenderer.gameObject.SetActive(false);
            grayscale.enabled = false;
			noise.enabled = false;
			mapView.SetActive(true);
        }

        // Shows the larger of the horizontal and vertical GPS errors, floored.
        statusText.text = "Location: " + Input.location.status.ToString() + "\nGPS accuracy: " + Mathf.Floor(Mathf.Max(Input.location.lastData.horizontalAccuracy, Input.location.lastData.verticalAccuracy)) + " M" + "\nCompass accuracy: " + Mathf.Floor(Input.compass.headingAccuracy) + " M";

        // The button appears within 25 m, a little farther out than the 20 m label. Update does
        // not run while a puzzle is open, so the pressed sprite set by OpenPuzzle is not
        // overwritten.
        if (distance <= 25)
        {
            monolithButton.gameObject.SetActive(true);
            monolithButton.sprite = activeWaypoint.monolithButton;
        }
        else
        {
            monolithButton.gameObject.SetActive(false);
        }
    }
    
    public void BackToMap()
    {
       OpenPuzzle(false);
    }

    public void PuzzleCompleted()
    {
        // Marks the current marker solved and logs its index before advancing.
        activeWaypoint.mapMonolith.Solve();
        
				Analytics.CustomEvent ( "CompleteMonolith", new Dictionary<string, object>{{"index", waypointIndex}});
        
        waypointIndex++;

        if (waypointIndex < waypoints.Count)
        {
            activeWaypoint = waypoints[waypointIndex]; 
        }
        else
        {
        	// Set before the OpenPuzzle(false) call below, so that call leaves the walking audio
        	// off during the outro.
        	isOutro = true;
        	
            // Set before the outro is activated, so the source plays when its object wakes.
            outroAudio.playOnAwake = true;
        	outro.gameObject.SetActive ( true );
            audioController.gameObject.SetActive(false);
            
        }
        
        OpenPuzzle ( false );
        
        // Shows the next target's marker; after the last waypoint, activeWaypoint is still the
        // last entry, so its marker is shown again.
        activeWaypoint.mapMonolith.gameObject.SetActive(true);
        // Resets the audio's eased distance to the real distance to the new target, so volumes
        // jump to it instead of gliding from the old value.
        audioController.SetInitialDistance(MapController.GetGPSDistance(new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude), activeWaypoint.gps));
        
        
        // Saved after advancing, so a relaunch resumes at the next waypoint, or at the end with
        // the intro hidden.
        PlayerPrefs.SetInt ( SAVE_WAYPOINT, waypointIndex );
        PlayerPrefs.Save ();
        
        
    }

    public void OpenPuzzle(bool value)
    {
        puzzleOpen = value;

				if ( !isOutro )
        	audioController.gameObject.SetActive(!value);
        
        // Deactivating this object halts its Update and coroutines while a puzzle is open. Closing
        // reactivates it first, so StartCoroutine below can run.
        gameObject.SetActive(!value);

        if (value)
        {
            if (locationCoroutine != null)
            {
                StopCoroutine(locationCoroutine);
                // Cleared so the closing branch knows it must start a new coroutine.
                locationCoroutine = null;
            }

            Camera.main.backgroundColor = Color.black;
            monolithButton.sprite = activeWaypoint.monolithButtonDown;
            
            activeWaypoint.puzzle.SetActive(true);
            puzzleAudioController.StartPlaying();
            
            Analytics.CustomEvent ( "OpenMonolith", new Dictionary<string, object>{{"index", waypointIndex}});
        }
        else
        {
            if (locationCoroutine == null)
            {
                locationCoroutine = StartCoroutine(LocationCoroutine());
            }

            Camera.main.backgroundColor = Color.white;
            monolithButton.sprite = activeWaypoint.monolithButton;
            monolithButton.gameObject.SetActive(false);
            
            puzzleAudioController.StopPlaying();

            // Hides every puzzle, not only the active one, because PuzzleCompleted may already
            // have moved activeWaypoint on.
            for (int i = 0; i < waypoints.Count; i++)
            {
                if (waypoints[i].puzzle)
                {
                    waypoints[i].puzzle.SetActive(false);
                }
            }
        }

        // Landscape autorotation stays off while a puzzle is open.
        Screen.autorotateToLandscapeLeft = !value;
        Screen.autorotateToLandscapeRight = !value;

    }
}
