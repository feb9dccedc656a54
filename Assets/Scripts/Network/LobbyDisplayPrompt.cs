/*
 * Shows a header and a message with an optional progress bar, and can hide a host prompt;
 * SetController stores the lobby controller it works with.
 */
using UnityEngine;

public class LobbyDisplayPrompt : MonoBehaviour
{
	private NetworkLobbyController lobbyController;

	public tk2dTextMesh DisplayHeader;

	public tk2dTextMesh DisplayMessage;

	private Vector3 newScale;

	private bool bDisplayProgressBar;

	private float displayTimer;

	public Transform progressBar;

	public GameObject HostPrompt;

	private void Start()
	{
	}

	public void SetController(NetworkLobbyController controller)
	{
		this.lobbyController = controller;
	}

	/// <summary>
	/// Every new message hides the host prompt; the bar renderer follows displayBar only when a
	/// progress bar is assigned.
	/// </summary>
	public void SetDisplayMessage(string header, string message, bool displayBar = false, float displayBarTimer = 20f)
	{
		this.DisplayHeader.text = header;
		this.DisplayMessage.text = message;
		this.bDisplayProgressBar = displayBar;
		this.displayTimer = displayBarTimer;
		this.HideHostPrompt();
		if (this.progressBar != null)
		{
			this.progressBar.renderer.enabled = displayBar;
		}
	}

	public void HideHostPrompt()
	{
		if (this.HostPrompt != null)
		{
			this.HostPrompt.SetActive(false);
		}
	}

	public void ShowHostPrompt()
	{
		if (this.HostPrompt != null)
		{
		}
	}
}
