// The host's part: builds each scene's objects as its scene file would, and turns typed commands
// into the player's clicks and keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game as a console program: Main loads the title, then turns each typed command into a
/// player action, advances the engine four seconds and prints a text picture of the screen. Start
/// hooks Build to every scene load. Build makes the scene's root objects inactive, fills in the
/// fields their behaviours read, then activates the roots so that Awake and Start find a finished
/// scene. Command and Press act through the behaviours and controls that Build keeps in static
/// fields, and Show reads those same fields.
/// </summary>
public static class Game
{
    /// <summary>
    /// Printed by Main whenever Command returns false.
    /// </summary>
    public const string Commands = "commands: start, click, enter, settings, close, se <0-1>, voice <0-1>, mode <0|1|2>, title, quit, resize <width> <height>, wait";

    /// <summary>
    /// Set by Build for the scene just loaded. A field that a later scene does not set keeps its
    /// destroyed object, which the engine's == treats as null, so Press and Show see it as absent.
    /// </summary>
    public static Camera Cam;
    public static _1Title Title;
    public static _2Bench Bench;
    public static SettingUI Settings;
    public static GameMenuButtons Menu;
    /// <summary>
    /// Plain objects with no button component. They only mark where a click may land, and Press
    /// checks that they are active before it calls the handler directly.
    /// </summary>
    static GameObject startButton, settingButton, clickArea;
    /// <summary>
    /// The root objects of the scene being built, activated together at the end of Build.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    public static void Main()
    {
        // Makes the float parsing in Command and the number formats in Show use '.' whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        bool running = true;
        // Any Application.Quit call, such as the one behind the quit command, ends the loop after
        // the current line, before more frames run.
        Application.quitting += () => running = false;
        Start();
        // The first pass uses "wait", so the title is shown once, after four seconds, before any
        // input is read. A null line at the end of input also ends the loop.
        for (string line = "wait"; running && line != null; line = Console.ReadLine())
        {
            // An unknown word, a missing number or an empty line prints the command list and runs
            // no frames.
            if (!Command(line)) Console.WriteLine(Commands);
            else if (running)
            {
                // Enough for a whole scene fade.
                Engine.Run(4f);
                Console.WriteLine(Show());
            }
        }
    }

    // Loads the title scene; each loaded scene is built by Build.
    public static void Start()
    {
        // Subscribed before the load, so the title is built too. Engine.Reset clears this handler,
        // so Start belongs once per reset; called twice without one, it would build each scene
        // twice.
        SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
        SceneManager.LoadScene("_1Title");
        // LoadScene only marks the scene as pending; this frame ends with the load, which calls
        // Build.
        Engine.Frame();
    }

    // One typed command: false when it is not one.
    public static bool Command(string line)
    {
        // Empty entries are dropped, so "se   0.3" splits into two words, and an empty line gives
        // no words and the case "".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only the second word is parsed. When it fails, number is 0 and hasNumber is false. For
        // "resize 1280 720", number is 1280 and the third word is parsed in its own case.
        bool hasNumber = float.TryParse(words.Length > 1 ? words[1] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
        // A case whose when test fails falls on to default, so "se" alone or "mode 3" returns
        // false.
        switch (words.Length > 0 ? words[0] : "")
        {
            case "start": Press(startButton, () => Title.OnClickStart()); break;
            case "click": Press(clickArea, () => Bench.OnClickArea()); break;
            // Not routed through Press, so there is no shown check and no click SE. The stub key
            // reads as pressed in the next frame, which Main's run of frames reaches.
            case "enter": Keyboard.current.enterKey.Press(); break;
            case "settings": Press(settingButton, () => Settings.OpenSetting()); break;
            // The other controls are on the settings panel.
            case "close": Press(Settings.settingPanel, () => Settings.CloseSetting()); break;
            // Passing false skips the click SE. The stub slider clamps the value to 0..1 and
            // raises its listeners only when the value changes.
            case "se" when hasNumber: Press(Settings.settingPanel, () => Settings.seSlider.value = number, false); break;
            case "voice" when hasNumber: Press(Settings.settingPanel, () => Settings.voiceSlider.value = number, false); break;
            // Matches only an exact 0, 1 or 2, so "mode 1.5" returns false.
            case "mode" when number is 0 or 1 or 2: Press(Settings.settingPanel, () => PickMode((int)number), false); break;
            // Needs the return button itself to be active, not only the panel.
            case "title": Press(Settings.returnTitleButton, () => Menu.OnClickReturnToTitle()); break;
            // Checked against the panel; a quit then stops Main's loop through
            // Application.quitting.
            case "quit": Press(Settings.settingPanel, () => Menu.OnClickQuitGame()); break;
            case "resize" when hasNumber && words.Length == 3:
                // The width is the second word cast down, so "resize 1280.9 720" gives 1280. The
                // height must parse as a whole number. Nothing reacts to the size until frames
                // run.
                Screen.width = (int)number;
                Screen.height = int.Parse(words[2]);
                break;
            case "wait": break;
            default: return false;
        }
        return true;
    }

    // As in Unity, a control reacts only when it is shown and the event system is on. The title's
    // buttons also play its click SE.
    static void Press(GameObject control, Action onClick, bool button = true)
    {
        // A control from a scene that is gone is destroyed and compares equal to null. The tests
        // show the event system switched off during fades, so presses are refused then.
        if (control == null || !control.activeInHierarchy || !EventSystem.current.enabled)
        {
            Console.WriteLine("(nothing to press there now)");
            return;
        }
        // Title compares equal to null once the title scene is destroyed, so on the bench no click
        // SE plays here.
        if (button && Title != null) Title.OnClickSE();
        onClick();
    }

    // The toggles are in one group: the picked one turns on and the others off.
    static void PickMode(int mode)
    {
        // The array order gives the mode numbers that Show reads back: 0 windowed, 1 light, 2
        // fullscreen.
        Toggle[] toggles = { Settings.toggleWindowed, Settings.toggleLight, Settings.toggleFullscreen };
        // Set in array order, so for mode 2 the windowed and light toggles turn off before
        // fullscreen turns on. Each real change raises that toggle's listeners.
        for (int i = 0; i < toggles.Length; i++) toggles[i].isOn = i == mode;
    }

    static void Build(string scene)
    {
        // The old roots were already destroyed by the scene load that called Build.
        roots.Clear();
        // Each scene gets a new event system, and Press checks it through EventSystem.current.
        Obj("EventSystem").AddComponent<EventSystem>();
        // Only these two scenes get a camera and settings. In any other scene the old ones are
        // destroyed, and Show drops those parts of its output.
        if (scene == "_1Title" || scene == "_2Bench")
        {
            // No Camera is added by hand. GetComponent finds one only if AddComponent put it there
            // for a RequireComponent on AspectRatioLocker; otherwise Cam is null.
            Cam = Obj("Main Camera").AddComponent<AspectRatioLocker>().GetComponent<Camera>();
            // Built before the bench, so that Bench.settingUI can point at it, and before the
            // scene's own roots, so that it wakes first.
            BuildSettings();
        }
        if (scene == "_1Title") BuildTitle();
        if (scene == "_2Bench") BuildBench();
        // Roots are activated in creation order, so their components' Awake runs in that order.
        foreach (var root in roots) root.SetActive(true);
    }

    static void BuildTitle()
    {
        // Made on the title only. The tests show that the first of each manager outlives scene
        // loads and that a later copy is removed.
        Obj("GameManager").AddComponent<GameManager>();
        var fade = Obj("FadeManager").AddComponent<FadeManager>();
        fade.fadePanel = Obj("FadePanel", fade.gameObject).AddComponent<Image>();
        // Opaque black but inactive, so Show reports the panel hidden until a fade shows it.
        fade.fadePanel.color = new Color(0f, 0f, 0f, 1f);
        fade.fadePanel.gameObject.SetActive(false);
        Title = Obj("Title").AddComponent<_1Title>();
        Title.bgmSource = Title.gameObject.AddComponent<AudioSource>();
        Title.seSource = Title.gameObject.AddComponent<AudioSource>();
        // A clip's length matters only through the stub AudioSource.isPlaying, which compares play
        // time against it unless the source loops.
        Title.titleBGM = Clip("bgm_title", 60f);
        Title.buttonClickClip = Clip("se_click", 0.3f);
        Title.titleVoice = Clip("voice_title", 2f);
        startButton = Obj("StartButton");
    }

    static void BuildSettings()
    {
        var ui = Obj("SettingUI");
        Settings = ui.AddComponent<SettingUI>();
        Menu = ui.AddComponent<GameMenuButtons>();
        // A root of its own, outside the SettingUI object.
        settingButton = Obj("SettingButton");
        // The panel and its controls are children of the SettingUI object, so they wake with it.
        var panel = Settings.settingPanel = Obj("SettingPanel", ui);
        Settings.seSlider = Obj("SESlider", panel).AddComponent<Slider>();
        Settings.voiceSlider = Obj("VoiceSlider", panel).AddComponent<Slider>();
        Settings.toggleWindowed = Obj("Windowed", panel).AddComponent<Toggle>();
        Settings.toggleLight = Obj("Light", panel).AddComponent<Toggle>();
        Settings.toggleFullscreen = Obj("Fullscreen", panel).AddComponent<Toggle>();
        // A plain object. The tests show it hidden on the title and shown on the bench, and the
        // title command presses only when it is shown.
        Settings.returnTitleButton = Obj("ReturnTitleButton", panel);
    }

    static void BuildBench()
    {
        Bench = Obj("Bench").AddComponent<_2Bench>();
        var canvas = Obj("Canvas");
        // Seven steps. The tests show that a null eye or mouth keeps the previous sprite and that
        // an empty text hides that bubble.
        Bench.steps = new[]
        {
            Step("eye_open", "mouth_smile", "voice_01", "やっと着いたね。", ""),
            Step(null, null, null, "", "ここで少し休もうか。"),
            Step("eye_closed", "mouth_open", "voice_03", "風が気持ちいい……。", "うん、本当に。"),
            Step(null, null, null, "ねえ、見て。", ""),
            Step("eye_open", "mouth_closed", "voice_05", "きれいだね。", "「夕焼け」って、いいな。"),
            Step(null, "mouth_smile", null, "", "そろそろ行こうか。"),
            Step("eye_smile", null, "voice_07", "ホテルはこの先だよ。", ""),
        };
        Bench.eyeImage = Obj("Eyes", canvas).AddComponent<Image>();
        Bench.mouthImage = Obj("Mouth", canvas).AddComponent<Image>();
        Bench.bubbleRoot = Obj("Bubbles", canvas);
        Bench.rightBubbleImage = Obj("RightBubble", Bench.bubbleRoot).AddComponent<Image>();
        Bench.rightBubbleVertical = Vertical(Bench.rightBubbleImage);
        Bench.leftBubbleImage = Obj("LeftBubble", Bench.bubbleRoot).AddComponent<Image>();
        Bench.leftBubbleVertical = Vertical(Bench.leftBubbleImage);
        Bench.heelObject = Obj("Heel", canvas);
        Bench.heelObject.SetActive(false);
        // The tests show the heel shown from step 2 through step 5, both ends included.
        Bench.heelStartStep = 2;
        Bench.heelEndStep = 5;
        Bench.specialImageA = Obj("SpecialA", canvas).AddComponent<Image>();
        Bench.specialImageB = Obj("SpecialB", canvas).AddComponent<Image>();
        // Both start white and fully transparent.
        Bench.specialImageA.color = Bench.specialImageB.color = new Color(1f, 1f, 1f, 0f);
        // The test traces step 3 fading in image A under specialTextA, step 4 cutting to B under
        // specialTextB, and step 5 fading B out.
        Bench.specialStartStep = 3;
        Bench.specialTextA = "――その日の空は、";
        Bench.specialTextB = "少しだけ赤かった。";
        Bench.specialOverlayText = Obj("Overlay", canvas).AddComponent<TextMeshProUGUI>();
        Bench.specialOverlayText.gameObject.SetActive(false);
        Bench.voiceSource = Bench.gameObject.AddComponent<AudioSource>();
        Bench.BGMSource = Bench.gameObject.AddComponent<AudioSource>();
        // Three clips of 5, 6 and 4 seconds. The tests expect one of them, picked at random, after
        // 3 to 4 seconds on the bench, then 2 to 3 seconds of silence before the next.
        Bench.BGMClips = new[] { Clip("bgm_bench_1", 5f), Clip("bgm_bench_2", 6f), Clip("bgm_bench_3", 4f) };
        Bench.settingUI = Settings;
        clickArea = Obj("ClickArea", canvas);
    }

    // Objects are created inactive and shown once the scene is built, so that Awake sees them set.
    static GameObject Obj(string name, GameObject parent = null)
    {
        var obj = new GameObject(name);
        // Only roots are deactivated and listed. A child stays active itself and is woken when its
        // root is shown.
        if (parent != null) obj.transform.SetParent(parent.transform);
        else
        {
            obj.SetActive(false);
            roots.Add(obj);
        }
        return obj;
    }

    /// <summary>
    /// The name is what the stub speaker prints.
    /// </summary>
    static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }

    static Sprite Art(string name) { return name == null ? null : new Sprite { name = name }; }

    static StoryStep Step(string eye, string mouth, string voice, string right, string left)
    {
        // Every voice clip lasts 2 seconds, and a null name gives no clip.
        return new StoryStep
        {
            eyeSprite = Art(eye),
            mouthSprite = Art(mouth),
            voice = voice == null ? null : Clip(voice, 2f),
            rightText = right,
            leftText = left,
        };
    }

    // The serialized lists are private: set the way Unity's serializer does.
    static VerticalText Vertical(Image bubble)
    {
        // A child of the bubble, so it is hidden and shown with it.
        var text = Obj("Text", bubble.gameObject).AddComponent<VerticalText>();
        // Characters listed here stay unrotated. In the test, "あー、" keeps ー outside the
        // <rotate=90> tags.
        Serialize(text, "excludeChars", new List<char>("ー…―「」"));
        var entries = new List<VerticalText.VoffsetEntry>();
        // Both marks are shifted 0.6 em up and sideways, written as space, voffset and a negative
        // space around the mark.
        foreach (char mark in "、。") entries.Add(new VerticalText.VoffsetEntry { character = mark, voffset = 0.6f, hoffset = 0.6f });
        Serialize(text, "voffsetEntries", entries);
        return text;
    }

    static void Serialize(object target, string field, object value)
    {
        // Looks the field up on the target's own runtime type, so it finds private fields declared
        // there but not those of a base class. A wrong name makes GetField return null, and the
        // call throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    // What the screen shows.
    public static string Show()
    {
        var fade = FadeManager.Instance;
        // The first line holds the scene name and either the fade panel's alpha with two decimals,
        // such as "alpha 0.50", or "hidden" when the panel is off or no FadeManager exists.
        var screen = new StringBuilder($"== {SceneManager.GetActiveScene().name} | fade panel ");
        screen.AppendLine(fade != null && fade.fadePanel.gameObject.activeSelf ? $"alpha {fade.fadePanel.color.a:0.00}" : "hidden");
        // A destroyed bench compares equal to null, so this part disappears once the bench scene
        // is left.
        if (Bench != null)
        {
            screen.AppendLine($"eyes {Bench.eyeImage.sprite?.name} | mouth {Bench.mouthImage.sprite?.name} | heel {(Bench.heelObject.activeSelf ? "shown" : "hidden")}");
            screen.AppendLine($"right bubble: {Text(Bench.rightBubbleVertical)}");
            screen.AppendLine($"left bubble: {Text(Bench.leftBubbleVertical)}");
            var overlay = Bench.specialOverlayText;
            screen.AppendLine($"special A {Bench.specialImageA.color.a:0.00} B {Bench.specialImageB.color.a:0.00} | overlay {(overlay.gameObject.activeSelf ? overlay.text : "hidden")}");
        }
        if (Settings != null && Settings.IsOpen())
        {
            // Reads the first toggle that is on; with none on, it reports 2.
            int mode = Settings.toggleWindowed.isOn ? 0 : Settings.toggleLight.isOn ? 1 : 2;
            screen.AppendLine($"settings: SE {Settings.seSlider.value:0.00} | voice {Settings.voiceSlider.value:0.00} | mode {mode} | return to title {(Settings.returnTitleButton.activeSelf ? "shown" : "hidden")}");
        }
        screen.Append($"screen {Screen.width}x{Screen.height} {Screen.fullScreenMode}");
        // Up to three decimals. A 1920x1200 window gives y 0.05 and h 0.9.
        if (Cam != null) screen.Append($" | camera rect x {Cam.rect.x:0.###} y {Cam.rect.y:0.###} w {Cam.rect.width:0.###} h {Cam.rect.height:0.###}");
        return screen.ToString();
    }

    static string Text(VerticalText text)
    {
        // Gives "-" when the bubble, or anything above it, is hidden.
        return text.gameObject.activeInHierarchy ? text.GetComponent<TextMeshProUGUI>().text : "-";
    }
}
