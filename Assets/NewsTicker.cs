/*
 * Shows text messages one at a time on a label, three seconds each. DisplayTicker shows one at
 * once, AppendMessage queues more, and Update advances the queue whenever the timer runs out.
 */
using UnityEngine;
using System.Collections;

public class NewsTicker : MonoBehaviour
{
    public tk2dTextMesh NewsLabel;

    private System.Collections.Generic.Queue<string> displayQueue;
    float _displayTimer;
    bool bActive;
    string currentMessage;

    // Use this for initialization
    void Start()
    {
        displayQueue = new System.Collections.Generic.Queue<string>();
    }

    public void DisplayTicker(string message)
    {
        currentMessage = message;
        _displayTimer = 3f;
        NewsLabel.text = currentMessage;

    }

    public void AppendMessage(string message)
    {
        // Also created here, so messages appended before Start runs are kept.
        if (displayQueue == null)
        {
            displayQueue = new System.Collections.Generic.Queue<string>();
        }
        displayQueue.Enqueue(message);

    }

    // Update is called once per frame
    void Update()
    {
        _displayTimer -= Time.deltaTime;
        if (_displayTimer <= 0)
        {
            if (displayQueue.Count > 0)
            {
                currentMessage = displayQueue.Dequeue();
                _displayTimer = 3f;
                NewsLabel.text = currentMessage;
            }
            else
            {
                // An expired timer stays at or below zero, so this runs every frame until a new
                // message is queued or displayed.
                NetworkHQ.instance.OnTickerFinished();
            }
        }
    }
}
