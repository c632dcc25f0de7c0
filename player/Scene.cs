/*
 * Builds the "game" scene's objects in code and sets every reference the scripts use: a camera
 * with two image effects, a canvas holding the ARController with its texts, dialogs and map, a
 * monolith template, walking and puzzle audio, and three puzzles. SceneManager runs Build while
 * Awake is held back, so all of these fields are set before any script's Awake, and objects left
 * inactive here stay unawoken until something activates them. Make creates each object under its
 * parent, Sized gives a RectTransform its size, Sources adds silent audio children, and Waypoint
 * lays out one puzzle.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The scene "game", built in code with its fields set as the editor would have set them.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Indexed by puzzle number minus one; the second point lies 0.001 further in x than the first,
    /// and the third lies 0.001 further in y than the second.
    /// </summary>
    static readonly Vector2[] WAYPOINTS = { new Vector2(14.4044520f, 50.0880000f), new Vector2(14.4054520f, 50.0880000f), new Vector2(14.4054520f, 50.0890000f) };

    public static void Build()
    {
        var camera = Make("Main Camera", null, 0, 0, typeof(Camera), typeof(CameraScript), typeof(NoiseAndGrain), typeof(Grayscale));
        camera.transform.localPosition = new Vector3(0, 0, -10);
        // A ratio of 16:9 matches the 1920x1080 screen that Player.Start sets.
        camera.GetComponent<CameraScript>().aspectRatio = 16f / 9f;

        var canvas = Make("Canvas", null, 0, 0, typeof(RectTransform), typeof(ARController));
        var ui = canvas.GetComponent<ARController>();
        ui.canvas = Sized(canvas, 1920, 1080);
        ui.noise = camera.GetComponent<NoiseAndGrain>();
        ui.grayscale = camera.GetComponent<Grayscale>();
        ui.cameraRenderer = Make("camera view", canvas, 0, 0, typeof(RawImage)).GetComponent<RawImage>();
        ui.cameraMarker = Sized(Make("camera marker", canvas, 0, 0, typeof(Image)), 100, 100);
        ui.cameraMarker.GetComponent<Image>().sprite = new Sprite("marker");
        var infoLabel = Make("info label", canvas, 0, 200, typeof(RectTransform));
        ui.infoLabel = (RectTransform)infoLabel.transform;
        ui.infoText = Make("info text", infoLabel, 0, 0, typeof(Text)).GetComponent<Text>();
        ui.distanceText = Make("distance", canvas, 0, -450, typeof(Text)).GetComponent<Text>();
        ui.statusText = Make("status", canvas, -800, 450, typeof(Text)).GetComponent<Text>();
        ui.monolithButton = Make("monolith button", canvas, 0, -300, typeof(Image)).GetComponent<Image>();
        // The "yes" and "no" taps in Player act only while this object is active in hierarchy.
        ui.restartDialog = Make("restart dialog", canvas, 0, 0, typeof(Text));
        ui.restartDialog.GetComponent<Text>().text = "RESTART THE GAME?";
        ui.restartDialog.SetActive(false);
        ui.intro = Make("intro", canvas, 0, 0, typeof(Image));
        ui.intro.GetComponent<Image>().sprite = new Sprite("intro");
        ui.outro = Make("outro", canvas, 0, 0, typeof(Image), typeof(AudioSource));
        ui.outro.GetComponent<Image>().sprite = new Sprite("outro");
        ui.outroAudio = ui.outro.GetComponent<AudioSource>();
        ui.outro.SetActive(false);

        // The nesting runs map view, viewport, map controller, map, player marker, so the marker
        // is a child of the map and moves with it.
        ui.mapView = Make("map view", canvas, 0, 0, typeof(RectTransform));
        var viewport = Make("viewport", ui.mapView, 0, 0, typeof(RectTransform));
        var mapObject = Make("map controller", viewport, 0, 0, typeof(RectTransform), typeof(MapController));
        var mapController = mapObject.GetComponent<MapController>();
        mapController.canvas = ui.canvas;
        mapController.viewPort = Sized(viewport, 1920, 1080);
        mapController.map = ui.map = (RectTransform)Make("map", mapObject, 0, 0, typeof(Image)).transform;
        ui.map.GetComponent<Image>().sprite = new Sprite("map");
        mapController.marker = (RectTransform)Make("player marker", ui.map.gameObject, 0, 0, typeof(Image)).transform;
        mapController.marker.GetComponent<Image>().sprite = new Sprite("player");
        // Each anchor pairs a gps point with a map point: a step of 0.01 in either coordinate
        // matches 1000 map units in the same direction.
        mapController.mainAnchor = new MapAnchorPoint { gpsPosition = new Vector2(14.40f, 50.09f), mapPosition = new Vector2(0, 0) };
        mapController.rightAnchor = new MapAnchorPoint { gpsPosition = new Vector2(14.41f, 50.09f), mapPosition = new Vector2(1000, 0) };
        mapController.bottomAnchor = new MapAnchorPoint { gpsPosition = new Vector2(14.40f, 50.08f), mapPosition = new Vector2(0, -1000) };

        var monolith = Make("monolith", null, 0, 0, typeof(RectTransform), typeof(Image), typeof(Animator), typeof(MapMonolith));
        monolith.GetComponent<Image>().sprite = new Sprite("monolith");
        ui.monolithPrefab = monolith.GetComponent<MapMonolith>();
        ui.monolithPrefab.solvedSprite = new Sprite("monolith solved");
        ui.monolithPrefab.sonar = Make("sonar", monolith, 0, 0, typeof(Image));
        ui.monolithPrefab.sonar.GetComponent<Image>().sprite = new Sprite("sonar");
        // While inactive, the template is skipped by FindObjectsOfType and by Show and is not
        // awoken; clones from Instantiate copy activeSelf, so they start inactive too.
        monolith.SetActive(false);

        var walking = Make("walking audio", null, 0, 0, typeof(AudioController));
        ui.audioController = walking.GetComponent<AudioController>();
        // maxVolumes has one value per layer, in the same order as the sources.
        ui.audioController.audioSources = Sources(walking, "layer", 4, true);
        ui.audioController.maxVolumes = new[] { 0.4f, 0.6f, 0.8f, 1f };
        ui.audioController.finalSource = Sources(walking, "final", 1, true)[0];
        ui.audioController.finalMaxVolume = 1;
        ui.audioController.maxDistance = 300;

        var music = Make("puzzle audio", null, 0, 0, typeof(PuzzleAudioController));
        ui.puzzleAudioController = music.GetComponent<PuzzleAudioController>();
        ui.puzzleAudioController.audioSources = Sources(music, "track", 3, false);
        ui.puzzleAudioController.totalTime = 60;

        Waypoint(ui, 1, "ABC", true, false, "ABCD");
        Waypoint(ui, 2, "ABB", false, false, "ABAB");
        // Puzzle 3's solution holds a space, which gets a slot of its own.
        Waypoint(ui, 3, "A C", true, true, "AC");
    }

    /// A puzzle: its panel, a row of slots, the symbols below them and a back button.
    static void Waypoint(ARController ui, int number, string solution, bool requiresOrder, bool requiresSpaces, string symbols)
    {
        // The puzzle root has only a Transform and sits at the world origin, so all three puzzles
        // are laid out at the same place.
        var puzzle = Make("puzzle " + number, null, 0, 0);
        var panel = Make("panel", puzzle, 0, 3, typeof(SymbolPanel), typeof(AudioSource)).GetComponent<SymbolPanel>();
        panel.solution = solution;
        panel.requiresOrder = requiresOrder;
        panel.requiresSpaces = requiresSpaces;
        panel.playbackDelay = 0.5f;
        panel.completeDelay = 1;
        // There is one slot per solution character, spaces included, at x = 2i - 2, so three slots
        // sit at -2, 0 and 2.
        for (int i = 0; i < solution.Length; i++)
            Make("slot " + (i + 1), puzzle, 2 * i - 2, 1, typeof(Slot), typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite("slot");
        for (int i = 0; i < symbols.Length; i++)
        {
            // Symbols sit on row y -2 at x = 2i - 3, so four symbols lie at -3, -1, 1 and 3; the
            // creation order here is the order Player's drag numbers count.
            var symbol = Make("symbol " + (i + 1), puzzle, 2 * i - 3, -2, typeof(Symbol), typeof(SpriteRenderer), typeof(AudioSource)).GetComponent<Symbol>();
            symbol.symbol = symbols[i];
            symbol.defaultSprite = new Sprite(symbols[i].ToString());
            symbol.activeSprite = new Sprite(symbols[i] + " lit");
            Make("border", symbol.gameObject, 0, 0, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().enabled = false;
        }
        Make("back", puzzle, -7, 4, typeof(BackButton), typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite("back");
        ui.waypoints.Add(new Waypoint { gps = WAYPOINTS[number - 1], puzzle = puzzle, monolithButton = new Sprite("button " + number), monolithButtonDown = new Sprite("button " + number + " down") });
    }

    static GameObject Make(string name, GameObject parent, float x, float y, params Type[] components)
    {
        // UI graphics bring their RectTransform along, as in Unity.
        if (components.Any(typeof(Graphic).IsAssignableFrom))
            components = components.Append(typeof(RectTransform)).ToArray();
        // A RectTransform that is listed twice is added only once, because the GameObject
        // constructor takes it as the transform and skips transform types afterwards.
        var gameObject = new GameObject(name, components);
        // worldPositionStays is false and the position is set after parenting, so (x, y) is
        // relative to the parent; a null parent leaves the object at the root.
        gameObject.transform.SetParent(parent?.transform, false);
        gameObject.transform.localPosition = new Vector3(x, y, 0);
        return gameObject;
    }

    static RectTransform Sized(GameObject gameObject, float width, float height)
    {
        // The cast throws for an object with a plain Transform; every caller passes one made with
        // a RectTransform or a Graphic.
        var rectTransform = (RectTransform)gameObject.transform;
        rectTransform.rect = new Rect(0, 0, width, height);
        return rectTransform;
    }

    static AudioSource[] Sources(GameObject owner, string name, int count, bool playOnAwake)
    {
        var sources = new AudioSource[count];
        for (int i = 0; i < count; i++)
        {
            // With a count of 1 the name stays bare ("final"); otherwise it is numbered from 1
            // ("layer 1" to "layer 4").
            sources[i] = Make(count > 1 ? name + " " + (i + 1) : name, owner, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
            sources[i].playOnAwake = playOnAwake;
            // Volume 0 keeps the sources silent even when playOnAwake starts them.
            sources[i].volume = 0;
        }
        return sources;
    }
}
