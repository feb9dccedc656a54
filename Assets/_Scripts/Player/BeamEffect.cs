/*
 * Stretches this object between an origin and a target pawn until its duration ends or the target
 * is gone, then destroys it. SetupBeam follows a moving origin transform, falling back to the
 * damage position; SetupGhostBeam uses a fixed point.
 */
using UnityEngine;

public class BeamEffect : MonoBehaviour {
	public float Duration = 0.3f;

	private Transform _origin;
	private Vector3 _originPos;
	private GamePawn _target;
	private float _timer;

	public void SetupBeam( Transform origin, GamePawn target, DamageData damageData ) {
		_origin = origin;
		_originPos = ( origin != null ) ? origin.position : damageData.DamagePosition;
		Setup( target, Duration );
	}

	public void SetupGhostBeam( Vector3 origin, GamePawn target, float duration ) {
		_origin = null;
		_originPos = origin;
		Setup( target, duration );
	}

	private void Setup( GamePawn target, float duration ) {
		_target = target;
		_timer = duration;
		if ( GameDirector.MapParentReference != null ) transform.parent = GameDirector.MapParentReference.transform;
		UpdateBeam();
	}

	void Update() {
		_timer -= Time.deltaTime;
		if ( _timer <= 0 || _target == null ) {
			Destroy( gameObject );
			return;
		}
		UpdateBeam();
	}

	private void UpdateBeam() {
		if ( _origin != null ) _originPos = _origin.position;
		Vector3 end = ( _target != null ) ? _target.transform.position : _originPos;
		Vector3 dir = end - _originPos;
		dir.z = 0;
		// Origin (0,0) and target (3,4) place it at (1.5,2), rotate it about 53 degrees and scale
		// x to 5.
		transform.position = ( _originPos + end ) * 0.5f;
		transform.rotation = Quaternion.Euler( 0f, 0f, Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg );
		transform.localScale = new Vector3( dir.magnitude, 1f, 1f );
	}
}
