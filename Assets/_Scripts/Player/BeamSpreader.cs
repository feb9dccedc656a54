/*
 * Adds a trigger sphere of radius 1.28 that destroys itself after 0.2 seconds. Each Enemy-tagged
 * object entering it receives the stored damage data through DamageEffectIgnorePass, and a beam
 * effect is drawn to it from the data's affected target.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BeamSpreader : MonoBehaviour
{
    AmmoConfig aConfig;
    DamageData data;

    void SetupSpreader(DamageData data)
    {
        this.data = data;
        SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
        sphereCollider.isTrigger = true;
        sphereCollider.radius = 1.28f;

        Destroy(gameObject, 0.2f);
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Enemy")
        {
            // With no affected target there is no beam origin, so entering enemies are ignored
            // entirely.
            if (data.AffectedTarget == null)
                return;

            GamePawn enemy = collider.gameObject.GetComponent<GamePawn>();
            enemy.SendMessage("DamageEffectIgnorePass", data, SendMessageOptions.DontRequireReceiver);
            BeamEffect beam = (BeamEffect)Instantiate(Resources.Load("Prefabs/Combat/Effects/Beam", typeof(BeamEffect)));
            beam.SetupBeam(data.AffectedTarget.transform, enemy, data);
        }
    }
}
