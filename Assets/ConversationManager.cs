/*
 * Plays a scripted dialogue loaded from a text resource, one item per line in the form
 * side|name|sprite|text. Lines that do not split into exactly four fields are dropped.
 * ExtLoadConversation fills the list and shows item 0, and Update reveals the text at
 * CharactersPerSecond. SelectOption either finishes the reveal or advances. Online, only the host
 * reads input and sends SkipCurrentItem and ConversationComplete packets. ConversationComplete
 * hides the box but hides BGFade only when preventEndBlur was set; otherwise it stays until
 * HideBGFade or ForceStop.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConversationManager : MonoBehaviour {
	public static string NetworkBossRef;

	public bool bPlayingConversation;
	public float CharactersPerSecond = 40f;

	public GameObject ConversationBox;
	public GameObject BGFade;
	public tk2dTextMesh NameLabel;
	public tk2dTextMesh TextLabel;
	public tk2dSprite Portrait;

	/// <summary>
	/// Each entry holds the four split fields: side, speaker name, portrait sprite name and text.
	/// </summary>
	private List<string[]> _items = new List<string[]>();
	private int _itemIndex;
	/// <summary>
	/// A fractional count, so small frame steps still add up: at 40 per second and 0.02 s frames it
	/// gains 0.8 a frame and shows a new character about every other frame.
	/// </summary>
	private float _visibleChars;
	private bool _preventEndBlur;

	public void ExtLoadConversation(string resPath, bool preventEndBlur) {
		_items.Clear();
		_preventEndBlur = preventEndBlur;
		TextAsset asset = (TextAsset)Resources.Load(resPath, typeof(TextAsset));
		if (asset != null) {
			string[] lines = asset.text.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				string[] item = lines[i].Trim().Split('|');
				if (item.Length == 4) {
					_items.Add(item);
				}
			}
		}
		// An empty or missing conversation goes straight to ConversationComplete, which hides the
		// box and leaves bPlayingConversation false.
		if (_items.Count == 0) {
			Debug.LogWarning("Conversation not found: " + resPath);
			bPlayingConversation = true;
			ConversationComplete();
			return;
		}
		bPlayingConversation = true;
		BGFade.SetActive(true);
		ConversationBox.SetActive(true);
		ShowItem(0);
	}

	void ShowItem(int index) {
		_itemIndex = index;
		_visibleChars = 0f;
		string[] item = _items[index];
		// Any side value other than "A" uses the B layout.
		bool sideA = item[0] == "A";
		ConversationBox.transform.localPosition = sideA ? ConversationDefs.posA_BoxPos : ConversationDefs.posB_BoxPos;
		Portrait.transform.localPosition = sideA ? ConversationDefs.posA_PortraitPos : ConversationDefs.posB_PortraitPos;
		TextLabel.transform.localPosition = sideA ? ConversationDefs.posA_TextPos : ConversationDefs.posB_TextPos;
		NameLabel.transform.localPosition = sideA ? ConversationDefs.posA_NamePos : ConversationDefs.posB_NamePos;
		NameLabel.text = item[1];
		Portrait.SetSprite(item[2]);
		TextLabel.text = string.Empty;
	}

	void Update() {
		if (!bPlayingConversation) {
			return;
		}
		string text = _items[_itemIndex][3];
		if (_visibleChars < text.Length) {
			_visibleChars += Time.deltaTime * CharactersPerSecond;
			TextLabel.text = text.Substring(0, Mathf.Min(text.Length, (int)_visibleChars));
		}
		// Offline or on the host, the first SelectOption completes the reveal, and only a press
		// after that advances.
		if ((!CentralHQ.IsOnlineGame || NetworkHQ.IsHost) && CentralHQ.SystemInput.GetButtonDown("SelectOption")) {
			if (_visibleChars < text.Length) {
				_visibleChars = text.Length;
				TextLabel.text = text;
			} else {
				if (CentralHQ.IsOnlineGame) {
					// Clients receive the index being skipped, so they advance from the same item.
					NetworkHQ.instance.SendToClients(EGameplayPacketType.SkipCurrentItem, _itemIndex.ToString());
				}
				SkipCurrentItem(_itemIndex.ToString());
			}
		}
	}

	/// <summary>
	/// Takes the index as a string so it can come straight from a packet, and int.Parse throws on a
	/// non-number. It advances from the index passed in rather than _itemIndex, so a skip of item 2
	/// moves to item 3 whatever item is showing.
	/// </summary>
	public void SkipCurrentItem(string itemIndex) {
		if (!bPlayingConversation) {
			return;
		}
		int next = int.Parse(itemIndex) + 1;
		if (next < _items.Count) {
			ShowItem(next);
		} else {
			// Only the host sends the completion; a client reaching the end just closes locally.
			if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost) {
				NetworkHQ.instance.SendToClients(EGameplayPacketType.ConversationComplete);
			}
			ConversationComplete();
		}
	}

	public void ConversationComplete() {
		bPlayingConversation = false;
		ConversationBox.SetActive(false);
		if (_preventEndBlur) {
			HideBGFade();
		}
	}

	public void ForceStop() {
		bPlayingConversation = false;
		ConversationBox.SetActive(false);
		HideBGFade();
	}

	public void HideBGFade() {
		BGFade.SetActive(false);
	}
}
