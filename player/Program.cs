/*
 * Reads commands from standard input, one per line, and plays them against the game scene. Start
 * fixes a 1920x1080 screen with location allowed, registers Scene.Build under "game" and runs one
 * frame, which builds the scene and starts its scripts. Run either sets a device value that
 * scripts read on later frames or acts on the scene: wait runs frames, tap and drag call the
 * handlers a touch would reach and then run a frame, and show prints the active objects.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The host's part: loads the scene "game", runs frames and turns typed lines into what the phone
/// would deliver.
/// </summary>
public static class Player
{
    /// <summary>
    /// Every frame advances game time by exactly this amount, so waits round to whole frames.
    /// </summary>
    public const float FRAME = 1 / 30f;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            Run(line);
    }

    public static void Start()
    {
        // A landscape phone that allows location.
        Screen.width = 1920;
        Screen.height = 1080;
        Input.location.isEnabledByUser = true;
        SceneManager.Register("game", Scene.Build);
        SceneManager.LoadScene("game");
        PlayerLoop.Step(FRAME);
    }

    public static void Run(string line)
    {
        // A blank line gives no words, so words[0] throws IndexOutOfRangeException and the line is
        // reported as unreadable.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "gps":
                    Input.location.lastData.longitude = Number(words[1]);
                    Input.location.lastData.latitude = Number(words[2]);
                    break;
                case "heading":
                    Input.compass.trueHeading = Number(words[1]);
                    break;
                case "device":
                    // Case is ignored, and Enum.Parse also accepts a number such as "7", even
                    // where no member has that value.
                    Input.deviceOrientation = Enum.Parse<DeviceOrientation>(words[1], true);
                    break;
                case "webcam":
                    WebCamTexture.reportedRotation = (int)Number(words[1]);
                    break;
                case "hold":
                    // heldKeys is a set, so holding a key twice and releasing it once leaves it
                    // up.
                    Input.heldKeys.Add(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "release":
                    Input.heldKeys.Remove(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "wait":
                    // "wait 1" gives 1 / (1/30) = 30 frames, "wait 0.01" rounds 0.3 down to no
                    // frame, and a negative time runs no frame.
                    for (int i = (int)Math.Round(Number(words[1]) / FRAME); i > 0; i--)
                        PlayerLoop.Step(FRAME);
                    break;
                case "tap" when words.Length == 2:
                    Tap(words[1]);
                    break;
                case "drag":
                    Drag(int.Parse(words[1]), Number(words[2]), Number(words[3]));
                    break;
                case "show":
                    Show();
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("cannot read: " + line);
        }
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// A tap on an element on screen, delivered as its button would; then one frame.
    static void Tap(string element)
    {
        var ui = ARController.Instance;
        // FindObjectOfType sees only objects active in hierarchy, so panel and back are null while
        // no puzzle is shown.
        var panel = Object.FindObjectOfType<SymbolPanel>();
        var back = Object.FindObjectOfType<BackButton>();
        // A known name whose guard fails reaches the shared case and only prints a message, while
        // an unknown name throws and is reported as unreadable.
        Action tap = element switch
        {
            "monolith" when ui.monolithButton.gameObject.activeInHierarchy => () => ui.OpenPuzzle(true),
            "back" when back => () => back.OnPointerClick(null),
            "panel" when panel => () => panel.OnPointerClick(null),
            "restart" when ui.gameObject.activeInHierarchy => ui.OpenRestartDialog,
            "yes" when ui.restartDialog.activeInHierarchy => ui.RestartGame,
            "no" when ui.restartDialog.activeInHierarchy => ui.DontRestart,
            "monolith" or "back" or "panel" or "restart" or "yes" or "no" => () => Console.WriteLine(element + " is not on screen"),
            _ => throw new FormatException(),
        };
        tap();
        PlayerLoop.Step(FRAME);
    }

    /// Presses symbol N of the open puzzle, moves the pointer to world point (x, y) over a frame
    /// and lets go; then one frame.
    static void Drag(int number, float x, float y)
    {
        var panel = Object.FindObjectOfType<SymbolPanel>();
        if (!panel)
        {
            Console.WriteLine("no puzzle is open");
            return;
        }
        // number counts from 1 over Symbol components in hierarchy order, which is the scene's
        // "symbol 1", "symbol 2" order; 0 or a number past the last symbol throws
        // IndexOutOfRangeException, reported as unreadable.
        var symbol = panel.transform.parent.GetComponentsInChildren<Symbol>()[number - 1];
        Input.mousePosition = Camera.main.WorldToScreenPoint(symbol.transform.position);
        symbol.OnPointerDown(null);
        // The pointer is at the target during the one frame before release; with the camera at (0,
        // 0) and orthographicSize 5, world (1, 0) maps to screen (1068, 540).
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        PlayerLoop.Step(FRAME);
        symbol.OnPointerUp(null);
        PlayerLoop.Step(FRAME);
    }

    /// Prints the active objects with their texts, sprites, positions, alpha and playing volumes.
    static void Show()
    {
        Console.WriteLine("landscape rotation: " + (Screen.autorotateToLandscapeLeft ? "on" : "blocked"));
        foreach (var transform in Object.FindObjectsOfType<Transform>())
        {
            var line = transform.gameObject.name + " at (" + Format(transform.position.x) + ", " + Format(transform.position.y) + ")";
            // eulerAngles lie in 0..360, so a turn of -90 prints as 270.
            if (transform.rotation.eulerAngles.z != 0)
                line += " turned " + Format(transform.rotation.eulerAngles.z);
            foreach (var component in transform.gameObject.GetComponents<Component>())
                line += component switch
                {
                    Text text => " \"" + text.text.Replace("\n", " / ") + "\"",
                    Image image when image.sprite => " sprite " + image.sprite.name,
                    RawImage raw when raw.material.mainTexture is WebCamTexture webcam => " webcam " + (webcam.isPlaying ? "playing" : "stopped"),
                    SpriteRenderer sprite when sprite.enabled && sprite.sprite => " sprite " + sprite.sprite.name + " alpha " + Format(sprite.color.a),
                    AudioSource audio when audio.isPlaying => " playing at volume " + Format(audio.volume),
                    Behaviour effect when effect is Grayscale || effect is NoiseAndGrain => " " + effect.GetType().Name + (effect.enabled ? " on" : " off"),
                    _ => "",
                };
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Prints at most two decimals with trailing zeros dropped, so 0.5 prints "0.5" and 0.333
    /// prints "0.33".
    /// </summary>
    static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
