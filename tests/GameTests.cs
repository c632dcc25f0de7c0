/*
 * Drives the game end to end through the player's text commands and then checks scene objects, the
 * saved prefs file and everything printed. Each test begins with Start, which wipes saved
 * progress, puts the static Input and webcam state back to a still phone, captures console output
 * and starts the player. Run, Open and Solve then chain commands in the order a walker would:
 * reach a fix, let a frame pass, tap the monolith, drag symbols, then wait for the result. Because
 * state is static, each test depends on Start's reset rather than on a fresh engine. AT and
 * SOLUTIONS are indexed by the same waypoint numbers.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Engine state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game through the player's scene and commands: one test a job, then the rules they rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// One "gps longitude latitude" command per waypoint index, used as the fix for standing at
    /// that waypoint; the third is 0.001 degrees of latitude north of the second.
    /// </summary>
    static readonly string[] AT = { "gps 14.4044520 50.0880000", "gps 14.4054520 50.0880000", "gps 14.4054520 50.0890000" };
    /// <summary>
    /// Each line is symbol number, then x and y to drop it at; the third solution moves only two
    /// symbols, leaving the slot at x 0 empty.
    /// </summary>
    static readonly string[][] SOLUTIONS = { new[] { "drag 1 -2 1", "drag 2 0 1", "drag 3 2 1" }, new[] { "drag 2 -2 1", "drag 1 0 1", "drag 4 2 1" }, new[] { "drag 1 -2 1", "drag 2 2 1" } };

    /// <summary>
    /// Holds everything printed once Start redirects the console, so tests can search it for
    /// analytics lines.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// Starts the player on a phone lying still at no fix, with the given saved progress or none.
    ARController Start(int savedIndex = -1)
    {
        // Wiping first means a negative savedIndex gives a fresh game, which writes index 0
        // itself, as NewGameShowsTheIntroAndOnlyTheFirstWaypoint expects.
        PlayerPrefs.DeleteAll();
        if (savedIndex >= 0)
            PlayerPrefs.SetInt("SAVE_WAYPOINT", savedIndex);
        // Each static input is set to a known still pose: no held keys, unknown orientation,
        // heading 0, level attitude, an empty fix and an unrotated webcam. A value left over from
        // an earlier test would change the views, distances and sounds the next one sees.
        Input.heldKeys.Clear();
        Input.deviceOrientation = DeviceOrientation.Unknown;
        Input.compass.trueHeading = 0;
        Input.gyro.attitude = Quaternion.identity;
        Input.location.lastData = new LocationInfo();
        WebCamTexture.reportedRotation = 0;
        // Redirected before the player starts, so anything printed during start-up is captured
        // too.
        Console.SetOut(output);
        Player.Start();
        // Tests that start again, by Player.Start or by "tap yes", read ARController.Instance
        // afresh instead of keeping this reference.
        return ARController.Instance;
    }

    /// <summary>
    /// Lines run strictly in order, so a "wait" placed after a move lets frames run with the new
    /// state.
    /// </summary>
    static void Run(params string[] lines)
    {
        foreach (var line in lines)
            Player.Run(line);
    }

    /// <summary>
    /// The short wait lets a frame take in the fix before the tap; the returned panel is the
    /// SymbolPanel found in the scene afterwards.
    /// </summary>
    static SymbolPanel Open(int waypoint)
    {
        Run(AT[waypoint], "wait 0.1", "tap monolith");
        return Object.FindObjectOfType<SymbolPanel>();
    }

    /// <summary>
    /// The closing four seconds let the solved sequence play out: the SolvingPlays test finds
    /// nothing settled after one second and checks the result three seconds later.
    /// </summary>
    static void Solve(int waypoint)
    {
        Open(waypoint);
        Run(SOLUTIONS[waypoint]);
        Run("wait 4");
    }

    /// <summary>
    /// Trim drops surrounding whitespace, so the file compares against a single "KEY=value" line.
    /// </summary>
    static string Saved() => File.ReadAllText("PlayerPrefs.txt").Trim();

    static string SpriteName(MapMonolith monolith) => monolith.GetComponent<Image>().sprite.name;

    [Fact]
    public void GpsDistanceAndBearing()
    {
        // 0.01 degrees at 50.09 N: of longitude 6371 km * 0.01 * pi / 180 * cos(50.09) = 713.4 m,
        // of latitude 6371 km * 0.01 * pi / 180 = 1111.9 m.
        Assert.Equal(713, MapController.GetGPSDistance(new Vector2(14.40f, 50.09f), new Vector2(14.41f, 50.09f)));
        // 1111.9 m giving 1111 shows the distance is cut to whole metres, not rounded.
        Assert.Equal(1111, MapController.GetGPSDistance(new Vector2(14.40f, 50.09f), new Vector2(14.40f, 50.08f)));
        // Bearing is in degrees clockwise from north: due east is 90 and due south 180.
        Assert.Equal(90, MapController.Bearing(new Vector2(14.40f, 50.09f), new Vector2(14.41f, 50.09f)), 0.01);
        Assert.Equal(180, MapController.Bearing(new Vector2(14.40f, 50.09f), new Vector2(14.40f, 50.08f)), 0.01);
    }

    [Fact]
    public void NewGameShowsTheIntroAndOnlyTheFirstWaypoint()
    {
        var game = Start();
        Assert.True(game.intro.activeSelf);
        Assert.Equal(new[] { true, false, false }, game.waypoints.Select(w => w.mapMonolith.gameObject.activeSelf));
        Assert.Equal("SAVE_WAYPOINT=0", Saved());
    }

    [Fact]
    public void ResumeShowsSolvedSpotsAndTheNextWaypoint()
    {
        Start();
        Solve(0);
        // Started again without wiping, the player resumes from the index 1 that Solve(0) saved.
        Player.Start();
        var game = ARController.Instance;
        Assert.False(game.intro.activeSelf);
        Assert.Equal("monolith solved", SpriteName(game.waypoints[0].mapMonolith));
        Assert.Same(game.waypoints[1], game.activeWaypoint);
        Assert.True(game.waypoints[1].mapMonolith.gameObject.activeSelf);
    }

    [Fact]
    public void WalkingShowsTheDistanceAndTheStatus()
    {
        var game = Start();
        // Horizontal accuracy is set, yet the expected status shows the vertical 8.7 cut to 8 and
        // the compass 12.3 cut to 12.
        Input.location.lastData.horizontalAccuracy = 4.5f;
        Input.location.lastData.verticalAccuracy = 8.7f;
        Input.compass.headingAccuracy = 12.3f;
        // The second waypoint is 0.001 degrees of longitude east of the first: 71.4 m.
        Run(AT[1], "wait 0.1");
        Assert.Equal("71 M", game.distanceText.text);
        Assert.Equal("Location: Running\nGPS accuracy: 8 M\nCompass accuracy: 12 M", game.statusText.text);
    }

    [Fact]
    public void ViewsFollowTheWayThePhoneIsHeld()
    {
        var game = Start();
        var webcam = (WebCamTexture)game.cameraRenderer.material.mainTexture;
        // Held upright, the camera view runs with both image effects and the map is hidden.
        Run(AT[1], "device Portrait", "wait 0.1");
        Assert.False(game.mapView.activeSelf || game.infoLabel.gameObject.activeSelf);
        Assert.True(webcam.isPlaying && game.cameraRenderer.gameObject.activeSelf && game.grayscale.enabled && game.noise.enabled);
        // A webcam turned 90 degrees replaces the view with a prompt and hides the marker.
        Run("webcam 90", "wait 0.1");
        Assert.Equal("TURN YOUR DEVICE\nTO LANDSCAPE", game.infoText.text);
        Assert.False(game.cameraMarker.gameObject.activeSelf);
        // Back at rotation 0 and standing on the active waypoint, the label changes to the arrival
        // prompt.
        Run("webcam 0", AT[0], "wait 0.1");
        Assert.Equal("YOU ARE HERE\nLOOK AROUND", game.infoText.text);
        // Lying face up switches to the map and stops the webcam and effects.
        Run("device FaceUp", "wait 0.1");
        Assert.True(game.mapView.activeSelf);
        Assert.False(webcam.isPlaying || game.cameraRenderer.gameObject.activeSelf || game.grayscale.enabled || game.noise.enabled);
        // Holding C hides the map even while the phone lies flat.
        Run("hold C", "wait 0.1");
        Assert.False(game.mapView.activeSelf);
    }

    [Fact]
    public void CameraMarkerFollowsTheBearingAgainstTheCompass()
    {
        var game = Start();
        // The waypoint is due north (bearing 0); facing 340, it is 20 degrees to the right.
        Run("gps 14.4044520 50.0870000", "heading 340", "device Portrait", "wait 2");
        Assert.Equal(20, game.bearingDiff, 0.01);
        // (20 + 30) / 60 of the way across the 1920 wide canvas, from its centre: 640.
        Assert.Equal(640, game.cameraMarker.anchoredPosition.x, 1);
    }

    [Fact]
    public void MapCentresOnTheFixAndTurnsWithTheCompass()
    {
        var game = Start();
        var map = MapController.Instance;
        // The second waypoint lies at map (545.2, -200) and goes to the viewport's centre (960, -540).
        Run(AT[1], "wait 3");
        Assert.Equal(960 - 545.2, map.map.anchoredPosition.x, 0.5);
        Assert.Equal(-540 + 200, map.map.anchoredPosition.y, 0.5);
        // The marker and the waypoint's monolith sit at the fix's map position, while the map
        // moves the opposite way to bring that point to the centre.
        Assert.Equal(545.2, map.marker.anchoredPosition.x, 0.5);
        Assert.Equal(545.2, game.waypoints[1].mapMonolith.transform.localPosition.x, 0.5);
        // From 0 to 350 the short way: three frames bring it to about 356, not past 180.
        Run("heading 350", "wait 0.1");
        Assert.InRange(map.transform.rotation.eulerAngles.z, 350, 360);
    }

    [Fact]
    public void PuzzleButtonOpensAndClosesThePuzzle()
    {
        var game = Start();
        // About 111 m north of the first waypoint, tapping the monolith does not open the puzzle.
        Run("gps 14.4044520 50.0890000", "wait 0.1", "tap monolith");
        Assert.False(game.puzzleOpen);
        // Holding V shows the monolith button at that distance anyway.
        Run("hold V", "wait 0.1");
        Assert.True(game.monolithButton.gameObject.activeSelf);
        // At 0.0002 degrees north, about 22 m, the same tap opens the puzzle within a second.
        Run("release V", "gps 14.4044520 50.0882000", "wait 0.1", "tap monolith", "wait 1");
        Assert.True(game.waypoints[0].puzzle.activeSelf);
        // While the puzzle is open, the AR controller and walking sound are off, landscape-left
        // autorotation is disabled and the second puzzle track plays.
        Assert.False(game.gameObject.activeSelf || game.audioController.gameObject.activeSelf || Screen.autorotateToLandscapeLeft);
        Assert.True(game.puzzleAudioController.audioSources[1].isPlaying && game.puzzleAudioController.audioSources[1].volume > 0);
        Run("tap back");
        Assert.False(game.waypoints[0].puzzle.activeSelf);
        Assert.True(game.gameObject.activeSelf && game.audioController.gameObject.activeSelf && Screen.autorotateToLandscapeLeft);
    }

    [Fact]
    public void SolvingPlaysTheSequenceAndMovesOn()
    {
        var game = Start();
        var panel = Open(0);
        // Symbols and Slots are looked up under the panel's parent, the puzzle root.
        var puzzle = panel.transform.parent;
        var symbols = puzzle.GetComponentsInChildren<Symbol>();
        Run(SOLUTIONS[0]);
        Assert.True(panel.GetComponent<AudioSource>().isPlaying);
        // One second after solving, backing out leaves the puzzle open, with every slot and the
        // fourth symbol hidden.
        Run("wait 1", "tap back");
        Assert.True(game.puzzleOpen);
        Assert.All(puzzle.GetComponentsInChildren<Slot>(), slot => Assert.False(slot.GetComponent<SpriteRenderer>().enabled));
        Assert.False(symbols[3].GetComponent<SpriteRenderer>().enabled);
        // Three more seconds light the three placed symbols, leave D unlit, advance the waypoint,
        // save index 1 and print the analytics event.
        Run("wait 3");
        Assert.Equal(new[] { "A lit", "B lit", "C lit", "D" }, symbols.Select(s => s.GetComponent<SpriteRenderer>().sprite.name));
        Assert.Equal("monolith solved", SpriteName(game.waypoints[0].mapMonolith));
        Assert.Same(game.waypoints[1], game.activeWaypoint);
        Assert.True(game.waypoints[1].mapMonolith.gameObject.activeSelf);
        Assert.Equal("SAVE_WAYPOINT=1", Saved());
        Assert.Contains("analytics: CompleteMonolith index=0", output.ToString());
    }

    [Fact]
    public void LastPuzzleShowsTheOutro()
    {
        // Starting from saved index 2 goes straight to the last puzzle; solving it shows the outro
        // and silences the walking sound.
        var game = Start(2);
        Solve(2);
        Assert.True(game.outro.activeSelf && game.outroAudio.isPlaying);
        Assert.False(game.audioController.gameObject.activeSelf);
    }

    [Fact]
    public void PanelReplaysOnlyASolvedPuzzle()
    {
        var game = Start(2);
        Open(2);
        // Tapping the panel of an unsolved puzzle leaves the waypoint index at 2.
        Run("tap panel", "wait 4");
        Assert.Equal(2, game.waypointIndex);
        Run(SOLUTIONS[2]);
        Run("wait 4", "tap monolith", "tap panel", "wait 4");
        Assert.Contains("analytics: CompleteMonolith index=3", output.ToString());
    }

    [Fact]
    public void RestartAsksThenStartsOver()
    {
        Start(1);
        // "no" closes the dialog and keeps progress; only "yes" resets to the intro, the first
        // waypoint and a saved 0.
        Run("tap restart", "tap no");
        Assert.False(ARController.Instance.restartDialog.activeSelf);
        Assert.Equal(1, ARController.Instance.waypointIndex);
        Run("tap restart");
        Assert.True(ARController.Instance.restartDialog.activeSelf);
        Run("tap yes");
        var game = ARController.Instance;
        Assert.True(game.intro.activeSelf);
        Assert.Same(game.waypoints[0], game.activeWaypoint);
        Assert.Equal("SAVE_WAYPOINT=0", Saved());
    }

    [Fact]
    public void WalkingSoundFollowsTheDistance()
    {
        var sound = Start().audioController;
        // Eased down from the first frame's distance, measured from no fix at all.
        Run(AT[0], "wait 15");
        // At the waypoint the four layers reach their full levels, 0.4 to 1, and the final source
        // plays at full.
        Assert.Equal(new[] { 0.4f, 0.6f, 0.8f, 1f }, sound.audioSources.Select(s => s.volume));
        Assert.Equal(1, sound.finalSource.volume);
        // 333 m north, past maxDistance: the first layer alone.
        Run("gps 14.4044520 50.0910000", "wait 8");
        Assert.Equal(new[] { 0.4f, 0, 0, 0 }, sound.audioSources.Select(s => s.volume));
        Assert.Equal(0, sound.finalSource.volume);
    }

    [Theory]
    [InlineData(0, "1 -2,3 0,2 2", false)] // ordered "ABC": ACB is not it
    [InlineData(1, "2 -2,1 0,4 2", true)] // unordered "ABB": BAB is
    [InlineData(1, "1 -2,3 0,2 2", false)] // unordered "ABB": in AAB the second A finds no A left
    [InlineData(2, "1 -2,2 2", true)] // "A C" with spaces: the middle slot left empty
    [InlineData(2, "1 -2,2 0", false)] // "AC " is not it
    public void PanelChecksTheArrangement(int waypoint, string drags, bool solved)
    {
        Start(waypoint);
        var panel = Open(waypoint);
        // Each pair is symbol and x, always dropped at y 1; the puzzle counts as solved once the
        // panel no longer reports it active.
        foreach (var drag in drags.Split(','))
            Run("drag " + drag + " 1");
        Assert.Equal(solved, !panel.IsPuzzleActive());
    }

    [Fact]
    public void SymbolSnapsOnlyToAFreeSlotWithinReach()
    {
        Start();
        var symbols = Open(0).transform.parent.GetComponentsInChildren<Symbol>();
        // 0.71 from the first slot: snapped onto it.
        Run("drag 1 -1.5 1.5");
        Assert.Equal(new[] { -2f, 1f }, new[] { symbols[0].transform.position.x, symbols[0].transform.position.y });
        // Dropped on the first slot, already taken, symbol 2 stays unplaced.
        Run("drag 2 -2 1");
        Assert.False(symbols[1].IsPlaced());
        // 1.13 from the second slot: out of reach, left where it was dropped.
        Run("drag 3 0.8 1.8");
        // The snapping reach therefore lies between 0.71 and 1.13.
        Assert.False(symbols[2].IsPlaced());
        Assert.Equal(0.8, symbols[2].transform.position.x, 0.01);
        // Picking a placed symbol up frees its slot.
        Run("drag 1 0 1", "drag 2 -2 1");
        Assert.True(symbols[0].IsPlaced() && symbols[1].IsPlaced());
    }

    [Fact]
    public void SavedIndexPastTheLastWaypointShowsTheLastOne()
    {
        // Index 7 is past the three waypoints: the last is active and all three are shown solved,
        // the last included.
        var game = Start(7);
        Assert.Same(game.waypoints[2], game.activeWaypoint);
        Assert.All(game.waypoints, w => Assert.Equal("monolith solved", SpriteName(w.mapMonolith)));
    }

    [Fact]
    public void CompassFlipsWhenThePhoneIsUpsideDown()
    {
        var game = Start();
        Run("heading 90", "wait 0.1");
        // Lying level, the heading comes through unchanged.
        Assert.Equal(90, game.compass);
        // Attitude x is sin(60) = 0.87, over 0.5.
        Input.gyro.attitude = Quaternion.Euler(120, 0, 0);
        Run("wait 0.1");
        Assert.Equal(270, game.compass);
    }

    [Fact]
    public void SoundLayersAndTheFinalBand()
    {
        var sound = Start().audioController;
        // 175 m: step (300 - 150) / 300 * 3 = 1.5, so the third layer is at half.
        sound.SetInitialDistance(175);
        // The first two layers are at their full 0.4 and 0.6, the third at half of its 0.8, the
        // fourth silent.
        Assert.Equal(new[] { 0.4f, 0.6f, 0.4f, 0 }, sound.audioSources.Select(s => s.volume));
        // Between 25 and 27 m the final source keeps its volume, from either side.
        sound.SetInitialDistance(24);
        sound.SetInitialDistance(26);
        Assert.Equal(1, sound.finalSource.volume);
        sound.SetInitialDistance(28);
        sound.SetInitialDistance(26);
        Assert.Equal(0, sound.finalSource.volume);
    }

    [Fact]
    public void PuzzleMusicFadesInOverTotalTime()
    {
        var music = Start().puzzleAudioController;
        Open(0);
        // 60 s over three tracks: at 30 s the third is halfway in.
        Run("wait 30");
        // The first two tracks have reached their level of 0.2 and the third sits at half of it.
        Assert.Equal(new[] { 0.2, 0.2, 0.1 }, music.audioSources.Select(s => Math.Round(s.volume, 2)));
    }

    [Fact]
    public void CameraKeepsItsWidthOnAnotherAspect()
    {
        Start();
        // The wider screen is only taken up when start-up runs again, here through the restart
        // dialog.
        Screen.width = 1440;
        Run("tap restart", "tap yes");
        // 5 * (16/9) / (4/3) = 6.67: the size that keeps at 4:3 the width that 5 showed at 16:9.
        Assert.Equal(5 * (16 / 9.0) / (4 / 3.0), Camera.main.orthographicSize, 0.001);
    }
}
