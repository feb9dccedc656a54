using System;
using UnityEngine;

public class FeetCollider : MonoBehaviour {

    public GamePawn parent;     //store our game pawn
    private Vector3 offset;     // our offset
	
	// Use this for initialization
	void Start () {
        offset = transform.localPosition;   // store our set offset.
        offset.y = 0;                       // zero out the y
	}
	
    // listen to the physics collisions
	void OnTriggerEnter (Collider collision)
    {
        // Without a parent, contacts are ignored entirely, including landmines.
        if (!parent)
        {
            return;
        }

        // Case-insensitive substring match, so any object whose name contains "landmine" counts.
        if (collision.gameObject.name.ToLower().IndexOf("landmine") != -1)
        {// if we're a landmine, trigger us
            collision.gameObject.SendMessage("TriggerLandmine");
        }

        parent.OnFootCollisionEnter(collision);
    }

    // listen to the physics collisions
    void OnTriggerExit(Collider collision)
    {
        if (!parent)
        {
            return;
        }
        parent.OnFootCollisionExit(collision);
    }

    void Update()
    {
        // Reset every frame, so the foot keeps its starting local x and z while its local y stays
        // at zero.
        transform.localPosition = offset; // maintain our offset.
    }
}
