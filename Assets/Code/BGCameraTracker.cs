/*
 * During active play, follows the camera in the Coastal theme and hides the renderer in other
 * themes.
 */
using UnityEngine;
using Rewired;

public class BGCameraTracker : MonoBehaviour
{
    private CameraScroller camera;
    Vector3 pos;

    // Use this for initialization
    void Start()
    {
        // Update reads this each frame, so a CameraScroller must exist when Start runs.
        this.camera = (CameraScroller)FindObjectOfType(typeof(CameraScroller));
    }

    void Update()
    {
        if (GameDirector.GameActive)
        {
            if (CentralHQ.WorldTheme == ETheme.Coastal)
            {
                if (!renderer.enabled)
                {
                    renderer.enabled = true;
                }
                pos = camera.transform.position;
                pos.z = 30f;
                // Snaps to a 0.64 grid by truncating: x 1.50 gives 1.28, and negative x rounds
                // toward zero.
                pos.x = (int)(pos.x / 0.64f) * 0.64f;
                pos.y = (int)(pos.y / 0.64f) * 0.64f;
                transform.position = pos;
            }
            else
            {
                if (renderer.enabled)
                {
                    renderer.enabled = false;
                }
            }
        }
    }
}
