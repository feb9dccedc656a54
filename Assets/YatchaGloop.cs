/*
 * A puddle that calls StartYatchaDOT on anything entering its trigger and StopYatchaDOT on
 * anything leaving it, then fades out and destroys itself after a timeout.
 */
using System;
using UnityEngine;

public class YatchaGloop : MonoBehaviour
{
    private Color _fadeColour;

    private float _lifeTimer;

    private tk2dSprite _mySprite;

    private float _timeOut;

    private bool bInit;

    private void Start()
    {
        this.Init();
    }

    public void Init()
    {
        // The flag makes Init run only once, whether a spawner calls it first or Start does.
        if (!this.bInit)
        {
            this.bInit = true;
            base.transform.localScale = Vector3.one * UnityEngine.Random.Range(2f, 3f);
            base.transform.Translate(new Vector3(0f, 0f, 0.2f));
            // Parents the puddle to the online or the offline map root, depending on the game
            // mode.
            base.transform.parent = (CentralHQ.IsOnlineGame ? NetworkHQ.MapParentReference : GameDirector.MapParentReference).transform;
            this._mySprite = base.GetComponent<tk2dSprite>();
            this._fadeColour = Color.white;
            this._timeOut = 4f;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        // DontRequireReceiver lets objects without a matching method ignore the message.
        collider.gameObject.SendMessage("StartYatchaDOT", SendMessageOptions.DontRequireReceiver);
    }

    private void OnTriggerExit(Collider collider)
    {
        collider.gameObject.SendMessage("StopYatchaDOT", SendMessageOptions.DontRequireReceiver);
    }

    public void SetTimeout(float newTimeout)
    {
        // Adds up to two seconds either way, so a value of 5 gives a lifetime of 3 to 7 seconds.
        this._timeOut = newTimeout + UnityEngine.Random.Range(-2f, 2f);
    }

    public void SetHarmless()
    {
        // With no collider and no rigidbody, no trigger events fire, so only the visual remains.
        UnityEngine.Object.Destroy(base.collider);
        UnityEngine.Object.Destroy(base.rigidbody);
    }

    private void Update()
    {
        this._lifeTimer += Time.deltaTime;
        if (this._lifeTimer > this._timeOut)
        {
            this._mySprite.color = this._fadeColour;
            // Alpha drops by one per second, so a fade from white lasts about a second; the sprite
            // is given the previous frame's value.
            this._fadeColour.a -= Time.deltaTime;
            if (this._fadeColour.a <= 0f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}
