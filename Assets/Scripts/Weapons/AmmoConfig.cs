using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Configuration file for an individual munition
/// Vital for detecting impact, effects, etc
/// </summary>
public class AmmoConfig
{
	/// <summary>
	/// Written first in the comma-separated export with no escaping, so it must not contain a
	/// comma; one would shift every later field on import.
	/// </summary>
	public string BulletName;
	public int Damage;
	public float Range;
	public float Lifetime;
	public float Speed;
	public EAmmoSprite AmmoSprite;
	public EAmmoType AmmoType;
	public float EffectDuration;
	public float EffectScalar;
	public float PlayerDamageScalar;
	public float EnemyKnockbackStrength;
	public float PlayerKnockbackStrength;
	
	/// <summary>
	/// Not part of ExportAmmo, so an import leaves it untouched and a copy gets 0.
	/// </summary>
	public float MeleeDamageBonus;

	// AoE only if "Area of Effect"
	public EDestroyedEffect DestroyedEffect; // If set, this spawns an AoE or a weak (ie rock splits up)
	public EAmmoBehaviour AmmoBehaviour;
	public EAmmoBehaviour SecondaryAmmoBehaviour;
	public float Mass;
	public bool ApplyGravity;

	public float ExplosionRadius;
	public float InnerRadius;
	public float MaximumDamage;
	public float MinimumDamage;

	public bool bCanDamagePlayer;

	// Yes, I'm just adding extra fields for effects because a stupid new system is in my way
	// and I don't think I can rework the new system in time for the release.
	public string ExplosionParticleEffect;
	public int ExplosionParticleIndex;
	
	/// <summary>
	/// ExplosionSound and ExplosionSoundIndex are not exported either; a copy starts with null and
	/// 0.
	/// </summary>
	public string ExplosionSound;
	public int ExplosionSoundIndex;
	
	public int ExplosionThrownSoundIndex;
	public string ExplosionThrownSound;

	public int ExplosionFlightSoundIndex;
	public string ExplosionFlightSound;

	public int ExplosionActivateSoundIndex;
	public string ExplosionActivateSound;
	public bool ActivateOnGroundImpact;
	public EDetonationType ExplosionActivationMethod;

	public bool ExplosionAfterEffect;
	public EAmmoType ExplosionAfterEffectElement;
	public float ExplosionAfterEffectTimer;
	
	/* DAMAGE OVER TIME */
	public float DOTTickDuration;
	public int DOTTickCount;
	public float DOTDamagePerTick;
	public bool DOTIncreasePerTick; // Switch this var to enable Damage Per Tick Scaling
	public float DOTIncreaseScalar;
	
	/* BEAM WEAPONS */
	public float BeamMaxLength;
	public int BeamTargetMax = 5; // NOT SAVED
	public float BeamDamagePerSecond;
	public string BeamSpriteAnimation;
	public float BeamOriginOffset;
	public bool BeamAdjustableLength; // Beam can zip down if blocked?
	
	// This also modifies Ammo behaviour! IF ALWAYS ACTIVE, AMMOBEHAVIOUR GOES DOWN THE STEP
	public bool BeamAlwaysActive; // This is used for walls etc (ie No knockback)
	
	/* SEEKING MISSILES */
	public int SeekingFlightSoundIndex;
	public string SeekingFlightSound;
	public float SeekingTurnSpeed;
	public bool CanBeShotDown;


	/// <summary>
	/// These defaults apply only here; the copy constructor does not chain to this one, so anything
	/// it does not import stays at the type default.
	/// </summary>
	public AmmoConfig()
	{ // Default Values
		BulletName = "New Munition";
		Damage = 12;
		Range = 50f;
		Lifetime = 2.5f;
		Speed = 100f;
		AmmoSprite = EAmmoSprite.Bullet;
		DestroyedEffect = EDestroyedEffect.None;
		AmmoBehaviour = EAmmoBehaviour.None;
		ExplosionRadius = 50f;
		InnerRadius = 10;
		MaximumDamage = 150;
		MinimumDamage = 25;
	}

	/// <summary>
	/// Copy another preset. Just a wrapper function.
	/// </summary>
	/// <param name="parent">Parent.</param>
	public AmmoConfig(AmmoConfig parent) {
		// Round-trips through the CSV string, so only exported fields carry over; the name then
		// gains a suffix, e.g. "New Munition" becomes "New Munition Copy".
		ImportAmmo(parent.ExportAmmo());
		BulletName += " Copy";
	}

	/// <summary>
	/// Checks both behaviour slots; passing None is true whenever either slot is empty.
	/// </summary>
	public bool ContainsBehaviour(EAmmoBehaviour beh) {
		return AmmoBehaviour == beh || SecondaryAmmoBehaviour == beh;
	}

	/// <summary>
	/// Clears every slot holding beh, so both are reset when both match.
	/// </summary>
	public void RemoveBehaviour(EAmmoBehaviour beh) {
		if(AmmoBehaviour == beh) {
			AmmoBehaviour = EAmmoBehaviour.None;
		}
		if(SecondaryAmmoBehaviour == beh) {
			SecondaryAmmoBehaviour = EAmmoBehaviour.None;
		}
	}

	/// <summary>
	/// Decided by DestroyedEffect alone; ExplosionRadius and the damage range are not consulted.
	/// </summary>
	public bool IsExplosion { get { return DestroyedEffect != EDestroyedEffect.None; } }

	/// <summary>
	/// Exports to CSV format. Use ammoConfig.txt as a reference as to position of variables
	/// If you need any more variables, feel free to add them to the end and just update the
	/// AmmoEditor.cs, etc
	/// </summary>
	/// <returns>The ammo.</returns>
	public string ExportAmmo() {
		// Field order is the file format: ImportAmmo reads by position, so new fields go only at
		// the end and both methods change together. Null strings are written as empty text.
		string config = BulletName; // 0
		config += "," + Damage; // 1
		config += "," + Range.ToString(CultureInfo.InvariantCulture); // 2
		config += "," + Lifetime.ToString(CultureInfo.InvariantCulture); // 3
		config += "," + Speed.ToString(CultureInfo.InvariantCulture); // 4
		config += "," + (int)AmmoSprite; // 5
		config += "," + EnemyKnockbackStrength.ToString(CultureInfo.InvariantCulture); // 6
		config += "," + PlayerKnockbackStrength.ToString(CultureInfo.InvariantCulture); // 7
		config += "," + (int)DestroyedEffect; // 8
		config += "," + (int)AmmoBehaviour; // 9
		config += "," + Mass.ToString(CultureInfo.InvariantCulture); // 10
		// bool.ToString writes True or False, which bool.Parse reads back regardless of case.
		config += "," + ApplyGravity; // 11
		config += "," + ExplosionRadius.ToString(CultureInfo.InvariantCulture); // 12
		config += "," + InnerRadius.ToString(CultureInfo.InvariantCulture); // 13
		config += "," + MaximumDamage.ToString(CultureInfo.InvariantCulture); // 14
		config += "," + MinimumDamage.ToString(CultureInfo.InvariantCulture); // 15
		// EDITED V1
		config += "," + DOTTickDuration.ToString(CultureInfo.InvariantCulture); // 16
		config += "," + DOTTickCount; // 17
		config += "," + DOTDamagePerTick.ToString(CultureInfo.InvariantCulture); // 18
		config += "," + DOTIncreasePerTick; // 19
		config += "," + DOTIncreaseScalar.ToString(CultureInfo.InvariantCulture); // 20
		config += "," + (int)SecondaryAmmoBehaviour; // 21
		// EDITED V2
		config += "," + bCanDamagePlayer; // 22
		config += "," + PlayerDamageScalar.ToString(CultureInfo.InvariantCulture); // 23
		// EDITED V3
		config += "," + (int)AmmoType; // 24
		// EDITED V4
		config += "," + BeamMaxLength.ToString(CultureInfo.InvariantCulture); // 25
		config += "," + BeamDamagePerSecond.ToString(CultureInfo.InvariantCulture); // 26
		config += "," + BeamOriginOffset.ToString(CultureInfo.InvariantCulture); // 27
		config += "," + BeamAdjustableLength; // 28
		config += "," + BeamAlwaysActive; // 29

		// V5
		config += "," + ExplosionParticleIndex; // 30
		config += "," + ExplosionParticleEffect; // 31

		// V6
		config += "," + ExplosionThrownSoundIndex; // 32
		config += "," + ExplosionThrownSound; // 33

		// V7
		config += "," + ExplosionFlightSoundIndex; // 34
		config += "," + ExplosionFlightSound; // 35

		// V8
		config += "," + ExplosionActivateSoundIndex; // 36
		config += "," + ExplosionActivateSound; // 37
		config += "," + (int)ExplosionActivationMethod; // 38

		// V9
		config += "," + ExplosionAfterEffect; // 39
		// From here on the index comments stop; these continue at 40 to 47 and must match the
		// positions read in ImportAmmo.
		config += "," + (int)ExplosionAfterEffectElement;
		config += "," + ExplosionAfterEffectTimer.ToString(CultureInfo.InvariantCulture);

		config += "," + EffectDuration.ToString(CultureInfo.InvariantCulture);
		config += "," + EffectScalar.ToString(CultureInfo.InvariantCulture);

		config += "," + SeekingFlightSoundIndex;
		config += "," + SeekingFlightSound;
		config += "," + SeekingTurnSpeed.ToString(CultureInfo.InvariantCulture);

		config += "," + CanBeShotDown;


		return config;
	}

	/// <summary>
	/// Reversed from ExportAmmo()
	/// Important: Just have the 'if' case take priority as it's the latest configuration
	/// </summary>
	/// <param name="inputData">Input data.</param>
	public void ImportAmmo(string inputData) {
		// Split has no quoting, so a comma inside any string field misaligns all later indices.
		// Indices 0 to 41 are required; a shorter string throws IndexOutOfRangeException.
		string[] data = inputData.Split(',');
		BulletName = data[0];
		// Integers and enums parse with the current culture while floats use the invariant one;
		// enum values are cast without range checks.
		Damage = int.Parse(data[1]);
		Range = float.Parse(data[2], CultureInfo.InvariantCulture);
		Lifetime = float.Parse(data[3], CultureInfo.InvariantCulture);
		Speed = float.Parse(data[4], CultureInfo.InvariantCulture);
		AmmoSprite = (EAmmoSprite)(int.Parse(data[5]));
		EnemyKnockbackStrength = float.Parse(data[6], CultureInfo.InvariantCulture);
		PlayerKnockbackStrength = float.Parse(data[7], CultureInfo.InvariantCulture);
		DestroyedEffect = (EDestroyedEffect)(int.Parse(data[8]));
		AmmoBehaviour = (EAmmoBehaviour)(int.Parse(data[9]));
		Mass = float.Parse(data[10], CultureInfo.InvariantCulture);
		ApplyGravity = bool.Parse(data[11]);
		ExplosionRadius = float.Parse(data[12], CultureInfo.InvariantCulture);
		InnerRadius = float.Parse(data[13], CultureInfo.InvariantCulture);
		MaximumDamage = float.Parse(data[14], CultureInfo.InvariantCulture);
		MinimumDamage = float.Parse(data[15], CultureInfo.InvariantCulture);
		// EDIT V1
		DOTTickDuration = float.Parse(data[16], CultureInfo.InvariantCulture);
		DOTTickCount = int.Parse(data[17]);
		DOTDamagePerTick = float.Parse(data[18], CultureInfo.InvariantCulture);
		DOTIncreasePerTick = bool.Parse(data[19]);
		DOTIncreaseScalar = float.Parse(data[20], CultureInfo.InvariantCulture);
		SecondaryAmmoBehaviour = (EAmmoBehaviour)(int.Parse(data[21]));
		// EDITv2
		bCanDamagePlayer = bool.Parse (data[22]);
		PlayerDamageScalar = float.Parse(data[23], CultureInfo.InvariantCulture);
		// EDITv3
		AmmoType = (EAmmoType)(int.Parse(data[24]));
		// V4
		BeamMaxLength = float.Parse(data[25], CultureInfo.InvariantCulture);
		BeamDamagePerSecond = float.Parse(data[26], CultureInfo.InvariantCulture);
		BeamOriginOffset = float.Parse(data[27], CultureInfo.InvariantCulture);
		BeamAdjustableLength = bool.Parse(data[28]);
		BeamAlwaysActive = bool.Parse(data[29]);

		// V5
		ExplosionParticleIndex = int.Parse(data[30]);
		// A null string exported as empty comes back as an empty string, not null.
		ExplosionParticleEffect = data[31];

		// V6
		ExplosionThrownSoundIndex = int.Parse(data[32]);
		ExplosionThrownSound = data[33];

		// V7
		ExplosionFlightSoundIndex = int.Parse(data[34]);
		ExplosionFlightSound = data[35];

		// V8
		ExplosionActivateSoundIndex = int.Parse(data[36]);
		ExplosionActivateSound = data[37];
		ExplosionActivationMethod = (EDetonationType)(int.Parse (data[38]));
		
		// V9
		ExplosionAfterEffect = bool.Parse (data[39]);
		ExplosionAfterEffectElement = (EAmmoType)(int.Parse(data[40]));
		ExplosionAfterEffectTimer = float.Parse(data[41], CultureInfo.InvariantCulture);

		// Later fields are optional so strings saved before they existed still load; when absent
		// the fields keep whatever value they already had.
		if(data.Length > 42) {
			EffectDuration = float.Parse(data[42], CultureInfo.InvariantCulture);
			EffectScalar = float.Parse(data[43], CultureInfo.InvariantCulture);
		}

		if(data.Length > 45) {
			SeekingFlightSoundIndex = int.Parse(data[44]);
			SeekingFlightSound = data[45];
			SeekingTurnSpeed = float.Parse(data[46], CultureInfo.InvariantCulture);
		}

		if(data.Length > 47) {
			CanBeShotDown = bool.Parse(data[47]);
		}
	}
}
