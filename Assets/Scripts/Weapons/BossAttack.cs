using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;
using System.Linq;

public class BossPhase
{
	public bool PhaseEditActive = false;
	public string PhaseReferenceName;
	public int PhaseIndex = 0;
	public EBossPhaseTrigger PhaseTrigger;
	public float IntroTransitionTimer;
	public int PhaseIntroIndex;
	public string PhaseIntroAnimation;
	
	public float TriggerValue; // Percent
	public float NewArmourRating = 0;
	public float NewMaxSpeed = 0; // How close to a target, he/she/it will attempt to get. Used for boss movement to 
								// to player position
	public float NewAcceleration = 0;
	public float NewMass;
	
	public List<BossAttack> BossAttacks;
	
	public BossPhase() {
		BossAttacks = new List<BossAttack>();
	}

	public List<string> ExportBossPhase() {
		List<string> phases = new List<string>();
		phases.Add("<" + PhaseReferenceName + ">");
		phases.Add("phaseindex=" + PhaseIndex);
		phases.Add("phasetrigger=" + (int)PhaseTrigger);
		phases.Add("triggervalue=" + TriggerValue.ToString(CultureInfo.InvariantCulture));
		phases.Add("armour=" + NewArmourRating.ToString(CultureInfo.InvariantCulture));
		phases.Add("maxspeed=" + NewMaxSpeed.ToString(CultureInfo.InvariantCulture));
		phases.Add("accl=" + NewAcceleration.ToString(CultureInfo.InvariantCulture));
		phases.Add("mass=" + NewMass.ToString(CultureInfo.InvariantCulture));

		for(int i = 0; i < BossAttacks.Count; i++) {
			phases.Add("@ATTACK " + BossAttacks[i].ExportConfig());
		}

		return phases;
	}

	/// <summary>
	/// Expects the ExportConfig order: name, cooldown, recovery time, trigger as an integer.
	/// </summary>
	public void AddBossAttack(string[] attackParams) {
		BossAttacks.Add(new BossAttack() {
			AttackReferenceName = attackParams[0],
			Cooldown = float.Parse(attackParams[1], CultureInfo.InvariantCulture),
			RecoveryTime = float.Parse (attackParams[2], CultureInfo.InvariantCulture),
			AttackTrigger = (EAttackTrigger)(int.Parse (attackParams[3]))
		} );
	}
}
public class BossAttackSequence {
	public struct SequenceData {
		int SequenceIndex; // What object (ie locus A) to spawn? (ie Locus A is 0)
		float LocalTimestamp; // Time at which to spawn separate to the overall sequence (ie Delay between shot A and B?)
		float GlobalTimestamp; // Time at which to spawn relevant to all active sequences. Any negative forces this sequence execute immediately

		float Duration; // Float.MaxValue to last forever
		bool CanDamage;

		int DamageAmount;
	}

	float _elapsedTime;

	public delegate void __internal_onSequenceCompleted();
	__internal_onSequenceCompleted OnSequenceCompleted;

	List<SequenceData> _attackSequences;
	SequenceData _activeSequence;
	int _activeSequenceID;

	public BossAttackSequence() {

	}

	public void InitAttackSequence(__internal_onSequenceCompleted callback) {
		this.OnSequenceCompleted = callback;
	}

	void UpdateSequence(float dt) {
		_elapsedTime += dt;

	}

	/// <summary>
	/// Advances before reading; reaching the count fires OnSequenceCompleted, which must have been
	/// set through InitAttackSequence.
	/// </summary>
	bool NextSequence() {
		_activeSequenceID++;
		if(_activeSequenceID == _attackSequences.Count) {
			OnSequenceCompleted();
			return false;
		}

		_activeSequence = _attackSequences[_activeSequenceID];
		return true;
	}
}

/// <summary>
/// This class is straight up misc stuff related to boss attacks, highlighting an attack phase, etc
/// </summary>
public class BossAttack
{
	public string 				AttackReferenceName;

	public float 				Cooldown; // Cooldown should be extended during an attack phase. If cooldown has timed out, an attack cannot be called even during an attack phase
	public float 				RecoveryTime; // If boss does roar from (example), roar attack will linger allowing player to recover briefly if they get caught at the wrong time
	public EAttackTrigger		AttackTrigger;


	// Here's a full list of examples...
	public EAttackType			AttackType;


	// ... So the fields required vary immensely. For now, just add which references you need.
	public float				DamageRadius;
	public float				TriggerRadius;


	float _internalCooldown;
	
	public BossAttack() { }
	/// <summary>
	/// Exact comparison works because ProceedCooldown clamps to 0. Example: Cooldown 1.5 with three
	/// 0.5 ticks lands on 0 and the attack is usable.
	/// </summary>
	public bool CanUseAttack { get { return _internalCooldown == 0f; } }

	public string ExportConfig() {
		string config = string.Empty;
		config = AttackReferenceName;
		config += "," + Cooldown.ToString(CultureInfo.InvariantCulture);
		config += "," + RecoveryTime.ToString(CultureInfo.InvariantCulture);
		config += "," + (int)AttackTrigger;

		return config;
	}

	/// <summary>
	/// Mirror of ExportConfig, reading the same four positions.
	/// </summary>
	public void ImportConfig(string config) {
		string[] data = config.Split(',');
		AttackReferenceName = data[0];
		Cooldown = float.Parse(data[1], CultureInfo.InvariantCulture);
		RecoveryTime = float.Parse(data[2], CultureInfo.InvariantCulture);
		AttackTrigger = (EAttackTrigger)(int.Parse(data[3]));
		Debug.Log("Attack Trigger: " + AttackTrigger);
	}

	public void StartCooldown() {
		_internalCooldown = Cooldown;
	}

	/// <summary>
	/// Only ticks while positive; any overshoot is clamped to exactly 0.
	/// </summary>
	public void ProceedCooldown(float dt) {
		if(_internalCooldown > 0f) {
			_internalCooldown -= dt;
			if(_internalCooldown <= 0f) {
				_internalCooldown = 0.0f;
			}
		}
	}
}
