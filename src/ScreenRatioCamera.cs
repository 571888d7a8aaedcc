using UnityEngine;

/// <summary>
/// Keeps the game's screen ratio on any device: a camera's viewport is narrowed to the largest
/// centred area of ScreenRatio (width over height), leaving bars on the sides or at top and bottom.
/// </summary>
public class ScreenRatioCamera
{
    public const float ScreenRatio = 16.0f / 9.0f;

    public static void FixCameraToScreenRatio(Camera camera)
    {
        if (camera == null)
        {
            return;
        }

        float deviceRatio = (float)Screen.width / (float)Screen.height;
        Rect viewport = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        if (deviceRatio > ScreenRatio)
        {
            // Wider than the game: bars left and right.
            viewport.width = ScreenRatio / deviceRatio;
            viewport.x = (1.0f - viewport.width) * 0.5f;
        }
        else if (deviceRatio < ScreenRatio)
        {
            // Taller than the game: bars above and below.
            viewport.height = deviceRatio / ScreenRatio;
            viewport.y = (1.0f - viewport.height) * 0.5f;
        }
        camera.rect = viewport;
    }
}
