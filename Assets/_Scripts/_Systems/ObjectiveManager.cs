using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks active objectives and the remaining count, and plays the completion banner.
/// </summary>
public class ObjectiveManager : MonoBehaviour {
	public static ObjectiveManager instance;
	
	private List<Objective> _activeObjectiveList;
	private List<Objective> _completedObjectives;
	
	private tk2dTextMesh _objectiveSlam;
	
	private int _objRemaining;
	private GameObject _lastObjectiveDestroyed;
	
	public Dictionary<string, int> ObjectiveTally { get; private set; }
	
	/// <summary>
	/// The last objective destroyed.
	/// </summary>
	public GameObject LastObjectiveDestroyed {
		get { return _lastObjectiveDestroyed; }
		set { _lastObjectiveDestroyed = value; }
	}
	
	/// <summary>
	/// The number of objectives still remaining.
	/// </summary>
	public int ObjectivesRemaining {
		get { return _objRemaining; }
	}
	
	/// <summary>
	/// Returns true if there are no Objectives left.
	/// </summary>
	public bool ObjectivesComplete {
		get { return _objRemaining == 0; }
	}
	
	void Start () 
	{
		// Reset runs before the banner lookup. Start fails if no "objSlam" object with a
		// tk2dTextMesh exists.
		Reset();
		
		_objectiveSlam = GameObject.Find("objSlam").GetComponent<tk2dTextMesh>();

        instance = this;
	}

    //This sets up an empty dictionary to keep track of the amount of objectives across the map.  This prevents objectives carrying across from one stage to another
    public void PrepareForNewMap()
    {
        if (ObjectiveTally != null)
        {
            ObjectiveTally.Clear();
        }
        else
        {
            ObjectiveTally = new Dictionary<string, int>();
        }

        // These are the only keys. AddObjective with any other key throws, and it also throws if
        // this has not run yet.
        ObjectiveTally.Add("SetupChopper", 0);
        ObjectiveTally.Add("SetupRadioTower", 0);
        ObjectiveTally.Add("SetupSpawnHut", 0);
        ObjectiveTally.Add("SetupIntel", 0);
        ObjectiveTally.Add("SetupHostages", 0);

        _objRemaining = 0;
    }

	
	/// <summary>
	/// Gets rid of all objectives currently on the field, and resets the counter.
	/// </summary>
	public void Reset()
	{
		_activeObjectiveList = new List<Objective>();
		_completedObjectives = new List<Objective>();
		
		GameDirector.ObjectiveManager = this;
		
		// Create Starter Objective
		CreateNewObjective(EObjectiveType.TargetBuilding, _objRemaining);

        // Chopper objectives are single so we don't need to be updating like crazy here
        if (GameDirector.instance != null && CentralHQ.WorldStage != EWorldStage.StageBoss)
        {
            GameDirector.instance.SetObjectiveCount(_objRemaining);
            GameDirector.instance.ResetObjLabel();
        }

	}

	public void AddObjective(string key)
	{
		_objRemaining++;
        Debug.Log("Adding objective with key: " + key);
		ObjectiveTally[key]++;
	}
	
	/// <summary>
	/// Updates the objective counter
	/// </summary>
	public void UpdateObjectiveDisplay()
	{
		if(CentralHQ.WorldTheme == ETheme.Gameshow)
		{
			MasterAudio.PlaySound("gameshow_objective_complete");
		}
		else
		{
		MasterAudio.PlaySound("objective_complete");
		}
		
		GameDirector.instance.PlayNextLayer();
		StartCoroutine(ShowObjectiveSlam());
		
		// Decremented on every call with no floor. ObjectivesComplete is true only at exactly
		// zero.
		_objRemaining --;
        
        GameDirector.instance.SetObjectiveCount(_objRemaining);
		
		// The last objective leads either to the mission outro or to a betrayal/FFA phase. That
		// phase marks every enemy and halves both enemy caps.
		if (_objRemaining == 0)
		{
            Enemy[] enemyArray = (Enemy[])FindObjectsOfType(typeof(Enemy));

            if (!GameDirector.instance.CalculateBetrayalOrFFA())
            {
                GameDirector.GameCamera.FocusOnObject(_lastObjectiveDestroyed, true);
                GameDirector.MissionOutro = true;
            }
            else
            {
                for (int i = 0; i < enemyArray.Length; i++)
                {
                    enemyArray[i].ShowObjectiveMarker();
                }

                // halves the amount of enemies wwe need to kill and re-unfocuses the camera so everyone knows what's going on
                GameDirector.CurrentEnemyCap /= 2;
                GameDirector.instance.DebugCap /= 2;
                GameDirector.instance.SetObjectiveCount(GameDirector.intervalManager.ActiveEnemyCount);
            }
		}
	}

    private IEnumerator ShowObjectiveSlam()
    {
        Color fadeColour = _objectiveSlam.color;
        Color fadeColour2 = _objectiveSlam.color2;

        _objectiveSlam.text = GameSettings.Languages.GetLanguageForKey(2690);
        Vector3 slamSize = Vector3.one * 4f;

        fadeColour.a = 0f;

        _objectiveSlam.gameObject.SetActive(true);
        _objectiveSlam.color = fadeColour;

        float scale = 7f;

        // Scale eases from 7 toward 0.5, so it always crosses 2. On that frame it snaps to 2, and
        // the explosion and shake fire once.
        while (scale > 2f)
        {
            scale = Mathf.Lerp(scale, 0.5f, Time.deltaTime * 6f);
            fadeColour.a = Mathf.Lerp(fadeColour.a, 1.25f, Time.deltaTime * 3f);
            fadeColour2.a = fadeColour.a;

            if (scale <= 2f)
            {
                MasterAudio.PlaySound("rpg_explode");
                GameDirector.GameCamera.ScreenShake(1.2f);
                scale = 2f;
            }
            slamSize.x = scale;
            slamSize.y = scale;

            _objectiveSlam.transform.localScale = slamSize;
            _objectiveSlam.color = fadeColour;
            _objectiveSlam.color2 = fadeColour2;

            yield return null;
        }

        // The alpha lerp can stop short of 1, so it is forced to full here.
        fadeColour.a = 1f;
        _objectiveSlam.color = fadeColour;

        MasterAudio.PlaySound("announce_objective_complete");

        yield return new WaitForSeconds(1f);

        // Fades out at 4 per second, taking about 0.25 s from full.
        while (fadeColour.a > 0f)
        {
            fadeColour.a -= Time.deltaTime * 4f;
            fadeColour2.a = fadeColour.a;

            if (fadeColour.a <= 0f)
            {
                fadeColour.a = 0f;
            }
            fadeColour2.a = fadeColour.a;
            _objectiveSlam.color = fadeColour;
            _objectiveSlam.color2 = fadeColour2;

            yield return null;
        }
    }
	
	/// <summary>
	/// Sets the desired objectivetype's number by the delta.
	/// </summary>
	/// <param name="type">Objective.</param>
	/// <param name="delta">How many to update by.</param>
	public void UpdateObjectives(EObjectiveType type, int delta)
	{
		// Every incomplete objective of this type is incremented. The display, sound and count
		// decrement run once per match.
		for(int i = 0;i < _activeObjectiveList.Count;i ++)
		{
			if(!_activeObjectiveList[i].ObjectiveComplete && _activeObjectiveList[i].ObjectiveType == type)
			{
				_activeObjectiveList[i].Increment(delta);
				UpdateObjectiveDisplay();
				
				// Only the host notifies clients, once per matching objective.
				if(CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
				{
					NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjectiveComplete);
				}

				if(_activeObjectiveList[i].ObjectiveComplete)
				{
					ObjectiveCompleted(_activeObjectiveList[i]);
				}
			}
		}
	}
	
	void Update()
    {
        if (GameSettings.DebugMode)
        {
            // Debug shortcut that advances the target building objective.
            if (Input.GetKeyDown(KeyCode.F10))
            {
                UpdateObjectives(EObjectiveType.TargetBuilding, 1);
            }
        }
	}
	
	private void ObjectiveCompleted(Objective obj)
	{
		_completedObjectives.Add(obj);
	}
	
	/// <summary>
	/// Creates a new objective of the desired type and with a certain target count
	/// </summary>
	/// <param name="objType">Objective type.</param>
	/// <param name="target">Amount required to fulfil the Objective.</param>
	private void CreateNewObjective(EObjectiveType objType = EObjectiveType.Random, float target = 3)
	{
		_activeObjectiveList.Add(new Objective(objType, target));
	}
}
