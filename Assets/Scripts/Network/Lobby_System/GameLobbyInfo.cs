/*
 * Shows one joinable game in the lobby list. SetGameInfo fills the labels and lock icon, and
 * hovering swaps the background sprite and publishes this slot as the controller's selection. A
 * double click asks the controller to join the stored game, guarded by its shared JoiningGame
 * flag.
 */
using UnityEngine;

public class GameLobbyInfo : MonoBehaviour {

	public TFLabel _gameName;
	public TFLabel _hostName;
	public TFLabel _playerLabel;
	public TFLabel _mapName;
	public TFLabel _pingLabel;
    public GameObject lockSprite;
    private float _firstClickTime = 0.0f;
    private float _secondClickTime = 0.0f;
    private TFHostData _gameData;
    
    

	private tk2dSprite _bgSprite;
	private int slotIndex;
	
	void Start() {
		
		_bgSprite = GetComponent<tk2dSprite>();
	}
	
	public void SetGameInfo(int index,TFHostData gameData, string gameName, 
		string hostName, int playerCount){
		
        _gameData = gameData;
		slotIndex = index;
		_gameName.SetText(gameName);
		_hostName.SetText(hostName);
		_mapName.SetText(gameData.LevelName);
        lockSprite.SetActive(gameData.bPassword);
		// The count is shown against a fixed cap of four, so 3 becomes "3/4".
		_playerLabel.SetText( playerCount +"/4");
	}
	
	void OnMouseOver() {
		
		Highlight();
		NetworkLobbyController.selectionIndex = slotIndex;
	}
	
	public void Highlight() {
		
		// Highlight can run before Start has cached the sprite, so the sprite is fetched here when
		// needed.
		if (_bgSprite == null){
			_bgSprite = GetComponent<tk2dSprite>();
		}
		_bgSprite.SetSprite("4_TF_JoinGame_GameSlot_active");
	}
	
	public void HideHighlight() {
		_bgSprite.SetSprite("4_TF_JoinGame_GameSlot_inactive");
	}
	
	void OnMouseExit() {
		
		_bgSprite.SetSprite("4_TF_JoinGame_GameSlot_inactive");
		NetworkLobbyController.selectionIndex = -1;
	}
	
    public void OnMouseDown()
    {
        _secondClickTime = Time.time;
        Debug.Log(_secondClickTime - _firstClickTime);

        // Two presses at 10.0 s and 10.3 s differ by 0.3, which counts as a double click.
        if (_secondClickTime - _firstClickTime <= .4f)
        {
            if (!NetworkLobbyController.JoiningGame)
            {
                NetworkLobbyController.JoiningGame = true;

                NetworkLobbyController.instance.JoinLobby(_gameData);
            }
        }

        // This press time is stored after the check, so the next press is measured from it.
        _firstClickTime = Time.time;
    }
}
