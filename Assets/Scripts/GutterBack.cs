/*
 * Works as a clickable back button. A mouse press on its collider is ignored while a level is
 * loading; otherwise the current scene name picks where to go. Most menu screens go to MainMenu
 * and the network host and search screens go to NetworkEntryPoint. Scenes not listed do nothing.
 */
using UnityEngine;
using Rewired;


[RequireComponent(typeof(BoxCollider))]

public class GutterBack : MonoBehaviour
{

    [SerializeField]
    public string returnLevel;

    void OnLevelWasLoaded(int level)
    {
    }

    void OnMouseDown() 
    {
        if (!Application.isLoadingLevel)
        {
            switch (Application.loadedLevelName)
            {
                //Generic back to main menu screens
                case "GameSettings":
                case "PlayerSelectOffline":
                case "GunShop":
                case "NetworkEntryPoint":
                case "Leaderboard":
                    Application.LoadLevel("MainMenu");
                    break;

                case "NetworkHostGame":
                case "NetworkSearchGame":
                    Application.LoadLevel("NetworkEntryPoint");
                    break;

                case "NetworkLobby":
                    // The lobby loads no scene here and leaves the move to
                    // NetworkSteamLobby.LeaveLobby, so a NetworkSteamLobby must exist in the
                    // scene.
                    NetworkSteamLobby temp = (NetworkSteamLobby)FindObjectOfType(typeof(NetworkSteamLobby));
                    temp.LeaveLobby();
                    break;

                case "Credits":
                    MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "MainMenuTheme");
                    Application.LoadLevel("GameSettings");
                    break;
            }
        }
    }
}
