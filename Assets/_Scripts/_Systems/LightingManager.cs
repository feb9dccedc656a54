/*
 * Drives a night overlay material that draws up to 32 lights. In night mode, each frame it moves,
 * updates and fades every LightData, converts its position to a scaled viewport point, and writes
 * position, colour, radius and intensity into numbered shader slots, zeroing the unused ones.
 * Light configs are loaded from Resources and found by name when lights are added through the
 * static AddLightSource, which ignores requests until StartLighting has run. DayMan and NightMan
 * switch the overlay renderer and the per-frame work off or on and record the mode on
 * GameDirector.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightingManager : MonoBehaviour
{
    public static LightingManager Instance;
    public float LightScale = 0.5f;
    public float LightScaleY = 0.5625f;

    public Color[] DayColour;

    private bool _bPerformLighting;
    private Vector3 _lastPosition;
    public Material _nightMaterial;


    /// <summary>
    /// Static, so once StartLighting sets it the flag stays set for later instances too; lights are
    /// ignored until then.
    /// </summary>
    private static bool bInitialised = false;

    private Dictionary<string, LightConfig> _lightConfigs;
    private List<LightData> _lightSources;

    private static GameplayLevelStructure _currentSettings;

    /// <summary>
    /// Replaces any fully transparent black day colour with opaque grey.
    /// </summary>
    private void OnValidate()
    {
        for (int i = 0; i < DayColour.Length; i++)
        {
            if(DayColour[i] == new Color(0f, 0f, 0f, 0f))
            {
                DayColour[i] = new Color(0.2f, 0.2f, 0.2f, 1f);
            }
        }
    }

    void Start()
    {
        Instance = this;
    }

    void Initialise()
    {
        _lightSources = new List<LightData>();
        _lastPosition = transform.position;

        _lightConfigs = new Dictionary<string, LightConfig>();
        // Keys every LightConfig asset under Config/Lighting by its asset name; Dictionary.Add
        // throws if two assets share a name.
        LightConfig[] configs = Resources.LoadAll<LightConfig>("Config/Lighting");

        for(int i = 0;i < configs.Length;i++)
        {
            _lightConfigs.Add(configs[i].name, configs[i]);
        }

        _currentSettings = GameDirector.GameplayMgr.GetStructureForCurrentLevel();
    }

    /// <summary>
    /// Builds the light tables, starts in day mode, and only then allows lights to be added.
    /// </summary>
    public void StartLighting(bool bChooseMode = true)
    {
        Initialise();
        DayMan();
        bInitialised = true;
    }

    /// <summary>
    /// Hides the overlay and stops per-frame light updates; existing lights are kept but not
    /// advanced.
    /// </summary>
    public void DayMan()
    {
        if(_currentSettings == null)
            _currentSettings = GameDirector.GameplayMgr.GetStructureForCurrentLevel();
        
        renderer.enabled = false;
        _bPerformLighting = false;
        GameDirector.DayState = ELightingMode.Day;
    }

    public void NightMan()
    {
        if (_currentSettings == null)
            _currentSettings = GameDirector.GameplayMgr.GetStructureForCurrentLevel();

        RenderSettings.ambientLight = Color.white;
        _bPerformLighting = true;
        renderer.enabled = true;
        GameDirector.DayState = ELightingMode.Night;
        // The level's night colour tints the overlay, and its alpha sets the overlay's opacity.
        _nightMaterial.SetColor("_NightColour", _currentSettings.NightColour);
        _nightMaterial.SetFloat("_OverlayAlpha", _currentSettings.NightColour.a);
    }

    /// <summary>
    /// Forwards to the current Instance, which Start sets.
    /// </summary>
    public static void AddLightSource(Vector3 source, string config, Transform trackTransform = null)
    {
        Instance._AddLightSource(source, config, trackTransform);
    }

    public void _AddLightSource(Vector3 position, string lightName, Transform trackTransform = null)
    {
        if (!bInitialised)
        {
            return;
        }

        LightConfig config = null;

        if (_lightConfigs == null)
        {
            Initialise();
        }

        // Strips every "TF_GFX_" occurrence from the name before lookup; names with no matching
        // config add nothing.
        if (lightName.Contains("TF_GFX_"))
        {
            lightName = lightName.Replace("TF_GFX_", string.Empty);
        }

        if (_lightConfigs.ContainsKey(lightName))
        {
            config = _lightConfigs[lightName];
        }
        if (config != null)
        {
            // Requests beyond 32 live lights are dropped, matching the 32 shader slots.
            if (_lightSources.Count < 32)
            {
                LightData data = new LightData(position, config, trackTransform);
                _lightSources.Add(data);
            }
        }
    }

    void Update()
    {
        if (!bInitialised)
        {
            return;
        }

        if (_currentSettings == null || GameDirector.GamePaused)
        {
            return;
        }

        if (_bPerformLighting)
        {
            // The manager's movement since the last frame, scaled by LightScale and LightScaleY
            // with z zeroed, shifts the lights that are not attached to a transform.
            Vector3 delta = transform.position - _lastPosition;
            _lastPosition = transform.position;

            List<LightData> _lightsToRemove = new List<LightData>();

            int lightsBefore = _lightSources.Count;

            delta.Scale(new Vector3(LightScale, LightScaleY, 0f));

            _nightMaterial.SetColor("_NightColour", _currentSettings.NightColour);
            _nightMaterial.SetFloat("_OverlayAlpha", _currentSettings.NightColour.a);
           
            for (int i = 0; i < 32; i++)
            {
                if (i < _lightSources.Count)
                {
                    _lightSources[i].Update(delta);

                    Vector3 pos = _lightSources[i].Position;
                    // Centres the viewport point, scales it, then re-centres it: viewport x 0.9
                    // becomes 0.4, then 0.2 with LightScale 0.5, then 0.7.
                    pos = GameDirector.GameCamera.camera.WorldToViewportPoint(pos);
                    pos.x -= 0.5f;
                    pos.y -= 0.5f;

                    pos.x *= LightScale;
                    pos.y *= LightScaleY;

                    pos.x += 0.5f;
                    pos.y += 0.5f;

                    _nightMaterial.SetVector("_Points" + i.ToString(), pos);
                    _nightMaterial.SetVector("_Colours" + i.ToString(), _lightSources[i].LightColour);
                    _nightMaterial.SetVector("_Parameters" + i.ToString(), new Vector2(_lightSources[i].Radius, _lightSources[i].CurrentIntensity));

                    // Fading happens after the slot is written, so the shader sees this frame's
                    // intensity before it drops.
                    _lightSources[i].Fade(Time.deltaTime);

                    // Removal is deferred until after the loop so indices stay valid while slots
                    // are written.
                    if (_lightSources[i].Radius <= 0f)
                    {
                        _lightsToRemove.Add(_lightSources[i]);
                    }
                }
                else
                {
                    _nightMaterial.SetVector("_Points" + i.ToString(), Vector3.zero);
                    _nightMaterial.SetVector("_Parameters" + i.ToString(), Vector2.zero);
                }
            }

            if (_lightsToRemove.Count > 0)
            {
                for (int i = 0; i < _lightsToRemove.Count; i++)
                {
                    _lightSources.Remove(_lightsToRemove[i]);
                }
            }

            // When the last light goes, every slot is cleared at once.
            if (lightsBefore > 0 && _lightSources.Count == 0)
            {
                BindInTheDarkness();
            }

            _lightsToRemove = null;

        }

    }

    /// <summary>
    /// Zeroes the position and parameters of all 32 slots; the colours are left as they were.
    /// </summary>
    void BindInTheDarkness()
    {
        for (int i = 0; i < 32; i++)
        {
            _nightMaterial.SetVector("_Points" + i.ToString(), new Vector3(0, 0, 0));
            _nightMaterial.SetVector("_Parameters" + i.ToString(), new Vector2(0f, 0f));
        }
    }
    

}
