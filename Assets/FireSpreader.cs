/*
 * Passes a stored DamageData through ApplyAfterEffect to anything its trigger touches.
 * HookToObject makes it follow a transform, ignore that object and destroy itself once the
 * transform is gone. SetupForAfterEffect instead sizes it to the explosion radius and removes it
 * after the config's timer.
 */
using UnityEngine;

public class FireSpreader : MonoBehaviour
{
    private DamageData dataToSpread;
    private Transform hook;
    private bool bHook;
    private float afterEffectTimer = 0.0f;
    private AmmoConfig ammoConfig;

    public void HookToObject(Transform hook, DamageData data) {
        bHook = true;
        this.hook = hook;
        dataToSpread = data;
    }

    public void SetupForAfterEffect(DamageData data, AmmoConfig config) {
        dataToSpread = data;
        ((SphereCollider)collider).radius = config.ExplosionRadius;
        Destroy(gameObject, config.ExplosionAfterEffectTimer);
    }
	
	// Update is called once per frame
	void Update () {
        if (bHook) {
            if (hook == null) { Destroy(gameObject); return; }
            transform.position = hook.position;
        }
	}

    bool HitOwner(GameObject target) {
        if (bHook) { return hook != null && target == hook.gameObject; }
        return false;
    }

    void OnTriggerEnter(Collider collider) {
        string tag = collider.gameObject.tag;
        // Bullets, explosions and pickups are skipped, as is the hooked owner.
        if (!HitOwner(collider.gameObject) && tag != "Bullet" && tag != "Explosion" && tag != "Pickup") {
            collider.gameObject.SendMessage("ApplyAfterEffect", dataToSpread, SendMessageOptions.DontRequireReceiver);
        }
    }
}
