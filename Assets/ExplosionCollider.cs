/*
 * Runs the lifetime of one explosion. It spawns the effect, light, scorch mark and screen shake,
 * then for a short window applies distance-scaled damage to whatever enters its sphere trigger. A
 * spawner calls PassConfig for ammo explosions or PassConfigEnvironment for prop explosions; both
 * store the settings and then call DoExplosion. In online games only the host spawns effects,
 * broadcasts them and deals damage, while clients return early. Boss data from PassBossConfig is
 * read when damage records are built, so it must be set before PassConfig for it to reach the fire
 * after-effect.
 */
using UnityEngine;

public class ExplosionCollider : MonoBehaviour
{
    private AmmoConfig config;
    private GamePawn instigator;
    private bool bEnvironmentExplosion;
    private bool bCanDamagePlayer;
    public Transform _ring;
    public Transform _flash;
    public GameObject _smoke;
    private bool _bEnabled = true;
    private float _flashTimer = 0.0f;
    private int ammoIndex = 0;
    private int weaponEnum = -1;
    public GameObject _scorchPrefab = null;
    private bool _bIsCritical = false;
    private string[] _explosions;
    private bool _bBossBullet = false;
    private EnemyBoss _bossInstigator;

    private void Terminate() {
        Destroy(gameObject.collider);
    }

    private void TerminateFinal() {
        Destroy(gameObject);
    }

    /// <summary>
    /// Collision stays live for 0.2 seconds and the object is removed at 2.2 seconds, which leaves
    /// two seconds for the effects parented to it.
    /// </summary>
    void Start()
    {
        Invoke("DisableCollision", 0.2f);
        Invoke("TerminateFinal", 2.2f);
    }

    void DisableCollision() {
        _bEnabled = false;
        if (collider != null) {
            collider.enabled = false;
        }
    }

    /// <summary>
    /// Prop explosions pass eConfig and use its effect name directly. Ammo explosions look up
    /// AmmoData by ammoIndex and strip the TF_GFX_ prefix for the particle and the network message,
    /// while the light source receives the full name.
    /// </summary>
    public void DoExplosion(PropConfig eConfig=null)
    {
        GameObject expGO = null;
        if (CentralHQ.OfflineOrOnlineAndHost) {
            if (eConfig != null) {
                expGO = ParticleManager.SpawnParticle(eConfig.ExplosionEffect);
                LightingManager.AddLightSource(transform.position, eConfig.ExplosionEffect, null);
                if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost == true) {
                    // Clients receive x, y and the effect name, so they can play the effect at
                    // that point without running any damage logic.
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.TriggerExplosion, new object[3] {transform.position.x, transform.position.y, eConfig.ExplosionEffect });
                }
            } else {
                AmmoConfig acConfig = CentralHQ.AmmoData[ammoIndex];
                expGO = ParticleManager.SpawnParticle(acConfig.ExplosionParticleEffect.Replace("TF_GFX_", string.Empty));
                LightingManager.AddLightSource(transform.position, acConfig.ExplosionParticleEffect, null);
                if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost == true) {
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.TriggerExplosion, new object[3] { transform.position.x, transform.position.y, acConfig.ExplosionParticleEffect.Replace("TF_GFX_", string.Empty) });
                }
            }
        }
        // Clients stop here, before parenting, collider setup and scorch placement.
        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) { return; }
        expGO.transform.parent = transform;
        expGO.transform.localPosition = Vector3.zero;

        _flash.localScale = Vector3.zero;
        // Without an ammo config the collider is switched off, so no damage is dealt.
        if (config != null) { ((SphereCollider)collider).radius = config.ExplosionRadius; }
        else {
            collider.enabled = false;
        }

        Vector3 scorchPos = transform.position;
        // Depth is derived from height, so y = 10 gives z = 0.55.
        scorchPos.z = (scorchPos.y * 0.05f) + 0.05f;
        GameObject _scorch = (GameObject)Instantiate(_scorchPrefab, scorchPos, transform.rotation);
        _scorch.transform.parent = GameObject.Find("MapParent").transform;
        
        // The shake happens only when the scorch is on screen.
        if (_scorch.renderer.isVisible) {
            GameDirector.GameCamera.ScreenShake(1.5f);
        }
    } 

    public void PassConfig(GamePawn instigator, AmmoConfig config, int ammoindex, bool isCritical, int weaponEnum = -1, bool bCanDamagePlayer = false)
    {
        this.config = config;
        this.instigator = instigator;
        this.weaponEnum = weaponEnum;
        _bIsCritical = isCritical;
        // Players become valid targets if the ammo, the caller or the friendly-fire setting allows
        // it.
        this.bCanDamagePlayer = config.bCanDamagePlayer || bCanDamagePlayer || GameDirector.FriendlyFireEnabled;
        ammoIndex = ammoindex;
        ((SphereCollider)collider).radius = config.ExplosionRadius;
        // Some ammo leaves a zero-damage FireSpreader at the blast point, carrying the instigator,
        // ammo index and weapon; it lives for the config's after-effect timer.
        if (config.ExplosionAfterEffect == true) {
            DamageData _dData = new DamageData(0.0f, ammoIndex, 0.0f, instigator, transform.position, Vector3.zero, _bIsCritical);
            if (weaponEnum != -1) {
                _dData.SetWeapon((EWeapons)weaponEnum);
            }
            _dData.IsBoss = _bBossBullet;
            _dData.BossInstigator = _bBossBullet ? _bossInstigator : null;
            FireSpreader _spreader = (FireSpreader)Instantiate(Resources.Load("Prefabs/Combat/FireSpreader", typeof(FireSpreader)));
            _spreader.transform.position = transform.position;
            _spreader.SetupForAfterEffect(_dData, config);
        }
        DoExplosion();
    }

    public void PassBossConfig(bool bBossBullet, EnemyBoss bossInstigator) {
        _bBossBullet = bBossBullet;
        _bossInstigator = bossInstigator;
    }

    void OnDestroy() {
        if (GameDirector.instance != null) { GameDirector.instance.CheerRequest = true; }
    }

    /// <summary>
    /// Environment explosions take their ammo settings from the prop's ExplosionAmmoConfig index,
    /// and their hits are sent to TakeEnvironmentDamage.
    /// </summary>
    public void PassConfigEnvironment(Tile owner, PropConfig enviroConfig, GamePawn instigator, bool bCanDamagePlayer = false) {
        bEnvironmentExplosion = true;
        config = CentralHQ.AmmoData[enviroConfig.ExplosionAmmoConfig];
        ammoIndex = enviroConfig.ExplosionAmmoConfig;
        this.bCanDamagePlayer = config.bCanDamagePlayer || bCanDamagePlayer || GameDirector.FriendlyFireEnabled;
        this.instigator = instigator;
        DoExplosion(enviroConfig);
    }

    void Update () {
        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) { return; }
    }

    void OnTriggerEnter(Collider collider)
    {
        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) { return; }
        if (!_bEnabled) { return; }
        GameObject hit = collider.gameObject;
        // Enemies and props are always hit; players are hit only when bCanDamagePlayer is set.
        if ((bCanDamagePlayer && hit.tag == "Player") || hit.tag == "Enemy" || hit.tag == "Prop") {
            
            float dist = Vector3.Distance(hit.transform.position, transform.position);
            float damage;
            // Damage is full inside InnerRadius, then falls linearly to the minimum at
            // ExplosionRadius. For example, with inner radius 1, outer radius 3, minimum 10,
            // maximum 50 and distance 2, damage is 10 + 0.5 × 40 = 30.
            if (dist > config.InnerRadius) {
                damage = config.MinimumDamage + (1.0f - (dist - config.InnerRadius) / (config.ExplosionRadius - config.InnerRadius)) * (config.MaximumDamage - config.MinimumDamage);
            } else {
                damage = config.MaximumDamage;
            }

            // Clamping covers targets beyond ExplosionRadius, whose raw value would fall below the
            // minimum.
            damage = Mathf.Clamp(damage,config.MinimumDamage,config.MaximumDamage);

            if (bEnvironmentExplosion) {
                // Damage is truncated to a whole number, so 30.7 becomes 30. The velocity is the
                // unit direction from the target toward the blast centre.
                DamageData _dData = new DamageData((int)damage, ammoIndex, 0.0f, instigator, transform.position, (transform.position - hit.transform.position).normalized, _bIsCritical);
                _dData.IsBoss = _bBossBullet;
                _dData.BossInstigator = _bBossBullet ? _bossInstigator : null;
                if (weaponEnum != -1) {
                    _dData.SetWeapon((EWeapons)weaponEnum);
                }
                hit.SendMessage("TakeEnvironmentDamage", _dData, SendMessageOptions.DontRequireReceiver);
            } else { 
                DamageData _dData = new DamageData((int)damage, ammoIndex, 0.0f, instigator, transform.position, (transform.position - hit.transform.position).normalized, _bIsCritical);
                _dData.IsBoss = _bBossBullet;
                _dData.BossInstigator = _bBossBullet ? _bossInstigator : null;
                if (weaponEnum != -1) {
                    _dData.SetWeapon((EWeapons)weaponEnum);
                }
                hit.SendMessage("TakeDamage", _dData, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
