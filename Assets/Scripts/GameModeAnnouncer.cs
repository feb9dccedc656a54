/*
 * Shrinks the attached text from scale 5 toward 0 in unscaled time, so it still animates while the
 * game is paused; at 0.5 it stops, and the first frame that gets there plays an explosion sound
 * and shakes the camera once.
 */
using UnityEngine;

/*Purpose: to animate game start text.*/


public class GameModeAnnouncer : MonoBehaviour
{
    private bool bBoom = false;
    Vector3 scaleCache;

    private float scale = 5f;

    void Start()
    {
        scaleCache = Vector3.one * scale;
    }

    void Update()
    {
        scale = Mathf.Lerp(scale, 0f, Time.unscaledDeltaTime * 6f);
        if (scale <= 0.5f)
        {
            if (!bBoom)
            {
                MasterAudio.PlaySound("rpg_explode");
                GameDirector.GameCamera.ScreenShake(1.4f);
            }

            bBoom = true;
            scale = 0.5f;
        }


        // Only x and y follow the scale; z keeps its starting value of 5.
        scaleCache.x = scale;
        scaleCache.y = scale;
        transform.localScale = scaleCache;
    }
}
