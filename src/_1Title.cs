/*
 * Runs the title screen: it starts looping music and a voice line on load, plays a click sound for
 * the buttons, and starts the game through the fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class _1Title : MonoBehaviour
{
    [Header("オーディオ")]
    public AudioSource bgmSource;
    public AudioSource seSource;

    public AudioClip titleBGM;
    public AudioClip buttonClickClip;
    public AudioClip titleVoice;

    void Start()
    {
        // BGMをループ再生
        bgmSource.loop = true;
        bgmSource.clip = titleBGM;
        bgmSource.Play();
        // The saved voice volume is read from PlayerPrefs because SettingUI copies it into
        // GameManager only after waiting. GameManager.Instance must already exist at this point.
        seSource.PlayOneShot(titleVoice, PlayerPrefs.GetFloat("VoiceVolume", GameManager.Instance.voiceVolume));
    }

    // ボタン共通でSE再生
    public void OnClickSE()
    {
        seSource.PlayOneShot(
            buttonClickClip,
            GameManager.Instance.seVolume
        );
    }

    public void OnClickStart()
    {
        FadeManager.Instance.LoadScene("_2Bench");
    }
}
