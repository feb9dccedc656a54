using System.IO;
using System.Linq;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class WorkshopTests {
	static string ToWorkshop() {
		var data = Path.Combine(Run.Boot(), "data");
		Application.dataPath = data;
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		GameSettings.DebugMode = true;
		Game.Press(KeyCode.B, KeyCode.W);
		GameSettings.DebugMode = false;
		Run.ToScene("Workshop");
		return data;
	}

	static string Prompt() {
		var ui = Object.FindObjectOfType<WorkshopUIManager>();
		return ui._messagePrompt.activeSelf ? ui._messageHeader.text + "|" + ui._messageMessage.text : null;
	}

	static void CreateHero(params KeyCode[] pick) {
		Game.Press(KeyCode.Return);
		foreach (var key in pick) Game.Press(key);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(130);
		Game.Press(KeyCode.Return);
	}

	[Fact]
	public void CreatePreviewPublishAndDownloadAHero() {
		var data = ToWorkshop();
		var hero = Path.Combine(data, "Workshop", "My Heroes", "New Character");
		CreateHero(KeyCode.RightArrow);
		Assert.Equal(8, Directory.GetFiles(hero).Length);
		Assert.Null(Prompt());

		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(3);
		Game.Press(KeyCode.Return);
		Game.Frames(10);
		var ui = Object.FindObjectOfType<WorkshopUIManager>();
		Assert.Equal(WorkshopUIManager.EWorkshopState.Upload, ui._workshopState);
		Assert.Equal("New Character", ui._heroName.text);
		Assert.Equal("DILLON", ui._skelAnimSide.skeleton.Skin.name);
		Assert.Equal(Vector3.zero, ui._uploadParent.position);

		Game.Press(KeyCode.RightArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(3);
		Assert.Equal("Workshop Upload|Upload complete!", Prompt());
		var id = SteamWorld.PublishedBy(SteamWorld.LocalUser).Single();

		SteamWorld.Subscribe(SteamWorld.LocalUser, id);
		Directory.Delete(hero, true);
		Application.LoadLevel("Workshop");
		Run.ToScene("Workshop");
		Game.Frames(300);
		Assert.Empty(ResourcesManager.GetWorkshopCharacterNames());
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(60);
		Assert.Contains("workshop", SteamWorld.OverlayUrl);
		Assert.True(File.Exists(Path.Combine(data, "Workshop", "Downloaded", SteamWorld.LocalUser.ToString(), "New Character", "manifest")));
		Assert.Single(ResourcesManager.GetWorkshopCharacterNames());
		var item = ResourcesManager.RequestCommunityItem(0);
		Assert.Equal(ECharacters.MacMillan, item.CharacterBase);
		Assert.Equal("Workshop items are ready", Object.FindObjectOfType<GamePrompt>().TextLabel.text);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
