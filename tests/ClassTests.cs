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
	public void ObjectiveCompletesAtItsTarget() {
		var o = new Objective(EObjectiveType.TargetBuilding, 3);
		o.Increment(1); o.Increment(1);
		Assert.False(o.ObjectiveComplete);
		o.Increment(5);
		Assert.True(o.ObjectiveComplete);
		Assert.Equal(3f, o.Progress);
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
		Game.Frames(1);
		Assert.Equal(2, NetworkHQ.NetworkPlayerIndex);
		Assert.Empty(PlayerLoop.exceptions);
	}

	static string[] Taken(SteamID user) {
		return SteamWorld.TakeP2P(user).Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
	}

	[Fact]
	public void GameplayStructureFollowsThemeAndStage() {
		var gm = new GameplayManager();
		gm.Load();
		CentralHQ.WorldTheme = ETheme.Coastal;
		CentralHQ.WorldStage = EWorldStage.StageTwo;
		var s = gm.GetStructureForCurrentLevel();
		Assert.Equal(new[] { 11, 15, 19, 23 }, s.EnemyCaps);
		Assert.Equal(new[] { 2, 1, 1 }, s.ObjectiveCaps);
		Assert.Equal((4, 3), (s.MaxEnemyLockons, s.MaxObjectives));
		Assert.Equal(new[] { 0, 1, 2, 3 }, s.EnemyPermissions.Where(p => p.EnemyAllowedInLevel).Select(p => p.EnemyConfigID));
		Assert.Equal(0.55f, s.NightColour.a);
		var looped = gm.GetStructureForCurrentLevel(true);
		Assert.Equal(7, looped.EnemyPermissions.Single(p => p.EnemyConfigID == 0).EnemyTypeSpawnCap);
		Assert.DoesNotContain(looped.EnemyPermissions, p => !p.EnemyAllowedInLevel);
		foreach (ETheme t in System.Enum.GetValues(typeof(ETheme)))
			foreach (EWorldStage st in System.Enum.GetValues(typeof(EWorldStage))) {
				CentralHQ.WorldTheme = t; CentralHQ.WorldStage = st;
				Assert.True(gm.GetStructureForCurrentLevel().EnemyPermissions.Any(p => p.EnemyAllowedInLevel), t + " " + st);
			}
	}
}
