// A plain stand-in for the Unity engine: the phone's side (input, screen, saved preferences,
// webcam) and the camera, sound and sprite components, as values the player and tests set.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { C, V }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude, horizontalAccuracy, verticalAccuracy;
    }

    public class LocationService
    {
        public bool isEnabledByUser;
        public LocationServiceStatus status;
        public LocationInfo lastData;

        /// <summary>
        /// Goes straight to Running and ignores both arguments, whereas Unity first reports
        /// Initializing and can end in Failed.
        /// </summary>
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) => status = LocationServiceStatus.Running;
    }

    public class Compass
    {
        public bool enabled;
        public float trueHeading, headingAccuracy;
    }

    public class Gyroscope
    {
        public bool enabled;
        public Quaternion attitude;
    }

    public static class Input
    {
        public static LocationService location = new LocationService();
        public static Compass compass = new Compass();
        public static Gyroscope gyro = new Gyroscope();
        public static DeviceOrientation deviceOrientation;
        public static Vector3 mousePosition;
        public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width, height, sleepTimeout;
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight;
    }

    /// Kept in a small file in the working folder, read back when the program starts again.
    public static class PlayerPrefs
    {
        const string FILE = "PlayerPrefs.txt";
        static Dictionary<string, int> values = File.Exists(FILE)
            ? File.ReadAllLines(FILE).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key) => values.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Writes the file only when called, whereas Unity also saves on quitting the application.
        /// </summary>
        public static void Save() => File.WriteAllLines(FILE, values.Select(pair => pair.Key + "=" + pair.Value));
    }

    /// Orthographic, looking along z from its transform's position.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor;

        /// <summary>
        /// Returns the first active Camera regardless of tag, unlike Unity, which wants the tag
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + new Vector3(
            (position.x / Screen.width * 2 - 1) * orthographicSize * aspect, (position.y / Screen.height * 2 - 1) * orthographicSize, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var offset = position - transform.position;
            return new Vector3((offset.x / orthographicSize / aspect + 1) * Screen.width / 2, (offset.y / orthographicSize + 1) * Screen.height / 2, offset.z);
        }
    }

    public class Texture : Object
    {
    }

    public class WebCamTexture : Texture
    {
        /// The phone camera's image rotation, as the device reports it.
        public static int reportedRotation;

        public int requestedWidth, requestedHeight;
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => reportedRotation;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    /// A named placeholder for art.
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
    }

    /// Keeps volume and playing state; one with playOnAwake plays when its object becomes active.
    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool playOnAwake;
        public bool isPlaying;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        internal override void Activated()
        {
            base.Activated();
            if (playOnAwake)
                Play();
        }
    }
}
