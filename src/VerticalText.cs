/*
 * Turns a TextMeshPro label into vertical writing. The whole object is rotated -90 degrees, and
 * runs of characters are wrapped in rotate tags so they stand upright again; listed characters
 * stay turned along with the line. Listed characters can also be nudged with space and voffset
 * tags. Awake converts the text set in the editor, and SetDialogue converts each later line.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VerticalText : MonoBehaviour
{
    [Header("回転させたくない文字")]
    [SerializeField] private List<char> excludeChars = new List<char>();

    [Header("位置を補正したい文字")]
    [SerializeField] private List<VoffsetEntry> voffsetEntries = new List<VoffsetEntry>();
    [System.Serializable]
    public class VoffsetEntry
    {
        public char character;  // 対象の文字
        public float voffset;   // 縦方向オフセット（上げる場合はプラス）
        public float hoffset;   // 横方向オフセット（右にずらす場合はプラス）
    }

    private TextMeshProUGUI tmp;
    private Dictionary<char, VoffsetEntry> voffsetMap;

    void Awake()
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, -90f);

        tmp = GetComponent<TextMeshProUGUI>();

        voffsetMap = new Dictionary<char, VoffsetEntry>();
        foreach (var entry in voffsetEntries)
            voffsetMap[entry.character] = entry;

        tmp.text = ToVertical(tmp.text);
    }

    public void SetDialogue(string rawText)
    {
        tmp.text = ToVertical(rawText);
    }

    string ToVertical(string input)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        bool inRotate = false;

        HashSet<char> exclude = new HashSet<char>(excludeChars);

        foreach (char c in input)
        {
            bool isExcluded = exclude.Contains(c);

            // Tags open and close only where the exclusion changes. With '―' excluded, "あ―い"
            // becomes <rotate=90>あ</rotate>―<rotate=90>い</rotate>.
            if (!isExcluded && !inRotate)
            {
                sb.Append("<rotate=90>");
                inRotate = true;
            }
            else if (isExcluded && inRotate)
            {
                sb.Append("</rotate>");
                inRotate = false;
            }

            // voffsetが登録されている文字だけ位置補正をかける
            if (voffsetMap.TryGetValue(c, out VoffsetEntry entry))
            {
                // The negative trailing space undoes the leading shift, so the characters that
                // follow keep their usual position.
                sb.Append($"<space={entry.hoffset}em><voffset={entry.voffset}em>{c}</voffset><space={-entry.hoffset}em>");
            }
            else
            {
                sb.Append(c);
            }
        }

        if (inRotate)
            sb.Append("</rotate>");

        return sb.ToString();
    }
}
