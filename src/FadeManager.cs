/*
 * Keeps one persistent fader that changes scenes in three steps: it darkens a full-screen panel,
 * loads the scene, then brightens the panel again. While this runs, IsTransitioning is true and UI
 * input is off. Scene scripts read that flag or subscribe to OnFadeInComplete, which fires once at
 * the end and is then cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using UnityEngine.EventSystems;

public class FadeManager : MonoBehaviour
{
    [Header("フェード")]
    public Image fadePanel;       // 黒塗りのフェードパネル
    public float fadeDuration = 1.5f;  // フェードにかける秒数

    public static FadeManager Instance;
    /// <summary>
    /// Cleared after each invoke, so a handler must subscribe again for each later transition.
    /// </summary>
    public static Action OnFadeInComplete;  // フェードイン完了時に呼ばれる
    public static bool IsTransitioning;      // フェード中かどうか

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // シーンを呼ぶ
    public void LoadScene(string sceneName)
    {
        StartCoroutine(LoadSceneCoroutine(sceneName));
    }

    IEnumerator LoadSceneCoroutine(string sceneName)
    {
        IsTransitioning = true;
        EventSystem.current.enabled = false;
        fadePanel.gameObject.SetActive(true);
        yield return StartCoroutine(FadeCoroutine(true)); // 暗転

        // Subscribed before LoadScene, so the handler runs when the incoming scene has loaded and
        // then removes itself.
        SceneManager.sceneLoaded += DisableLoadedInput;
        SceneManager.LoadScene(sceneName); // シーン切り替え

        // This object survives the load, so the coroutine carries on into the new scene.
        yield return StartCoroutine(FadeCoroutine(false)); // 明るくなる

        fadePanel.gameObject.SetActive(false);
        EventSystem.current.enabled = true;
        OnFadeInComplete?.Invoke();
        OnFadeInComplete = null;
        IsTransitioning = false;
    }

    // The loaded scene's own event system stays off until the fade-in is over.
    void DisableLoadedInput(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= DisableLoadedInput;
        EventSystem.current.enabled = false;
    }

    IEnumerator FadeCoroutine(bool fadeOut)
    {
        float from = fadeOut ? 0f : 1f;
        float to = fadeOut ? 1f : 0f;
        float elapsed = 0f;
        Color c = fadePanel.color;
        fadePanel.color = new Color(c.r, c.g, c.b, from);

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            fadePanel.color = new Color(c.r, c.g, c.b, Mathf.Lerp(from, to, elapsed / fadeDuration));
            yield return null;
        }

        // elapsed usually overshoots fadeDuration, and a zero duration skips the loop entirely, so
        // the final alpha is set exactly here.
        fadePanel.color = new Color(c.r, c.g, c.b, to);
    }
}
