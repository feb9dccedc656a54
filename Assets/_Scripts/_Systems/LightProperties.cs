/*
 * Holds the tuning for one kind of light as an asset (LightConfig) and the live state of a placed
 * light (LightData). LightData copies the config's radius, intensity and timings, grows its radius
 * from zero to the config radius, and then shrinks the radius and fades the intensity unless the
 * config is permanent. LightingManager looks configs up by asset name and drops a LightData once
 * its radius reaches zero.
 */
using UnityEngine;

public class LightConfig : ScriptableObject
{
    [HideInInspector]
    public string ReferenceName;

    public bool PermanentLight;
    public Color LightColour;
    public bool Flicker;
    public float FlickerAmount;

    [Range(0f, 0.6f)]
    public float Radius = 0.1f;

    [Range(0.4f, 1.5f)]
    public float Feather = 1.2f;

    public float Intensity;

    public float DilationRate = 2f;

    public float GrowthTime = 0.2f;

    public float ShrinkTime = 0.4f;

    private void OnValidate()
    {
        // Keeps ReferenceName equal to the asset name whenever the asset is edited.
        ReferenceName = name;
    }
}

public class LightData
{
    public Vector3 Position
    {
        get { return _position; }
        set { _position = value; }
    }

    public float DilationRate
    {
        get { return _dilationRate; }
        set { _dilationRate = value; }
    }

    public float CurrentIntensity
    {
        get { return _currentPower; }
    }

    public float Radius
    {
        get { return _radius; }
    }

    public float BaseIntensity
    {
        get { return _basePower; }
    }

    public Color LightColour
    {
        get { return _config.LightColour; }
    }

    private Vector3 _position;
    private float _currentPower;
    private float _basePower;

    private Color _lightColour;
    private float _radius;
    private float _shape;

    private Transform _transformAttach;

    private bool _bGrowing;

    private float _growthTick;
    private float _shrinkTick;

    private LightConfig _config;

    private float _dilationRate = 1.9f;


    public LightData(Vector3 position, LightConfig config, Transform transformAttach = null)
    {
        _position = position;
        _shape = config.Feather;
        _radius = config.Radius;
        _config = config;
        _bGrowing = true;
        _transformAttach = transformAttach;
        _lightColour = config.LightColour;

        // Sets growth and shrink speeds in radius units per second. Radius 0.1 with GrowthTime 0.2
        // grows at 0.5 per second, reaching full size in 0.2 seconds, and ShrinkTime 0.4 shrinks
        // at 0.25 per second. A zero time gives an infinite tick, so that change completes in one
        // frame.
        _growthTick = _radius / config.GrowthTime;
        _shrinkTick = _radius / config.ShrinkTime;

        // Free lights start at zero radius and grow. Lights attached to a transform start at full
        // radius, so their next Update only clamps the radius and switches them to shrinking.
        _radius = 0f;
        _basePower = config.Intensity;
        _currentPower = _basePower;
        _dilationRate = config.DilationRate;

        if (transformAttach != null)
        {
            _radius = config.Radius;
        }
    }
    /// <summary>
    /// Update position by delta amount.
    /// </summary>
    /// <param name="delta"></param>
    public void Update(Vector3 delta)
    {
        // A light follows its transform while that object is active in the hierarchy. Otherwise it
        // is moved by the delta passed in, with x shifted opposite to the delta and y by 0.8 of
        // it.
        if (_transformAttach != null && _transformAttach.gameObject.activeInHierarchy)
        {
            _position = _transformAttach.position;
        }
        else
        {
            _position.x -= delta.x;
            _position.y += delta.y * 0.8f;
        }

        _position.z = 0f;

        if (_bGrowing)
        {
            _radius += _growthTick * Time.deltaTime;
            if (_radius >= _config.Radius)
            {
                _radius = _config.Radius;
                _bGrowing = false;
            }

        }
        else
        {
            // Permanent lights stay at full radius; others shrink and clamp at zero, which is the
            // point where LightingManager removes them.
            if (!_config.PermanentLight)
            {
                _radius -= _shrinkTick * Time.deltaTime;
                if (_radius <= 0f)
                {
                    _radius = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Fades the desired light.
    /// </summary>
    /// <param name="timeDilation">Time.deltaTime for fade effect.</param>
    public void Fade(float timeDilation)
    {
        // Lowers intensity by timeDilation times the dilation rate, with no lower bound; permanent
        // lights keep their base intensity.
        if (!_config.PermanentLight)
        {
            _currentPower -= timeDilation * _dilationRate;
        }
    }

}
