/*
 * Shows a header, a message and an optional loading icon. The prompt then either waits for any key
 * and raises OnPromptComplete, or hides its object after the given duration. With no user prompt
 * and no positive duration, it stays shown until something else closes it.
 */
using UnityEngine;
using System.Collections;

//Generic prompt box for notifying errors / displaying connection info in the online sense

public class GamePrompt : MonoBehaviour 
{
    public tk2dTextMesh HeaderLabel; 
    public tk2dTextMesh TextLabel;
    public Renderer LoadingIcon;

    public delegate void PromptComplete();

    public event PromptComplete OnPromptComplete;

    public void DisplayMessage(string header, string message, bool bShowLoadingIcon, bool bRequiresUserPrompt, float duration = 0f)
    {
        HeaderLabel.text = header;
        TextLabel.text = message;
        LoadingIcon.enabled = bShowLoadingIcon;

        if (bRequiresUserPrompt)
        {
            StartCoroutine(WaitForInput());
        }
        else if (duration > 0f)
        {
            Invoke("HideMessage", duration);
        }
    }

    void HideMessage()
    {
        gameObject.SetActive(false);
    }


    IEnumerator WaitForInput()
    {
        // Input.anyKeyDown only reports new presses, so keys pressed in the first second cannot
        // dismiss the prompt.
        yield return new WaitForSeconds(1f);

        while (!Input.anyKeyDown)
        {
            yield return 0;
        }
        //Sends notification in response
        OnPromptComplete();
    }
}
