/*
 * Drives the settings panel. Once GameManager exists, it restores the saved volumes and display
 * mode and shows them on the sliders and toggles. It then wires listeners that push each change
 * into GameManager, PlayerPrefs and the screen. The panel ends setup hidden, and other scripts
 * check IsOpen to pause their input while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class SettingUI : MonoBehaviour
{
    [Header("設定パネル")]
    public GameObject settingPanel;

    [Header("スライダー")]
    public Slider seSlider;
    public Slider voiceSlider;

    [Header("画面サイズ")]
    public Toggle toggleWindowed;
    public Toggle toggleLight;
    public Toggle toggleFullscreen;

    [Header("タイトルへボタン")]
    public GameObject returnTitleButton;

    private const string KEY_SE = "SEVolume";
    private const string KEY_VOICE = "VoiceVolume";
    private const string KEY_DISPLAY_MODE = "DisplayMode";

    void Start()
    {
        StartCoroutine(InitAfterGameManagerReady());
    }

    IEnumerator InitAfterGameManagerReady()
    {
        // GameManager may be created after this Start, so restoring waits until its singleton is
        // set.
        yield return new WaitUntil(() => GameManager.Instance != null);

        // When no value is saved, GameManager's current volume is used as the fallback.
        float se = PlayerPrefs.GetFloat(KEY_SE, GameManager.Instance.seVolume);
        float voice = PlayerPrefs.GetFloat(KEY_VOICE, GameManager.Instance.voiceVolume);

        GameManager.Instance.seVolume = se;
        GameManager.Instance.voiceVolume = voice;

        // The values are set before the listeners are added, so restoring them does not trigger a
        // save.
        seSlider.value = se;
        voiceSlider.value = voice;

        seSlider.onValueChanged.AddListener(OnSEChanged);
        voiceSlider.onValueChanged.AddListener(OnVoiceChanged);

        int savedMode = PlayerPrefs.GetInt(KEY_DISPLAY_MODE, 0);
        // The toggles are set before their listeners exist, so the saved mode has to be applied
        // explicitly here.
        ApplyDisplayModeToggles(savedMode);
        ApplyDisplayMode(savedMode);

        // Only a toggle turning on applies its mode; the matching turn-off events do nothing.
        toggleWindowed.onValueChanged.AddListener((bool isOn) => { if (isOn) OnDisplayModeChanged(0); });
        toggleLight.onValueChanged.AddListener((bool isOn) => { if (isOn) OnDisplayModeChanged(1); });
        toggleFullscreen.onValueChanged.AddListener((bool isOn) => { if (isOn) OnDisplayModeChanged(2); });

        settingPanel.SetActive(false);

        if (SceneManager.GetActiveScene().name == "_1Title")
        {
            returnTitleButton.SetActive(false);
        }
    }

    public void OpenSetting() { settingPanel.SetActive(true); }

    public void CloseSetting() { settingPanel.SetActive(false); }

    void OnSEChanged(float value)
    {
        GameManager.Instance.seVolume = value;
        PlayerPrefs.SetFloat(KEY_SE, value);
        PlayerPrefs.Save();
    }

    void OnVoiceChanged(float value)
    {
        GameManager.Instance.voiceVolume = value;
        PlayerPrefs.SetFloat(KEY_VOICE, value);
        PlayerPrefs.Save();
    }

    void OnDisplayModeChanged(int mode)
    {
        PlayerPrefs.SetInt(KEY_DISPLAY_MODE, mode);
        PlayerPrefs.Save();
        ApplyDisplayMode(mode);
    }

    void ApplyDisplayModeToggles(int mode)
    {
        toggleWindowed.isOn = (mode == 0);
        toggleLight.isOn = (mode == 1);
        toggleFullscreen.isOn = (mode == 2);
    }

    /// <summary>
    /// Modes 0 and 2 use 1920x1080, windowed or as a borderless full-screen window, and mode 1 uses
    /// a 1280x720 window. Any other value changes nothing and leaves every toggle off.
    /// </summary>
    void ApplyDisplayMode(int mode)
    {
        switch (mode)
        {
            case 0: // ウィンドウ
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
                break;

            case 1: // 軽量（ウィンドウ 1280×720）
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                break;

            case 2: // フルスクリーン
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
                break;
        }
    }

    public void ReturnToTitle() { SceneManager.LoadScene("_1Title"); }

    /// <summary>
    /// This reads activeSelf, so the panel counts as open even when a parent object is inactive.
    /// </summary>
    public bool IsOpen() { return settingPanel.activeSelf; }
}
