/*
 * Waits for confirm or cancel on the system input. Confirm sends the stored method name to the
 * stored object, and either answer destroys the prompt, so SetupCallback must run before a confirm
 * press.
 */
using UnityEngine;

public class QuitPrompt : MonoBehaviour
{

	private GameObject callbackObject;
	private string callbackString;

	public void SetupCallback(GameObject callBack, string function)
	{
		callbackObject = callBack;
		callbackString = function;
	}

	// Update is called once per frame
	void Update()
	{
        if (CentralHQ.SystemInput.GetButtonDown("SelectOption"))
		{
			callbackObject.SendMessage(callbackString);
			Destroy(gameObject);
		}
        else if (CentralHQ.SystemInput.GetButtonDown("GoBackCancel"))
		{
			Destroy(gameObject);
		}
	}
}
