using System.Linq;
using System.Text;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Xunit;

public class ClassTests {
	[Fact]
	public void BossRewardUnlockIsSavedAndResetRestoresDefaults() {
		string save = Run.Boot();
		Assert.False(GameSettings.StoreItemData[(int)EWeapons.Chainsaw].Unlocked);
		GameSettings.UnlockWeapon(EWeapons.Chainsaw);
		GameSettings.StoreItemData = null;
		Run.Boot(save);
		Assert.True(GameSettings.StoreItemData[(int)EWeapons.Chainsaw].Unlocked);
		Assert.True(GameSettings.StoreItemData[(int)EWeapons.AriusA1].Purchased);
		GameSettings.ResetWeapons();
		GameSettings.StoreItemData = null;
		Run.Boot(save);
		Assert.False(GameSettings.StoreItemData[(int)EWeapons.Chainsaw].Unlocked);
	}

	[Fact]
	public void ConversationTypesOutLinesAndSelectSkipsThrough() {
		Run.Boot();
		Object.Destroy(Object.FindObjectOfType<SplashController>());
		var cm = new GameObject("Conversation").AddComponent<ConversationManager>();
		cm.ExtLoadConversation("Conversation/Scene/Coastal_StageOne_INTRO1", false);
		Assert.True(cm.bPlayingConversation && cm.ConversationBox.activeSelf);
		Assert.Equal("Colonel Tango", cm.NameLabel.text);
		Game.Frames(20);
		Assert.Equal("Wake up", cm.TextLabel.text.Substring(0, 7));
		Assert.NotEqual("Wake up, soldier. We have a situation.", cm.TextLabel.text);
		Game.Press(KeyCode.Return);
		Assert.Equal("Wake up, soldier. We have a situation.", cm.TextLabel.text);
		Game.Press(KeyCode.Return);
		Assert.Equal(("John Strong", "CHARACTERS_JOHNSTRONG_portrait"), (cm.NameLabel.text, cm.Portrait.spriteName));
		Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Return);
		Assert.False(cm.bPlayingConversation || cm.ConversationBox.activeSelf);
		Assert.True(cm.BGFade.activeSelf);
		cm.ExtLoadConversation("Conversation/Scene/Coastal_StageOne_INTRO1", false);
		cm.ForceStop();
		Assert.False(cm.bPlayingConversation || cm.BGFade.activeSelf);
		cm.ExtLoadConversation("Conversation/Scene/Missing", false);
		Assert.False(cm.bPlayingConversation);
	}

	[Fact]
	public void NetworkHQDropsMalformedPacketsAndHandlesTheNext() {
		Run.Boot();
		var peer = SteamWorld.AddUser(9001, "Peer");
		var lobby = SteamWorld.CreateLobby(SteamWorld.LocalUser, LobbyType.Public, 4);
		SteamWorld.JoinLobby(peer, lobby);
		CentralHQ.SteamActiveLobby = lobby;
		NetworkHQ.instance.LobbyJoined();
		NetworkHQ.instance.SendToClientsAndIgnorePlayer(1, EGameplayPacketType.ConversationComplete);
		Assert.Empty(Taken(peer));
		foreach (var p in new[] { "x", "L" + (int)ELobbyPacketType.SetNetworkID + "^2" })
			SteamWorld.SendP2P(peer, SteamWorld.LocalUser, Encoding.UTF8.GetBytes(p));
		Game.Frames(2);
		Assert.Equal(2, NetworkHQ.NetworkPlayerIndex);
		Assert.Empty(PlayerLoop.exceptions);
	}

	static string[] Taken(SteamID user) {
		return SteamWorld.TakeP2P(user).Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
	}
}
