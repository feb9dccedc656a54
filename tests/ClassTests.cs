/*
 * Checks that weapon unlocks persist and reset through saves, and that the network hub skips a
 * malformed packet. Boot returns a save folder, and nulling StoreItemData makes the next Boot load
 * the store from that folder.
 */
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
	public void NetworkHQDropsMalformedPacketsAndHandlesTheNext() {
		Run.Boot();
		var peer = SteamWorld.AddUser(9001, "Peer");
		var lobby = SteamWorld.CreateLobby(SteamWorld.LocalUser, LobbyType.Public, 4);
		SteamWorld.JoinLobby(peer, lobby);
		CentralHQ.SteamActiveLobby = lobby;
		NetworkHQ.instance.LobbyJoined();
		// The peer is expected to receive nothing from this send.
		NetworkHQ.instance.SendToClientsAndIgnorePlayer(1, EGameplayPacketType.ConversationComplete);
		Assert.Empty(Taken(peer));
		// "x" is malformed; the second packet sets the network ID to 2, which must still apply
		// after the bad one.
		foreach (var p in new[] { "x", "L" + (int)ELobbyPacketType.SetNetworkID + "^2" })
			SteamWorld.SendP2P(peer, SteamWorld.LocalUser, Encoding.UTF8.GetBytes(p));
		Game.Frames(2);
		Assert.Equal(2, NetworkHQ.NetworkPlayerIndex);
		Assert.Empty(PlayerLoop.exceptions);
	}

	/// <summary>
	/// Drains the user's pending packets and decodes each as UTF-8.
	/// </summary>
	static string[] Taken(SteamID user) {
		return SteamWorld.TakeP2P(user).Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
	}
}
