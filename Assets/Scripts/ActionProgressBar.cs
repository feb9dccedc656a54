/*
 * Scales a bar's x axis to show progress and can also swap its sprite according to which third of
 * the range the value falls in.
 */
using UnityEngine;

public class ActionProgressBar : MonoBehaviour
{

    public Transform progressBar;
    public tk2dSprite barSprite;

    public void SetProgress(float dilation, bool setColor = false)
    {
        if (progressBar == null)
            return;
        progressBar.localScale = new Vector3(dilation,1,1);
        if(setColor)
            DoSetColor(dilation);
    }

    private void DoSetColor(float val)
    {
        // For example, 0.8 shows green, 0.5 shows yellow, and exactly 0.33 falls through to the
        // base sprite.
        if (val > 0.66f)
        {
            barSprite.SetSprite("HEALTH_TOP_GREEN");
        }
        else if (val > 0.33f)
        {
            barSprite.SetSprite("HEALTH_TOP_YELLOW");
        }
        else
        {
            barSprite.SetSprite("HEALTH_TOP");
        }
    }
}
