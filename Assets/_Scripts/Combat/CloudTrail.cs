/*
 * Fades its sprite's alpha as remaining time times FadeSpeed and destroys itself when Lifetime
 * runs out; with 0.8 and 1.25, alpha falls from 1 to 0 exactly at the end.
 */
using UnityEngine;

public class CloudTrail : MonoBehaviour {
	public float Lifetime = 0.8f;
	public float FadeSpeed = 1.25f;

	private float _timer;
	private tk2dBaseSprite _sprite;

	void Start() {
		_timer = Lifetime;
		_sprite = GetComponent<tk2dBaseSprite>();
		if ( GameDirector.MapParentReference != null ) transform.parent = GameDirector.MapParentReference.transform;
	}

	void Update() {
		_timer -= Time.deltaTime;
		if ( _sprite != null ) {
			Color c = _sprite.color;
			c.a = Mathf.Clamp01( _timer * FadeSpeed );
			_sprite.color = c;
		}
		if ( _timer <= 0 ) {
			Destroy( gameObject );
		}
	}
}
