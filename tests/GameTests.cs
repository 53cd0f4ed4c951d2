/*
 * Drives the scenes through Game's helpers and the stub engine at 60 frames a second, checking
 * screen state, saved preferences and the "sound:" lines captured from the console. The
 * constructor resets the engine, clears the in-memory preferences and the FadeManager statics,
 * then loads the title. NextRun stands for a restart: only values written to the preferences file
 * carry over. Timings come from Engine.Run or from Until, which steps single frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// Plays the game through the scenes as the example builds them. The engine is static, so the tests
// of this one class run one at a time, each from a clean start on the title.
public class GameTests
{
    /// <summary>
    /// Receives everything the game prints, including the stub AudioSource's "sound:" lines that
    /// the tests search.
    /// </summary>
    readonly StringWriter speaker = new StringWriter();

    public GameTests()
    {
        Console.SetOut(speaker);
        Engine.Reset();
        // Clears only the values in memory, so the test starts from the game's defaults; the file
        // stays as it was until a Save.
        PlayerPrefs.DeleteAll();
        // The engine reset does not touch these FadeManager statics, so they are set back here.
        FadeManager.IsTransitioning = false;
        FadeManager.OnFadeInComplete = null;
        Start();
    }

    // A next run starts with what was saved.
    static void NextRun()
    {
        // Reset reloads PlayerPrefs from the file, so only values that were saved carry over.
        Engine.Reset();
        Start();
    }

    static void Start()
    {
        Game.Start();
        // 0.1 s is six frames, enough for the title's Start methods to run.
        Engine.Run(0.1f);
    }

    static _2Bench ToBench()
    {
        Game.Title.OnClickStart();
        // The fade test finds a whole transition over within 3.05 s, so after 3.5 s the bench is
        // idle.
        Engine.Run(3.5f);
        return Game.Bench;
    }

    static string Scene => SceneManager.GetActiveScene().name;

    static string Text(Component text) { return text.GetComponent<TMP_Text>().text; }

    static bool Shown(Component part) { return part.gameObject.activeInHierarchy; }

    /// <summary>
    /// Returns the time of the first frame end at which the condition holds, and never returns if
    /// it never does.
    /// </summary>
    static float Until(Func<bool> condition)
    {
        while (!condition()) Engine.Frame();
        return Time.time;
    }

    [Fact]
    public void Title_LoopsBgm_VoiceOnceAtVoiceVolume_ClickAtSEVolume_StartFadesIntoBench()
    {
        // Saved before NextRun so that the title reads these volumes when it starts.
        PlayerPrefs.SetFloat("VoiceVolume", 0.4f);
        PlayerPrefs.SetFloat("SEVolume", 0.2f);
        PlayerPrefs.Save();
        NextRun();
        Game.Title.OnClickSE();
        Engine.Run(3f);
        // The BGM plays at full volume, not at either saved volume.
        Assert.Contains("sound: bgm_title at 1, looped", speaker.ToString());
        // Split gives two parts when the text occurs once, so the title voice played exactly once
        // in three seconds.
        Assert.Equal(2, speaker.ToString().Split("sound: voice_title at 0.4").Length);
        Assert.Contains("sound: se_click at 0.2", speaker.ToString());
        Game.Title.OnClickStart();
        Engine.Run(3.5f);
        Assert.Equal("_2Bench", Scene);
    }

    [Fact]
    public void Fade_DarkensLoadsBrightens_InputOff_NotifiesOnce_FirstManagerSurvives()
    {
        var fade = FadeManager.Instance;
        int calls = 0;
        FadeManager.OnFadeInComplete += () => calls++;
        fade.LoadScene("_2Bench");
        Engine.Run(0.75f);
        Assert.True(FadeManager.IsTransitioning && !EventSystem.current.enabled && Shown(fade.fadePanel));
        Assert.Equal(("_1Title", 0.5f), (Scene, MathF.Round(fade.fadePanel.color.a, 1)));
        // At 2.25 s the bench is loaded and the fade in is halfway.
        Engine.Run(1.5f);
        Assert.Equal(("_2Bench", 0.5f), (Scene, MathF.Round(fade.fadePanel.color.a, 1)));
        Assert.True(FadeManager.IsTransitioning && !EventSystem.current.enabled);
        // By 3.05 s the transition is over, the callback has run once and the event has been
        // cleared.
        Engine.Run(0.8f);
        Assert.False(FadeManager.IsTransitioning || Shown(fade.fadePanel) || !EventSystem.current.enabled);
        Assert.Equal(1, calls);
        Assert.Null(FadeManager.OnFadeInComplete);
        // The second FadeManager is destroyed, so the new component equals null under the stub's
        // ==.
        Assert.True(new GameObject("Copy").AddComponent<FadeManager>() == null);
        Assert.Same(fade, FadeManager.Instance);
    }

    [Fact]
    public void Story_StepZeroAfterFade_NoEnterDuringIt_ClickOrEnterAdvances_FaceVoiceBubbles_PastLastFadesToHotel()
    {
        Game.Title.OnClickStart();
        // At 2 s the fade in is still running; the Enter press below must not advance the story,
        // since step 0 is still shown 1.5 s later.
        Engine.Run(2f);
        var bench = Game.Bench;
        Assert.False(bench.bubbleRoot.activeSelf);
        Keyboard.current.enterKey.Press();
        Engine.Run(1.5f);
        Assert.StartsWith("<rotate=90>やっと着いたね", Text(bench.rightBubbleVertical));
        Assert.False(Shown(bench.leftBubbleImage));
        Assert.Equal(("eye_open", "voice_01", 0.7f), (bench.eyeImage.sprite.name, bench.voiceSource.clip.name, bench.voiceSource.volume));
        Assert.True(bench.voiceSource.isPlaying);

        bench.OnClickArea();
        Assert.False(Shown(bench.rightBubbleImage));
        Assert.StartsWith("<rotate=90>ここで少し", Text(bench.leftBubbleVertical));
        Assert.Equal(("eye_open", "mouth_smile"), (bench.eyeImage.sprite.name, bench.mouthImage.sprite.name));
        // Step 1 has no voice, and step 0's clip no longer plays.
        Assert.False(bench.voiceSource.isPlaying);

        Keyboard.current.enterKey.Press();
        // One frame is enough, because the stub key reads as pressed in the next frame.
        Engine.Frame();
        Assert.True(Shown(bench.rightBubbleImage) && Shown(bench.leftBubbleImage));
        Assert.Equal(("eye_closed", "voice_03"), (bench.eyeImage.sprite.name, bench.voiceSource.clip.name));

        // From step 2, five clicks 0.6 s apart reach index 7, one past the last step, which starts
        // the fade to _3Hotel.
        for (int i = 0; i < 5; i++)
        {
            Engine.Run(0.6f);
            bench.OnClickArea();
        }
        Engine.Run(3.5f);
        Assert.Equal("_3Hotel", Scene);
    }

    [Fact]
    public void Bench_HeelFromStartToEndStepInclusive_SpecialFadesInA_CutsToB_FadesOutB()
    {
        var bench = ToBench();
        var heel = new List<bool> { bench.heelObject.activeSelf };
        var special = new List<string>();
        // Covers steps 1 to 6. heel records the state right after each click, and special records
        // the overlay and both alphas 0.25 s into the step.
        for (int step = 1; step < bench.steps.Length; step++)
        {
            bench.OnClickArea();
            // A click during a special fade is blocked.
            if (step == bench.specialStartStep || step == bench.specialStartStep + 2) bench.OnClickArea();
            heel.Add(bench.heelObject.activeSelf);
            Engine.Run(0.25f);
            string overlay = Shown(bench.specialOverlayText) ? bench.specialOverlayText.text : "-";
            special.Add($"{overlay} {bench.specialImageA.color.a:0.0} {bench.specialImageB.color.a:0.0}");
            // 0.6 s per step in all, so each special fade ends before the next click.
            Engine.Run(0.35f);
        }
        // Seven entries for steps 0 to 6, shown for 2 through 5.
        Assert.Equal(new[] { false, false, true, true, true, true, false }, heel);
        Assert.Equal(new[] { "- 0.0 0.0", "- 0.0 0.0", "――その日の空は、 0.5 0.0", "少しだけ赤かった。 0.0 1.0", "- 0.0 0.5", "- 0.0 0.0" }, special);
    }

    [Fact]
    public void BenchMusic_RandomClipAfter3To4s_ThenSilence2To3s_ThenAnother()
    {
        Game.Title.OnClickStart();
        // The bench is built at the end of a frame and its Start runs in the next frame, so timing
        // counts from that frame.
        float start = Until(() => Game.Bench != null) + Time.deltaTime;
        var bgm = Game.Bench.BGMSource;
        // The 0.02 s above 4 s allows for one frame of lateness.
        Assert.InRange(Until(() => bgm.isPlaying) - start, 3f, 4.02f);
        Assert.Contains(bgm.clip, Game.Bench.BGMClips);
        // The clip stops by its length, 4 to 6 s.
        float end = Until(() => !bgm.isPlaying);
        Assert.InRange(Until(() => bgm.isPlaying) - end, 2f, 3.02f);
        Assert.Contains(bgm.clip, Game.Bench.BGMClips);
    }

    [Fact]
    public void VerticalText_TurnsBlock_RotatesRunsBesideExcluded_OffsetsEntries_ConvertsEditorText()
    {
        var text = ToBench().rightBubbleVertical;
        // The whole block is turned -90 degrees, and each run of characters is turned back with
        // <rotate=90>.
        Assert.Equal(Quaternion.Euler(0f, 0f, -90f), text.transform.localRotation);
        text.SetDialogue("あー、");
        Assert.Equal("<rotate=90>あ</rotate>ー<rotate=90><space=0.6em><voffset=0.6em>、</voffset><space=-0.6em></rotate>", Text(text));
        // Empty dialogue gives no tags at all.
        text.SetDialogue("");
        Assert.Equal("", Text(text));

        // Text set while the object is inactive is converted when the object is activated.
        var typed = new GameObject("Typed");
        typed.SetActive(false);
        typed.AddComponent<VerticalText>().GetComponent<TMP_Text>().text = "い";
        typed.SetActive(true);
        Assert.Equal("<rotate=90>い</rotate>", Text(typed.transform));
    }

    [Fact]
    public void Volumes_StartFromDefaults_ChangeGoesToManagerAndIsSaved_NextRunAndNextVoiceUseIt()
    {
        // 0.7 is the default for both sliders when nothing is saved.
        Assert.Equal((0.7f, 0.7f), (Game.Settings.seSlider.value, Game.Settings.voiceSlider.value));
        Game.Settings.seSlider.value = 0.3f;
        Assert.Equal(0.3f, GameManager.Instance.seVolume);
        // The SE value survives the restart, so the slider change alone saved it.
        NextRun();
        Assert.Equal((0.3f, 0.3f), (Game.Settings.seSlider.value, GameManager.Instance.seVolume));

        var bench = ToBench();
        Game.Settings.voiceSlider.value = 0.5f;
        // Two clicks reach step 2, the next step with a voice, and it plays at the new 0.5.
        bench.OnClickArea();
        bench.OnClickArea();
        Assert.Equal(0.5f, bench.voiceSource.volume);
    }

    [Fact]
    public void DisplayMode_TogglesSetScreen_SavedAndAppliedNextRun_OtherSavedModeLeavesIt()
    {
        // Command goes through Press, so the panel must be open first.
        Game.Settings.OpenSetting();
        Game.Command("mode 1");
        // Mode 1 gives 1280x720 windowed and mode 2 gives 1920x1080 borderless full screen.
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Game.Command("mode 2");
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        NextRun();
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);

        // An unknown saved mode, 5, leaves the screen as it already was: 1600x900 maximized.
        PlayerPrefs.SetInt("DisplayMode", 5);
        PlayerPrefs.Save();
        Engine.Reset();
        Screen.SetResolution(1600, 900, FullScreenMode.MaximizedWindow);
        Start();
        Assert.Equal((1600, 900, FullScreenMode.MaximizedWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
    }

    [Fact]
    public void Settings_OpenAndClose_ReturnHiddenOnTitleOnly_OpenPanelBlocksStory_ReturnsToTitle_Quits()
    {
        Game.Settings.OpenSetting();
        Assert.True(Game.Settings.IsOpen());
        // Return to title is hidden while on the title.
        Assert.False(Game.Settings.returnTitleButton.activeSelf);
        Game.Settings.CloseSetting();
        Assert.False(Game.Settings.IsOpen());

        var bench = ToBench();
        Assert.True(Game.Settings.returnTitleButton.activeSelf);
        Game.Settings.OpenSetting();
        // With the panel open, neither a click nor Enter moves past step 0.
        bench.OnClickArea();
        Keyboard.current.enterKey.Press();
        Engine.Frame();
        Assert.False(Shown(bench.leftBubbleImage));
        Game.Menu.OnClickReturnToTitle();
        // The title is active after a single frame, so this return does not wait for a fade.
        Engine.Frame();
        Assert.Equal("_1Title", Scene);

        bool quit = false;
        Application.quitting += () => quit = true;
        Game.Menu.OnClickQuitGame();
        Assert.True(quit);
    }

    [Fact]
    public void GameManager_OneInstanceSurvivesLoads_ClearedSavedAndReadBack_OnlyStoredOneCounts()
    {
        var manager = GameManager.Instance;
        ToBench();
        Assert.False(manager == null);
        // A second GameManager is removed at once, and the first stays as Instance.
        Assert.True(new GameObject("Copy").AddComponent<GameManager>() == null);
        Assert.Same(manager, GameManager.Instance);

        // Setting the flag alone is enough for it to survive the restart.
        manager.isGameCleared = true;
        NextRun();
        Assert.True(GameManager.Instance.isGameCleared);
        // A stored 2 reads back as not cleared.
        PlayerPrefs.SetInt("IsGameCleared", 2);
        PlayerPrefs.Save();
        NextRun();
        Assert.False(GameManager.Instance.isGameCleared);
    }

    [Fact]
    public void AspectLock_LetterboxesTallWindow_PillarboxesWideWindow_OnResize()
    {
        Screen.width = 1920;
        Screen.height = 1200;
        // The lock picks up the new size on a frame, not at the moment it is set.
        Engine.Frame();
        Rect rect = Game.Cam.rect;
        // 1920x1200 is taller than 16:9. A 16:9 view takes 1080 of the 1200 rows, so h is 0.9,
        // with 0.05 bars above and below.
        Assert.Equal((0f, 0.05f, 1f, 0.9f), (rect.x, MathF.Round(rect.y, 3), rect.width, MathF.Round(rect.height, 3)));
        Screen.width = 2560;
        Screen.height = 1080;
        Engine.Frame();
        rect = Game.Cam.rect;
        // 2560x1080 is wider than 16:9. The view takes 1920 of the 2560 columns, so w is 0.75,
        // with 0.125 bars on each side.
        Assert.Equal((0.125f, 0f, 0.75f, 1f), (MathF.Round(rect.x, 3), rect.y, MathF.Round(rect.width, 3), rect.height));
    }
}
