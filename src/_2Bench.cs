/*
 * Plays the bench story. Each Enter press or bubble-area click moves to the next StoryStep, which
 * updates the face at once and shows the voice and bubbles once the fade-in ends. Step indices
 * also switch a heel image and a three-step special image sequence, while the music picks random
 * clips on its own loop. After the last step the scene fades to _3Hotel. Input is ignored while
 * settings are open, during a transition and during the special fades.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System.Collections;

public class _2Bench : MonoBehaviour
{
    [Header("ストーリーデータ")]
    public StoryStep[] steps;

    [Header("キャラクター")]
    public Image eyeImage;
    public Image mouthImage;

    [Header("吹き出し")]
    public GameObject bubbleRoot;
    public Image rightBubbleImage;
    public VerticalText rightBubbleVertical;
    public Image leftBubbleImage;
    public VerticalText leftBubbleVertical;

    [Header("ヒール画像")]
    public GameObject heelObject;
    public int heelStartStep;
    public int heelEndStep;

    [Header("特殊画像")]
    public Image specialImageA;
    public Image specialImageB;
    public int specialStartStep;
    public string specialTextA;
    public string specialTextB;
    public TMP_Text specialOverlayText;
    public float specialFadeDuration = 0.5f;

    [Header("オーディオ")]
    public AudioSource voiceSource;
    public AudioSource BGMSource;
    public AudioClip[] BGMClips;

    [Header("設定UI")]
    public SettingUI settingUI;

    /// <summary>
    /// Starts at -1 so that the first AdvanceStep shows step 0.
    /// </summary>
    int currentStep = -1;
    /// <summary>
    /// False while a special image fades, which blocks both clicks and Enter.
    /// </summary>
    bool canClick = true;
    bool fadeInReceived;

    void Start()
    {
        StartCoroutine(BGMLoop());

        // When the scene is reached through FadeManager, dialogue waits for the fade-in callback;
        // when it is loaded any other way, dialogue shows at once.
        if (FadeManager.Instance != null && FadeManager.IsTransitioning)
        {
            FadeManager.OnFadeInComplete += HandleFadeInComplete;
        }
        else
        {
            fadeInReceived = true;
        }
        // The first step runs now, so its face is already visible under the fading panel.
        AdvanceStep();
    }

    void HandleFadeInComplete()
    {
        fadeInReceived = true;
        // Removes itself, and OnDestroy does the same, so a destroyed scene leaves no handler on
        // the static event.
        FadeManager.OnFadeInComplete -= HandleFadeInComplete;
    }

    void OnDestroy()
    {
        FadeManager.OnFadeInComplete -= HandleFadeInComplete;
    }

    void Update()
    {
        if (settingUI.IsOpen()) return;
        if (FadeManager.IsTransitioning) return;

        var kb = Keyboard.current;
        if (kb == null) return;

        if (kb.enterKey.wasPressedThisFrame ||
            kb.numpadEnterKey.wasPressedThisFrame)
        {
            OnClickArea();
        }
    }

    // 吹き出しエリア用
    public void OnClickArea()
    {
        if (!canClick) return;
        // Checked again because the bubble area's click calls this method directly, not only
        // Update.
        if (settingUI.IsOpen()) return;
        AdvanceStep();
    }

    void AdvanceStep()
    {
        currentStep++;
        // Past the last step the scene changes, so an empty steps array goes straight to the next
        // scene.
        if (currentStep >= steps.Length) { SceneEnd(); return; }

        ApplyStep(steps[currentStep]);
        ApplyBenchEvents(currentStep);
    }

    void ApplyStep(StoryStep step)
    {
        if (step.eyeSprite != null) eyeImage.sprite = step.eyeSprite;
        if (step.mouthSprite != null) mouthImage.sprite = step.mouthSprite;

        // Hidden at once so the previous bubble does not stay up while the new one waits for the
        // fade.
        bubbleRoot.SetActive(false);
        StartCoroutine(ShowDialogueRoutine(step));
    }

    IEnumerator ShowDialogueRoutine(StoryStep step)
    {
        // フェードイン完了を待つ
        if (!fadeInReceived)
            yield return new WaitUntil(() => fadeInReceived);

        // Stopped even when the step has no voice, so an old line never runs under a new bubble.
        // The volume is read at every step, so a slider change applies from the next line.
        voiceSource.Stop();

        if (step.voice != null)
        {
            voiceSource.volume = GameManager.Instance.voiceVolume;
            voiceSource.clip = step.voice;
            voiceSource.Play();
        }

        bool hasRight = !string.IsNullOrEmpty(step.rightText);
        bool hasLeft = !string.IsNullOrEmpty(step.leftText);
        bubbleRoot.SetActive(hasRight || hasLeft);

        rightBubbleImage.gameObject.SetActive(hasRight);
        if (hasRight) rightBubbleVertical.SetDialogue(step.rightText);

        leftBubbleImage.gameObject.SetActive(hasLeft);
        if (hasLeft) leftBubbleVertical.SetDialogue(step.leftText);
    }

    void ApplyBenchEvents(int step)
    {
        // The range is inclusive: with a start of 3 and an end of 5, the heel shows on steps 3, 4
        // and 5.
        heelObject.SetActive(step >= heelStartStep && step <= heelEndStep);

        int secondStep = specialStartStep + 1;
        int thirdStep = specialStartStep + 2;

        // With specialStartStep at 10, step 10 fades in image A with text A. Step 11 swaps
        // instantly to image B and text B. Step 12 hides the text and fades B out.
        if (step == specialStartStep)
        {
            specialOverlayText.text = specialTextA;
            specialOverlayText.gameObject.SetActive(true);
            StartCoroutine(SpecialImageFadeIn());
        }
        else if (step == secondStep)
        {
            specialOverlayText.text = specialTextB;
            SwitchSpecialImage();
        }
        else if (step == thirdStep)
        {
            specialOverlayText.gameObject.SetActive(false);
            StartCoroutine(SpecialImageFadeOut());
        }
    }

    IEnumerator BGMLoop()
    {
        yield return new WaitForSeconds(
            Random.Range(3f, 4f)
        );

        while (true)
        {
            // 曲選択
            AudioClip selected =
                BGMClips[Random.Range(0, BGMClips.Length)];

            BGMSource.clip = selected;
            BGMSource.Play();

            // 再生終了待ち
            yield return new WaitUntil(() =>
                BGMSource.isPlaying == false
            );

            // 少し無音
            yield return new WaitForSeconds(
                Random.Range(2f, 3f)
            );
        }
    }

    void SceneEnd()
    {
        FadeManager.Instance.LoadScene("_3Hotel");
    }

    IEnumerator SpecialImageFadeIn()
    {
        canClick = false;
        yield return StartCoroutine(FadeImage(specialImageA, true, specialFadeDuration));
        canClick = true;
    }

    void SwitchSpecialImage()
    {
        // Sets both images to white, with zero or full alpha, which replaces any tint they had.
        specialImageA.color = new Color(1, 1, 1, 0);
        specialImageB.color = new Color(1, 1, 1, 1);
    }

    IEnumerator SpecialImageFadeOut()
    {
        canClick = false;
        yield return StartCoroutine(FadeImage(specialImageB, false, specialFadeDuration));
        canClick = true;
    }

    IEnumerator FadeImage(Image img, bool fadeIn, float duration)
    {
        float from = fadeIn ? 0f : 1f;
        float to = fadeIn ? 1f : 0f;
        float elapsed = 0f;
        Color c = img.color;
        img.color = new Color(c.r, c.g, c.b, from);

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            img.color = new Color(c.r, c.g, c.b,
                Mathf.Lerp(from, to, elapsed / duration));
            yield return null;
        }

        img.color = new Color(c.r, c.g, c.b, to);
    }
}
