/*
 * Handles lobby remote calls. RPCStartGame loads the online level unless a level load is already
 * underway.
 */
using UnityEngine;
using Steamworks;


	public class NetworkHandlerSteamLobby : MonoBehaviour {
		[RPC]
	    private void RPCStartGame()
	    {
	        if (!Application.isLoadingLevel)
	        {
	            Application.LoadLevel("Online_TestBed");
	        }
	    }
		
		[RPC]
	    private void RPCSpawnPlayer(int index, int config)
	    {
	    }
	}
