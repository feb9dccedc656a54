/*
 * Keeps one shared message prompt on screen. Start loads the prefab into a static field,
 * DisplayPrompt builds one instance on first use and reactivates it later, and RemovePrompt only
 * hides it for reuse.
 */
using UnityEngine;

public class GamePrompter : MonoBehaviour {

	private static GamePrompt _promptPrefab; // loading directly from resources
	private static GamePrompt _activePrompt;
	
	// Use this for initialization
	void Start () 
	{
		_promptPrefab = (GamePrompt)Resources.Load("Prefabs/UI/GameMessagePrompt", typeof(GamePrompt));
	}
	
	public static void DisplayPrompt(string header, string message, bool bShowLoading, bool bRequiresUserPrompt, float duration = 0)
	{
		// Needs Start to have loaded the prefab before the first call.
		if(_activePrompt == null)	
			_activePrompt = Instantiate(_promptPrefab) as GamePrompt;
		else
			_activePrompt.gameObject.SetActive(true);
		
		_activePrompt.DisplayMessage(header, message, bShowLoading, bRequiresUserPrompt, duration);
	}
	
	public static void RemovePrompt()
	{
		if(_activePrompt != null)
			_activePrompt.gameObject.SetActive(false);
	}
}
