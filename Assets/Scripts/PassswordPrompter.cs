/*
 * Opens a password prompt by giving host data and the status label to its NameChanger.
 */
using UnityEngine;

public class PassswordPrompter : MonoBehaviour
{

	[SerializeField]
	public NameChanger passwordField;

	[SerializeField]
	public tk2dTextMesh statusField;

    
	public void Init(TFHostData data)
	{
		this.passwordField.SetNetworkPassword(data, this.statusField);
	}
    
}
