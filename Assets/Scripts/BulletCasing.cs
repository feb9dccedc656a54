/*
 * Animates an ejected casing: Reset positions it and calls Init, which sets a random sideways
 * speed, a floor height, and timed sound and deactivation. Update applies gravity and spin,
 * bounces once on the floor, then stops at the second landing.
 */
using UnityEngine;

public class BulletCasing : MonoBehaviour {

	private Vector3 _velocity;
	private float _lifeTime;
	private Vector3 _pos;
	private float Speed;
	private float _heightPos;
	private bool bDead;
	private bool bCanBounce;
	
	void Init ()
	{
		// The integer overload is used, so x speed is a whole number from -5 to 4.
		_velocity = new Vector3(UnityEngine.Random.Range(-5, 5), 0, 0);
		_pos = transform.position;
		Invoke("HitFloor", 0.25f);
		Speed = 1;
		bDead = false;
		_lifeTime = 0;
		Invoke("Terminate", 3.4f);
		bCanBounce = true;
		// The floor sits 0.2 to 0.4 below the spawn point.
		_heightPos = transform.position.y - 0.3f - UnityEngine.Random.Range(-0.1f, 0.1f);
		transform.parent = GameDirector.MapParentReference.transform;
	}

    public void Reset(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        Init();
    }
	
	void HitFloor()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("casing_hit_floor", transform.position);
	}

	void ToCasing()
	{

	}
	
	void Terminate()
	{
		transform.Translate(0, 0, 0.02f);
		this.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {

		if(bDead)
		{
			return;
		}

		_velocity.y -= 8 * Time.deltaTime * Speed;

		if(_pos.y == _heightPos && !bCanBounce)
		{
			return;
		}

		_pos += _velocity * Time.deltaTime;


		if(_pos.y <= _heightPos)
		{
			_pos.y = _heightPos;
			if(bCanBounce)
			{
				// The single bounce keeps a tenth of the sideways speed.
				_velocity.y = 0.9f;
				_velocity.x *= 0.1f;
				bCanBounce = false;
				HitFloor();
			}
			else
			{
                bDead = true;
			}
			_pos += _velocity * Time.deltaTime;
		}

		transform.position = _pos;
		// Spins 1440 degrees per second around its own centre.
		transform.RotateAround(transform.position, Vector3.forward, 360 * Time.deltaTime * 4);

    }
}
