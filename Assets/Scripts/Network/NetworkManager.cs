/*
 * Base for network managers: Start takes the Steam instance, runs the virtual Init hook for
 * subclasses, then leaves any Steam lobby still marked active.
 */
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
	protected Steam steamSDK;

	private static NetworkManager instance;

	protected TFLabel nwStatus;

	private string currentUsername;

	private Texture currentProfilePic;

	private void Start()
	{
		this.steamSDK = Steam.Instance;
		this.Init();
		if (CentralHQ.SteamActiveLobby != SteamID.Invalid)
		{
			this.steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
		}
		Debug.Log("Host Initialised");
	}

	public static void SetHost()
	{
	}

	public virtual void Init()
	{
	}
}
