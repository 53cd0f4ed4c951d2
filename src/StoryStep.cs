/*
 * One serialized line of the story: the expression sprites, an optional voice clip, and the text
 * and bubble art for each side.
 */
using UnityEngine;

[System.Serializable]
public class StoryStep
{
    [Header("キャラクター")]
    public Sprite eyeSprite;
    public Sprite mouthSprite;

    [Header("ボイス")]
    public AudioClip voice;

    [Header("吹き出し")]
    public Sprite rightBubbleSprite;
    public string rightText;

    public Sprite leftBubbleSprite;
    public string leftText;
}
