/*
 * Keeps this object at a named Spine bone of an animation and faces it along one of eight
 * directions. InitialiseTracking caches the owner, the direction and the bone, trying the name
 * without trailing underscores if the first lookup fails. UpdateTracking then sets position,
 * depth, rotation and mirroring. Both do nothing until an animation is given.
 */
using UnityEngine;

public class TieObjectToBone : MonoBehaviour {
	public float ReloadTilt = 45f;
	public float DepthOffset = 0.01f;

	private SkeletonAnimation _anim;
	private Spine.Bone _bone;
	private string _boneName;
	private int _direction = 2;
	private bool _bReloading;

	public void InitialiseTracking( SkeletonAnimation anim, string boneName, int dir, bool aiming ) {
		if ( anim == null ) return;
		_anim = anim;
		_direction = dir % 8;
		if ( _boneName != boneName || _bone == null ) {
			_boneName = boneName;
			_bone = null;
			if ( anim.skeleton != null ) {
				_bone = anim.skeleton.FindBone( boneName );
				if ( _bone == null ) _bone = anim.skeleton.FindBone( boneName.TrimEnd( '_' ) );
			}
		}
		UpdateTracking();
	}

	public void UpdateTracking() {
		if ( _anim == null ) return;
		Transform owner = _anim.transform;
		Vector3 pos = owner.position;
		if ( _bone != null ) {
			pos.x += _bone.worldX * owner.localScale.x;
			pos.y += _bone.worldY * owner.localScale.y;
		}
		bool bBehind = ( _direction == 0 || _direction == 1 || _direction == 7 );
		pos.z += bBehind ? DepthOffset : -DepthOffset;
		transform.position = pos;

		bool bFlipped = _direction > 4;
		// Direction 2 gives 0 degrees and direction 0 gives 90; direction 6 gives -180, then -360
		// once flipped. Reloading then adds or subtracts ReloadTilt.
		float angle = 90f - 45f * _direction;
		if ( bFlipped ) angle -= 180f;
		if ( _bReloading ) angle += bFlipped ? -ReloadTilt : ReloadTilt;
		transform.rotation = Quaternion.Euler( 0f, 0f, angle );
		Vector3 scale = transform.localScale;
		scale.x = Mathf.Abs( scale.x ) * ( bFlipped ? -1 : 1 );
		transform.localScale = scale;
	}

	public void SetReloading() {
		_bReloading = true;
		UpdateTracking();
	}

	public void StopReloading() {
		_bReloading = false;
		UpdateTracking();
	}
}
