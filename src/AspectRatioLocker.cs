/*
 * Keeps the picture of the camera on this object at 16:9 by shrinking and centering its normalized
 * viewport rect, which leaves black bars on the uncovered sides. Start computes the rect once, and
 * Update recomputes it only when the screen size differs from the size stored by the last
 * computation.
 */
using UnityEngine;

/// <summary>
/// カメラのViewportRectを使って16:9固定にする
/// シーン上の任意のGameObjectにアタッチするだけでOK
/// </summary>
[RequireComponent(typeof(Camera))]
public class AspectRatioLocker : MonoBehaviour
{
    private const int TARGET_WIDTH = 1920;
    private const int TARGET_HEIGHT = 1080;

    private static AspectRatioLocker instance;
    private Camera cam;
    private int lastScreenWidth;
    private int lastScreenHeight;

    void Start()
    {
        cam = GetComponent<Camera>();
        UpdateAspectRatio();
    }

    void Update()
    {
        if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
        {
            UpdateAspectRatio();
        }
    }

    void UpdateAspectRatio()
    {
        float targetAspect = (float)TARGET_WIDTH / TARGET_HEIGHT;
        // This is the window aspect divided by 16:9, about 1.778. A 1920x1440 window gives 1.333 /
        // 1.778 = 0.75, so the view takes 75% of the height and sits 0.125 from the top and from
        // the bottom.
        float scaleHeight = ((float)Screen.width / Screen.height) / targetAspect;

        Rect rect = cam.rect;

        if (scaleHeight < 1f)
        {
            // ウィンドウが縦長 → 上下に黒帯
            rect.width = 1f;
            rect.height = scaleHeight;
            rect.x = 0f;
            rect.y = (1f - scaleHeight) / 2f;
        }
        else
        {
            // ウィンドウが横長 → 左右に黒帯
            float scaleWidth = 1f / scaleHeight;
            rect.width = scaleWidth;
            rect.height = 1f;
            rect.x = (1f - scaleWidth) / 2f;
            rect.y = 0f;
        }

        cam.rect = rect;
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
    }
}
