/*
 * Shows a text label that rises at RiseSpeed and hides itself when its timer ends; ActivateCombo
 * uses a longer life, a larger scale and yellow. Hiding rather than destroying lets the same
 * object be shown again.
 */
using UnityEngine;
using System.Collections;

public class ScoreFloater : MonoBehaviour {
	public float RiseSpeed = 1.5f;
	public float Lifetime = 0.8f;
	public float ComboLifetime = 1.5f;
	public float ComboScale = 1.5f;

	private tk2dTextMesh _text;
	private float _timer;

	void Awake() {
		_text = GetComponent<tk2dTextMesh>();
	}

	public void ActivateFloater( string text, Vector3 pos ) {
		Show( text, pos, Lifetime, Vector3.one, Color.white );
	}

	public void ActivateCombo( string text, Vector3 pos ) {
		Show( text, pos, ComboLifetime, Vector3.one * ComboScale, Color.yellow );
	}

	private void Show( string text, Vector3 pos, float lifetime, Vector3 scale, Color colour ) {
		gameObject.SetActive( true );
		if ( GameDirector.MapParentReference != null ) transform.parent = GameDirector.MapParentReference.transform;
		transform.position = pos;
		_text.text = text;
		_text.scale = scale;
		_text.color = colour;
		_text.Commit();
		_timer = lifetime;
	}

	void Update() {
		// A timer at or below zero means idle, so a hidden or never-shown floater does nothing.
		if ( _timer <= 0 ) return;
		_timer -= Time.deltaTime;
		transform.position += new Vector3( 0f, RiseSpeed * Time.deltaTime, 0f );
		if ( _timer <= 0 ) {
			gameObject.SetActive( false );
		}
	}
}
