/*
 * Gordon is a boss who moves through three weapon forms: pistol, knife, and large knife (which
 * also uses the naked skeleton assets). ChildMove steers him toward the target between attacks.
 * The BossAttack_ methods are small state machines keyed on _currentAttackPhase; each call runs
 * one step and counts its timers down by Time.deltaTime, so they must be called repeatedly. Visual
 * steps are sent with ReportCustomNwAction, and CustomNetworkAction replays them on clients by
 * name. Only the host or an offline game spawns bullets and pickups. TriggerAnimationForPhaseIntro
 * steps through the transition between forms with phaseIntroStage and phaseStageTimer, and
 * FinishIntro hands control back to Movement.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class BossGordon : EnemyBoss
{
	/// <summary>
	/// Loaded from Resources in ChildInit; the bullets fired below are taken from
	/// GameDirector.BulletPool instead.
	/// </summary>
	Bullet BulletPrefab;
    
    /// <summary>
    /// Index of the current step inside a phase intro; FinishIntro sets it back to 0 so the next
    /// intro starts from its first step.
    /// </summary>
    public int phaseIntroStage = 0;
    /// <summary>
    /// Countdown in seconds used by the intro steps; each waiting step subtracts Time.deltaTime and
    /// advances once it reaches zero or below.
    /// </summary>
    public float phaseStageTimer = 0.0f;
    
    /// <summary>
    /// Assigned to _torsoAnim and rebuilt with Initialize during the index 2 intro, after which the
    /// large knife skin is applied.
    /// </summary>
    public SkeletonDataAsset NakedGordonTorsoAsset;
    public SkeletonDataAsset NakedGordonFeetAsset;
    
    DamageData _touchDamage;
    /// <summary>
    /// Particle object parented to the boss for a charge or dash. RunningChargePhase(1) and
    /// StartDash create it; RunningChargePhase(2) and EndDash destroy it.
    /// </summary>
    GameObject _dashEffect;

	/// <summary>
	/// Used by ChildDeath to spawn the cash pickups.
	/// </summary>
	public Pickup _pickupPrefab;
    
    /// <summary>
    /// Remaining charge time, set to 2.5 s for the running charge and 3.5 s for the dash; a charge
    /// also ends early within 0.64 units of the target.
    /// </summary>
    float _chargeTimer = 0.0f;
    /// <summary>
    /// Counts down at twice real time during the dash and is reset to 0.4666, so a swipe fires
    /// about every 0.233 s. It starts at 0, so the first dash swipes on its first frame.
    /// </summary>
    float _swipeTimer = 0.0f;
    /// <summary>
    /// Smoothed chase direction. Lerp blends toward the unit vector to the target by a fraction of
    /// Time.deltaTime (about 1.6% at 60 fps), and the result is not renormalised, so its length
    /// shrinks and speed drops while he turns.
    /// </summary>
    Vector3 _threatVector;
    
	/// <summary>
	/// Entries 16 and 17 of CentralHQ.WeaponData: the pistol's bullet config and the knife's spread
	/// settings.
	/// </summary>
	WeaponConfig weaponConfig;
	WeaponConfig meleeConfig;
    
    /// <summary>
    /// Skin applied before every knife strike. The index 2 intro replaces it; the spacing must
    /// match the skeleton's skin names exactly.
    /// </summary>
    String activeKnifeSkin = "GORDON  - Knife";

	protected override void ChildInit()
	{
		// Prefix used by the base class for aim animations.
		_aimPrefix = "aim_1";
		
        BulletPrefab = (Bullet)Resources.Load("Prefabs/Bullet", typeof(Bullet));
        weaponConfig = CentralHQ.WeaponData[16];
        meleeConfig = CentralHQ.WeaponData[17];
		
		bossType = typeof(BossGordon);
        
		_pickupPrefab = (Pickup)Resources.Load("Prefabs/Pickup", typeof(Pickup));
        
		// First attack comes after a random 3 to 8 seconds, the same range used after each pistol
		// attack.
		_timeUntilAttack = UnityEngine.Random.Range(3.0f, 8.0f);
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_pistol_state", transform.position);
        // Starts in the pistol form: torso loops run while feet idle.
        _torsoAnim.skeleton.SetSkin("GORDON - Pistol");
        _torsoAnim.state.SetAnimation(0, "run", true);
        _feetAnim.state.SetAnimation(0, "idle", true);
        _touchDamage = new DamageData(250.0f, -1, 0.0f, null, Vector3.zero, 0, false);
		// audio
		_damagePrefix = "gordon_take_damage";
		_damageMaterial = renderer.material;
	}

	protected override void UpdateBossPhaseIntro()
	{	
	}

	protected void ReceiveNetworkPacket()
	{	
	}
    
    /// <summary>
    /// While a conversation plays or the game is paused, velocity is zeroed and the method returns
    /// before chasing or turning.
    /// </summary>
    protected override void ChildMove()
    {
        if(_conversationManager.bPlayingConversation || GameDirector.GamePaused)
        {
            rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
            
            return;
        }
        
		_threatVector = Vector3.Lerp(_threatVector, (_targetPlayer.transform.position - transform.position).normalized, Time.deltaTime);

        // Speed is the smoothed direction times config.BaseSpeed, halved while frozen.
        rigidbody.velocity = _threatVector * config.BaseSpeed * (_bFrozen ? 0.5f : 1.0f);
        
        newPos = transform.position;
                
        // Any x of zero or less faces left, so a vector pointing straight up or down uses
        // _leftScale.
        if(_threatVector.x > 0.0f)
        {
            transform.localScale = _rightScale;
        } else
        {
            transform.localScale = _leftScale;
        }
    }
    
    /// <summary>
    /// Only non-host online clients flip here, from the change between the last two packet
    /// positions: a smaller new x faces left, anything else faces right.
    /// </summary>
    protected override void ChildMovementEffects()
    {
        if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            if(packetPos.x < lastPacketPos.x)
            {
                transform.localScale = _leftScale;
            } else
            {
                transform.localScale = _rightScale;
            }
        }
    }
    
    protected override void ChildTouchProp(Collision collision)
    {
        // Every prop he collides with is told to run BossDestroy; DontRequireReceiver stops an
        // error when the object has no such method.
        collision.gameObject.SendMessage("BossDestroy", SendMessageOptions.DontRequireReceiver);
    }
	
	/// <summary>
	/// Replays actions named by ReportCustomNwAction. chunks[0] is the action name and later chunks
	/// are its arguments. For example, "RunningCharge" with chunks[1] of "2" runs
	/// RunningChargePhase(2).
	/// </summary>
	protected override void CustomNetworkAction(String[] chunks)
	{
        Debug.Log("Processing custom action <i>" + chunks[0] + "</i>");
        
		switch(chunks[0])
		{
            case "StartDash":
                StartDash();
                break;
            case "EndDash":
                EndDash();
                break;
            case "RunningCharge":
                // Int32.Parse throws a FormatException if the argument is not an integer.
                RunningChargePhase(Int32.Parse(chunks[1]));
                break;
            case "SwitchRun":
                SwitchToRunAnim();
                break;
            case "KnifeSwipe":
                DoKnifeSwipe();
                break;
            case "AimPistol":
                SwitchToAimPistol();
                break;
            case "Whirlwind":
                WhirlwindPhase(Int32.Parse(chunks[1]));
                break;
            case "TAnim":
                // Boolean.Parse accepts "true" or "false" in any letter case.
                _torsoAnim.state.SetAnimation(0, chunks[1], Boolean.Parse(chunks[2]));
                break;
			default:
				Debug.Log("<color=red><b>[GORDON] Action not found: " + chunks[0] + "</b></color>");
				break;
		}
	}
    
    void AttachDashEffects()
    {
    }
    
	void StopDash()
	{
	}

	/// <summary>
	/// Animation, sound, particles and fanfare run on every machine; the early return leaves loot
	/// spawning to the host or an offline game.
	/// </summary>
	protected override void ChildDeath()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("gordon_die", transform.position);
        _torsoAnim.state.SetAnimation(0, "death", false);
        _feetAnim.state.SetAnimation(0, "*death", false);
        
        // The death particles are tilted -30 degrees about x.
        GameObject.Instantiate(ParticleManager.ParticleLibrary["HumanBossDeath_A"], transform.position, Quaternion.Euler(-30.0f, 0.0f, 0.0f));
        
        TriggerFanfare(5.0f);
        
        if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            return;
        }
        
		// Drops 25 cash pickups. Online, each spawn is broadcast with its position, its x/y
		// spread, its type and its UniqueID so clients can create the matching pickup.
		for(int i=0; i<25; i++)
		{
			Pickup pickup = ((Pickup)Instantiate(_pickupPrefab, transform.position, transform.rotation));
			pickup.InitialisePickup(EPickupType.PickupCash, 7.0f);
            if(CentralHQ.IsOnlineGame)
            {
                NetworkHQ.instance.SendToClients(EGameplayPacketType.PowerupSpawned, new object[] { pickup.transform.position.x, pickup.transform.position.y, pickup.transform.position.z, pickup._spreadVector.x, pickup._spreadVector.y, (int)pickup._myPickupType, pickup.UniqueID });
            }
		}
	}

	protected override void ChildDamageEffects(int damageDelta, Vector3 damagePos, DamageData damageData)
	{
		// Blood appears at the hit point, but the damage sound plays at the boss's own position.
		Instantiate(ParticleManager.ParticleLibrary["EnemyBlood_Hit_A"], damagePos, Quaternion.identity);
		
        MasterAudio.PlaySound3DAtVector3AndForget(_damagePrefix, transform.position);
	}

	/// <summary>
	/// Ends any phase intro by restoring the normal torso and feet skeletons in place of the
	/// bespoke one. It re-enables the collider that each intro switched off, returns to Movement,
	/// releases the camera focus and clears both intro fields.
	/// </summary>
	void FinishIntro()
	{
		_bespokeAnim.renderer.enabled = false;
		_torsoAnim.renderer.enabled = true;
		_feetAnim.renderer.enabled = true;
		
		collider.enabled = true;
		
		_currentBossAttackStage = EBossAttackPhase.Movement;
        _torsoAnim.state.SetAnimation(0, "run", true);
        _feetAnim.state.SetAnimation(0, "run", true);
        
        phaseStageTimer = 0.0f;
        
        GameDirector.GameCamera.BreakFocus();
        
        phaseIntroStage = 0;
	}

	/// <summary>
	/// index picks the transition: 0 is the opening pistol intro, 1 drops the pistol for the knife,
	/// 2 drops the knife for the large knife and naked skeletons. Each call runs one step chosen by
	/// phaseIntroStage. Index 1, for example, waits 1.0 s before showing the knife and then 1.2 s
	/// more before FinishIntro, about 2.2 s in all.
	/// </summary>
	protected override void TriggerAnimationForPhaseIntro(int index)
	{
		switch(index)
		{
			case 0: switch(phaseIntroStage)
					{
						case 0: 
                                // Disabling the collider keeps him from being hit during the
                                // cutscene; FinishIntro turns it back on.
                                collider.enabled = false;
                                _torsoAnim.skeleton.SetSkin("GORDON - Pistol");
                                _torsoAnim.state.SetAnimation(0, "*knife idle", true);
                                
                                _torsoAnim.renderer.enabled = false;
                                _feetAnim.renderer.enabled = false;
                                _bespokeAnim.renderer.enabled = true;
                                _bespokeAnim.state.SetAnimation(0, "bespoke_1", false);
                                // The opening intro holds the bespoke animation for 5 seconds.
                                phaseStageTimer = 5.0f;
                                phaseIntroStage++;
						break;
                        
                        case 1:
                                phaseStageTimer -= Time.deltaTime;
                                if(phaseStageTimer <= 0.0f)
                                {
                                    // FinishIntro sets the stage back to 0, so this increment does
                                    // not last.
                                    phaseIntroStage++;
                                    FinishIntro();
                                }
                        break;
					} break;
					
			case 1: switch(phaseIntroStage)
					{
						case 0: 
                                collider.enabled = false;
                                _torsoAnim.state.SetAnimation(0, "*disgardPistol", false);
                                
                                MasterAudio.PlaySound3DAtVector3AndForget("gordon_throw_gun_swipe", transform.position);
                                MasterAudio.PlaySound3DAtVector3AndForget("gordon_throw_gun_voice", transform.position);
                                
                                phaseStageTimer = 1.0f;
                                phaseIntroStage++;
                                
                                // The bespoke skeleton plays the transition while torso and feet
                                // swap to the knife underneath.
                                _bespokeAnim.state.SetAnimation(0, "bespoke_2", false);
						break;
                        
                        case 1: 
                                phaseStageTimer -= Time.deltaTime;
                                if(phaseStageTimer <= 0.0f)
                                {
                                    _torsoAnim.skeleton.SetSkin(activeKnifeSkin);
                                    _torsoAnim.state.SetAnimation(0, "*knife idle", true);
                                    
                                    phaseStageTimer = 1.2f;
                                    phaseIntroStage++;
                                    
                                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_state", transform.position);
                                }
						break;
                        
                        case 2:
                                phaseStageTimer -= Time.deltaTime;
                                if(phaseStageTimer <= 0.0f)
                                {
                                    FinishIntro();
                                }
                        break;
					} break;
			case 2: switch(phaseIntroStage)
					{
						case 0: 
                                _torsoAnim.state.SetAnimation(0, "*disgardKnife", false);
                                
                                collider.enabled = false;
                                
                                phaseStageTimer = 1.0f;
                                
                                _bespokeAnim.state.SetAnimation(0, "bespoke_3", false);
                                
                                phaseIntroStage++;
						break;
                        
                        case 1: 
                                // Runs on the call right after step 0, with no wait, so the rip
                                // sound starts alongside the bespoke_3 animation.
                                MasterAudio.PlaySound3DAtVector3AndForget("gordon_vest_rip", transform.position);
                                phaseIntroStage++;
						break;
                        
                        case 2: 
                                phaseStageTimer -= Time.deltaTime;
                                if(phaseStageTimer <= 0.0f)
                                {
                                    // Swapping the data asset and calling Initialize rebuilds each
                                    // skeleton, so the skin and animation are set afterwards on
                                    // the new torso skeleton.
                                    _torsoAnim.skeletonDataAsset = NakedGordonTorsoAsset;
                                    _torsoAnim.Initialize();
                                    _feetAnim.skeletonDataAsset = NakedGordonFeetAsset;
                                    _feetAnim.Initialize();
                                    
                                    // From here on, DoKnifeSwipe, RunningChargePhase(2) and
                                    // EndDash strike with the large knife skin.
                                    activeKnifeSkin = "GORDON  - Large Knife";
                                    
                                    _torsoAnim.skeleton.SetSkin("GORDON  - Large Knife");
                                    _torsoAnim.state.SetAnimation(0, "*knife idle", true);
                                    
                                    phaseStageTimer = 1.2f;
                                    phaseIntroStage++;
                                    
                                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_state", transform.position);
                                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_final_state", transform.position);
                                }
						break;
                        
                        case 3:
                                phaseStageTimer -= Time.deltaTime;
                                if(phaseStageTimer <= 0.0f)
                                {
                                    FinishIntro();
                                }
                        break;
					} break;
		}
	}
    
    /// <summary>
    /// Fires meleeConfig.BulletsPerShot bullets spread evenly across plus or minus
    /// MaximumSpreadAngle. With a maximum of 30 and 3 bullets, baseInc is 60/3 = 20 and the angles
    /// are -20, 0 and 20. Without SpreadShot, baseInc stays 0 and every bullet uses
    /// -MaximumSpreadAngle.
    /// </summary>
    void UseKnifeAttack()
    {
		float baseInc = 0.0f;
		if(meleeConfig.SpreadShot)
		{
			baseInc = Mathf.Abs(meleeConfig.MaximumSpreadAngle*2.0f)/meleeConfig.BulletsPerShot;
		}
        
        SwitchToDirection(_targetPlayer, string.Empty, true);
		
		// Clients only see the animation; bullets exist on the host or in an offline game.
		if((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
		{
			Bullet temp;
			
			for (int i=0; i<meleeConfig.BulletsPerShot; i++) 
			{
				temp = GameDirector.BulletPool.RequestObject();
                
                temp.transform.position = transform.position;
                
                // The integer Random.Range excludes 100, so values 0 to 3 give a 4% crit chance.
                bool bCrit = UnityEngine.Random.Range(0, 100) < 4;
                
                temp.InitBullet(this, 3, bCrit, (int)spriteAimDirection, meleeConfig.BulletConfigIndex, null, -meleeConfig.MaximumSpreadAngle + baseInc * i + baseInc * 0.5f);
			}
		}
    }
    
    /// <summary>
    /// Shared by the pistol attack and client replay, and reported so clients mirror the aim pose
    /// and warning voice.
    /// </summary>
    void SwitchToAimPistol()
    {
        _feetAnim.state.SetAnimation(0, "idle", true);
        _torsoAnim.skeleton.SetSkin("GORDON - Pistol");
        _torsoAnim.state.SetAnimation(0, "aim_1 (2)", false);
        
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_warning_voice", transform.position);
        
        ReportCustomNwAction("AimPistol");
    }
    
    /// <summary>
    /// Pistol attack: aim and stop, track the target while _currentAttackTimer runs out, fire once,
    /// then recover for 0.5 s.
    /// </summary>
    public void BossAttack_FirePistol()
    {
        switch(_currentAttackPhase)
        {
            case 0: 
                SwitchToAimPistol();
                _currentAttackPhase++;
                rigidbody.velocity = Vector3.zero;
            break;
            
            case 1: 
                // _currentAttackTimer is not set in this method, so the aim time is whatever value
                // it holds when phase 1 begins.
                _currentAttackTimer -= Time.deltaTime;
                SwitchToDirection(_targetPlayer, "aim", true);
                if(_currentAttackTimer <= 0.0f)
                {
                    _currentAttackPhase++;
                }
            break;
            
            case 2: 
                // The timer is already at zero or below after phase 1 and keeps falling, so the
                // shot fires on the very next call.
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                    // Retargets the nearest hero just before firing, so the shot can go to a
                    // different player from the one tracked while aiming.
                    FindHero(ETargetMethod.Nearest);
                    
                    SwitchToDirection(_targetPlayer, "aim", true);
                    // Directions share shot animations in pairs: 1 and 7, 2 and 6, 3 and 5. Any
                    // other direction keeps the aim animation.
                    switch((int)spriteAimDirection)
                    {
                        case 1:
                        case 7:
                        _torsoAnim.state.SetAnimation(0, "shoot_1 (1)", false);
                        break;
                        
                        case 2:
                        case 6:
                        _torsoAnim.state.SetAnimation(0, "shoot_1 (2)", false);
                        break;
                        
                        case 3:
                        case 5:
                        _torsoAnim.state.SetAnimation(0, "shoot_1 (3)", false);
                        break;
                    }
                    
                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_pistol", transform.position);
                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_pistol_voice", transform.position);
                    
                    if((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
                    {
                        Bullet temp;
                        temp = GameDirector.BulletPool.RequestObject();
                        temp.transform.position = transform.position;
                        temp.gameObject.SetActive(true);
                        
                        // Values 0 to 5 of the 100 give a 6% crit chance.
                        bool bCrit = UnityEngine.Random.Range(0, 100) < 6;

                        // The integer Random.Range returns -3 to 2, so the spread is a whole
                        // number of degrees, slightly biased to negative.
                        temp.InitBullet(this, 3, bCrit, (int)spriteAimDirection, weaponConfig.BulletConfigIndex, null, UnityEngine.Random.Range(-3, 3));
                    }
                    
                    _currentAttackPhase++;
                    _recoveryTimer = 0.5f;
                }
            break;
            
            case 3:
                _recoveryTimer -= Time.deltaTime;
                if(_recoveryTimer <= 0.0f)
                {
                    SwitchToRunAnim();
                    _currentBossAttackStage = EBossAttackPhase.Movement;
                    // Schedules the next attack 3 to 8 seconds after recovery ends.
                    _timeUntilAttack = UnityEngine.Random.Range(3.0f, 8.0f);
                }
            break;
        }
    }
    
    void SwitchToRunAnim()
    {
        _torsoAnim.state.SetAnimation(0, "run", true);
        _feetAnim.state.SetAnimation(0, "run", true);
        
        ReportCustomNwAction("SwitchRun");
    }
    
    /// <summary>
    /// Single knife strike used both locally and by client replay. It sets a 0.5 s timer that
    /// BossAttack_KnifeSwipe counts down, and UseKnifeAttack fires bullets only on the host or
    /// offline.
    /// </summary>
    void DoKnifeSwipe()
    {
        _torsoAnim.skeleton.SetSkin(activeKnifeSkin);
        _torsoAnim.state.SetAnimation(0, "*slash attack", false);
        _currentAttackTimer = 0.5f;
        UseKnifeAttack();
        
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_swipe", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_voice", transform.position);
    }
    
    public void BossAttack_KnifeSwipe()
    {
        switch(_currentAttackPhase)
        {
            case 0:
                _currentAttackPhase++;
                // The action is reported before the strike so clients run the same DoKnifeSwipe.
                ReportCustomNwAction("KnifeSwipe");
                DoKnifeSwipe();
                break;
            
            case 1: 
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                    _currentAttackPhase++;
                    _currentBossAttackStage = EBossAttackPhase.Movement;
                    // Only the torso goes back to run here, and TAnim sends the same animation
                    // name and loop flag to clients.
                    _torsoAnim.state.SetAnimation(0, "run", true);
                    
                    ReportCustomNwAction("TAnim", "run", true);
                }
            break;
        }
    }
    
    /// <summary>
    /// Runs one step of the running charge and reports the step number, so a client calling it with
    /// the same number shows the same visuals. Timeline: 0.5 s wind-up, charge for up to 2.5 s, 0.5
    /// s strike, 1.5 s recovery, so about 5 s at most.
    /// </summary>
    void RunningChargePhase(int phase)
    {
            switch(phase)
            {
                case 0:
                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_pre_attack", transform.position);
                    
                    _torsoAnim.state.SetAnimation(0, "*slash pause", false);
                    _feetAnim.state.SetAnimation(0, "idle", true);
                    _currentAttackTimer = 0.5f;
                    rigidbody.velocity = Vector3.zero;
                break;
                
                case 1:
                    // He stays invincible from the start of the charge until the recovery step.
                    bInvincible = true;
                    
                    _torsoAnim.state.SetAnimation(0, "*charge", true);
                    _feetAnim.state.SetAnimation(0, "*charge", true);
                    
                    // The charge targets whichever hero is hurting him most.
                    FindHero(ETargetMethod.HurtingMost);
                    
                    _dashEffect = (GameObject)Instantiate(ParticleManager.ParticleLibrary["Gordon_Dash_A"]);
                    _dashEffect.transform.parent = transform;
                    _dashEffect.transform.localPosition = new Vector3(0.0f, 0.0f, 0.76f);
                    
                    _chargeTimer = 2.5f;
                break;
                
                case 2:
                    _torsoAnim.skeleton.SetSkin(activeKnifeSkin);
                    _torsoAnim.state.SetAnimation(0, "*slash attack", false);
                    _currentAttackTimer = 0.5f;
                    
                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_swipe", transform.position);
                    MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_voice", transform.position);
                    
                    UseKnifeAttack();
                    
                    // Removes the effect created in step 1.
                    Destroy(_dashEffect.gameObject);
                break;
                
                case 3:
                    // The recovery sound follows the transform, so it moves with him.
                    MasterAudio.PlaySound3DFollowTransformAndForget("gordon_knife_recovery", transform, 1.0f);
                    
                    _torsoAnim.state.SetAnimation(0, "*recovery", true);
                    _feetAnim.state.SetAnimation(0, "idle", true);
                    _currentAttackTimer = 1.5f;
                    
                    bInvincible = false;
                break;
                
                case 4: _currentBossAttackStage = EBossAttackPhase.Movement;
                        _torsoAnim.state.SetAnimation(0, "run", true);
                break;
            }
            
            ReportCustomNwAction("RunningCharge", phase);
    }
    
    /// <summary>
    /// Only step 0 has visuals; every step number is still reported.
    /// </summary>
    void WhirlwindPhase(int phase)
    {
        switch(phase)
        {
            case 0:     // start
                MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_pre_attack", transform.position);
                
                _torsoAnim.state.SetAnimation(0, "*slash pause", false);
                _feetAnim.state.SetAnimation(0, "idle", true);
                _currentAttackTimer = 0.5f;
            break;
        }
        
        ReportCustomNwAction("Whirlwind", phase);
    }
    
    /// <summary>
    /// This attack moves with transform.Translate rather than velocity, so it needs its own pause
    /// check; ChildMove's pause handling only zeroes velocity.
    /// </summary>
    public void BossAttack_RunningCharge()
    {
        if(GameDirector.GamePaused)
        {
            return;
        }
        
        switch(_currentAttackPhase)
        {
            case 0: _currentAttackPhase++; 
                    RunningChargePhase(0);
            break;
            
            case 1: 
                    _currentAttackTimer -= Time.deltaTime;
                    if(_currentAttackTimer <= 0.0f)
                    {
                        RunningChargePhase(1);
                        _currentAttackPhase++;
                    }
            break;
            
            case 2:
                     Vector3 dir = _targetPlayer.transform.position - transform.position;
                     dir = dir.normalized;
                    
                    // Charges at 2.5 times base speed, halved while frozen, straight at the
                    // target's current position each frame.
                    transform.Translate(dir * Time.deltaTime * config.BaseSpeed * 2.5f * (_bFrozen ? 0.5f : 1.0f));
                    
                    // Depth comes from the feet's lowest screen y. For example, a min y of 2 gives
                    // 2 × 0.05 - 0.05 = 0.05 for z.
                    float oMin = _feetAnim.renderer.bounds.min.y * 0.05f;
                    float newDepth = oMin - 0.05f;
                    transform.position = new Vector3(transform.position.x, transform.position.y, newDepth);
                    
                    _chargeTimer -= Time.deltaTime;
                    
                    // The charge ends when its 2.5 s run out or he gets within 0.64 units of the
                    // target, whichever comes first.
                    if(_chargeTimer <= 0.0f || Vector3.Distance(_targetPlayer.transform.position, transform.position) < 0.64f)
                    {
                        RunningChargePhase(2);
                        _currentAttackPhase++;
                    }
            break;
            
            case 3: 
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                    RunningChargePhase(3);
                    _currentAttackPhase++;
                }
            break;
            
            case 4: 
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                    RunningChargePhase(4);
                    _currentAttackPhase++;
                }
            break;
        }
    }
    
    /// <summary>
    /// The torso plays at double speed during the dash; phase 3 of BossAttack_MultipleKnifeSwipe
    /// sets it back to 1.
    /// </summary>
    void StartDash()
    {
        _torsoAnim.timeScale = 2.0f;

        bInvincible = true;
        
        _torsoAnim.state.SetAnimation(0, "*slash attack", true);
        _feetAnim.state.SetAnimation(0, "*charge", true);
        
        // The dash targets whichever hero is shooting most.
        FindHero(ETargetMethod.ShootingMost);
        
        _chargeTimer = 3.5f;
        _dashEffect = (GameObject)Instantiate(ParticleManager.ParticleLibrary["Gordon_Dash_A"]);
        _dashEffect.transform.parent = transform;
        _dashEffect.transform.localPosition = new Vector3(0.0f, 0.0f, 0.76f);
        
        ReportCustomNwAction("StartDash");
    }
    
    /// <summary>
    /// Plays the closing strike and removes the dash effect. Bullets during the dash come from the
    /// periodic UseKnifeAttack calls in BossAttack_MultipleKnifeSwipe, not from here.
    /// </summary>
    void EndDash()
    {
        _torsoAnim.skeleton.SetSkin(activeKnifeSkin);
        _torsoAnim.state.SetAnimation(0, "*slash attack", false);
        _currentAttackTimer = 0.5f;
        
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_swipe", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_knife_voice", transform.position);
        
        Destroy(_dashEffect.gameObject);
        
        ReportCustomNwAction("EndDash");
    }
    
    /// <summary>
    /// Whirlwind dash: 0.5 s wind-up, a dash of up to 3.5 s swiping about every 0.233 s, then 3.5 s
    /// of recovery before Movement. Over a full dash that is roughly 15 swipes.
    /// </summary>
    public void BossAttack_MultipleKnifeSwipe()
    {
        if(GameDirector.GamePaused)
        {
            return;
        }
        
        switch(_currentAttackPhase)
        {
            case 0:
                _currentAttackPhase++;
                WhirlwindPhase(0);
                break;
            
            case 1: 
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                    _currentAttackPhase++;
                    StartDash();
                }
            break;
            
            case 2:
                     Vector3 dir = _targetPlayer.transform.position - transform.position;
                     dir = dir.normalized;
                    
                    transform.Translate(dir * Time.deltaTime * config.BaseSpeed * 2.5f * (_bFrozen ? 0.5f : 1.0f));
                    
                    float oMin = _feetAnim.renderer.bounds.min.y * 0.05f;
                    float newDepth = oMin - 0.05f;
                    transform.position = new Vector3(transform.position.x, transform.position.y, newDepth);
                    
                    _chargeTimer -= Time.deltaTime;
                    
                    // Doubling the decrement halves the 0.4666 reset: 0.4666 / 2 ≈ 0.233 s between
                    // swipes.
                    _swipeTimer -= (Time.deltaTime * 2.0f);
                    if(_swipeTimer <= 0.0f)
                    {
                        UseKnifeAttack();
                        _swipeTimer = 0.4666f;
                    }
                    
                    if(_chargeTimer <= 0.0f || Vector3.Distance(_targetPlayer.transform.position, transform.position) < 0.64f)
                    {
                        _currentAttackPhase++;
                        EndDash();
                    }
            break;
            
            case 3:
                // Restores the normal animation speed set in StartDash, and invincibility ends on
                // this same call.
                _torsoAnim.timeScale = 1.0f;
                
                MasterAudio.PlaySound3DFollowTransformAndForget("gordon_knife_spin_recovery", transform, 1.0f);
                
                _torsoAnim.state.SetAnimation(0, "*recovery", true);
                _feetAnim.state.SetAnimation(0, "idle", true);

                bInvincible = false;
                // A recovery of 3.5 s, much longer than the running charge's 1.5 s.
                _currentAttackTimer = 3.5f;
                _currentAttackPhase++;
            break;
            
            case 4: 
                _currentAttackTimer -= Time.deltaTime;
                if(_currentAttackTimer <= 0.0f)
                {
                   _currentAttackPhase++;
                
                // Sets the stage to Movement and returns to the run animation, which is also
                // reported to clients.
                _currentBossAttackStage = EBossAttackPhase.Movement;
                SwitchToRunAnim();
                }
            break;
        }
    }
}
