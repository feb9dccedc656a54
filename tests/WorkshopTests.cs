using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using ManagedSteam;
using UnityEngine;
using Xunit;

public static class WorkshopFlow {
	/// <summary>
	/// Boot gets the fresh folder as its save path and the data subfolder as Application.dataPath.
	/// The workshop files checked by callers live under that data folder.
	/// </summary>
	public static string ToWorkshop() {
		var data = Path.Combine(Path.GetTempPath(), "tf-tests", System.Guid.NewGuid().ToString("N"), "data");
		Directory.CreateDirectory(data);
		File.Copy(Path.Combine(Run.Root, "Assets", "changelog.log"), Path.Combine(data, "changelog.log"));
		Run.Boot(Path.GetDirectoryName(data), data);
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Click("Workshop");
		Run.ToScene("Workshop");
		return data;
	}

	public static string Prompt() {
		var ui = Object.FindObjectOfType<WorkshopUIManager>();
		// Returns the header and the message joined by "|", or null while the prompt is hidden.
		return ui._messagePrompt.activeSelf ? ui._messageHeader.text + "|" + ui._messageMessage.text : null;
	}

	public static void CreateHero(params KeyCode[] pick) {
		Game.Press(KeyCode.Return);
		foreach (var key in pick) Game.Press(key);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(130);
		Game.Press(KeyCode.Return);
	}

}

public class WorkshopTests {
	[Fact]
	public void CreatePreviewPublishAndDownloadAHero() {
		var data = WorkshopFlow.ToWorkshop();
		var hero = Path.Combine(data, "Workshop", "My Heroes", "New Character");
		WorkshopFlow.CreateHero(KeyCode.RightArrow);
		Assert.Equal(8, Directory.GetFiles(hero).Length);
		Assert.Null(WorkshopFlow.Prompt());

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
		Assert.Equal("Workshop Upload|Upload complete!", WorkshopFlow.Prompt());
		var id = SteamWorld.PublishedBy(SteamWorld.LocalUser).Single();

		// The local copy is deleted so the hero can only come back through the subscription
		// download.
		SteamWorld.Subscribe(SteamWorld.LocalUser, id);
		Directory.Delete(hero, true);
		Application.LoadLevel("Workshop");
		Run.ToScene("Workshop");
		Game.Frames(300);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(60);
		Assert.Contains("workshop", SteamWorld.OverlayUrl);
		// Downloads land under Downloaded, then the publisher's id, then the title.
		Assert.True(File.Exists(Path.Combine(data, "Workshop", "Downloaded", SteamWorld.LocalUser.ToString(), "New Character", "manifest")));
		Assert.Single(ResourcesManager.GetWorkshopCharacterNames());
		var item = ResourcesManager.RequestCommunityItem(0);
		Assert.Equal(ECharacters.MacMillan, item.CharacterBase);
		Assert.Equal("Workshop items are ready", Object.FindObjectOfType<GamePrompt>().TextLabel.text);
		Assert.Empty(PlayerLoop.exceptions);

		// A fresh boot on the same save and data must list the downloaded hero in player select.
		Run.Boot(Path.GetDirectoryName(data), data);
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Press(KeyCode.Return);
		Run.ToScene("PlayerSelectOffline");
		Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Escape);
		Game.Press(KeyCode.LeftArrow);
		Game.Frames(5);
		Assert.Contains("New Character", Object.FindObjectsOfType<CharacterSelectPanel>().Select(p => p.workshopName.text));
		Assert.Empty(PlayerLoop.exceptions);
	}
}

public class WorkshopRuleTests {
	[Fact]
	public void ANewCharacterFolderInTheWorkshopRootMovesIntoMyHeroes() {
		var data = Path.Combine(Path.GetTempPath(), "tf-tests", System.Guid.NewGuid().ToString("N"), "Workshop", "data");
		// Boot moves a hero folder from the workshop root into My Heroes. The second boot repeats
		// this with the target already present and must not throw.
		Directory.CreateDirectory(Path.Combine(data, "Workshop", "New Character"));
		File.Copy(Path.Combine(Run.Root, "Assets", "changelog.log"), Path.Combine(data, "changelog.log"));
		Run.Boot(Path.GetDirectoryName(data), data);
		Assert.True(Directory.Exists(Path.Combine(data, "Workshop", "My Heroes", "New Character")));
		Directory.CreateDirectory(Path.Combine(data, "Workshop", "New Character"));
		Run.Boot(Path.GetDirectoryName(data), data);
		Assert.True(Directory.Exists(Path.Combine(data, "Workshop", "My Heroes", "New Character")));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void HeroFoldersWithMissingFilesOrNoNameAreFlaggedAndNotUploaded() {
		var data = WorkshopFlow.ToWorkshop();
		WorkshopFlow.CreateHero();
		var heroes = Path.Combine(data, "Workshop", "My Heroes");
		foreach (var copy in new[] { "Hero B", "Hero C" }) {
			Directory.CreateDirectory(Path.Combine(heroes, copy));
			foreach (var file in Directory.GetFiles(Path.Combine(heroes, "New Character"))) File.Copy(file, Path.Combine(heroes, copy, Path.GetFileName(file)));
		}
		// The original gets a blank name line. Broken holds only that file, which makes it the one
		// invalid row.
		File.WriteAllLines(Path.Combine(heroes, "New Character", "Description.txt"), new[] { "Character Name=", "Character Description" });
		Directory.CreateDirectory(Path.Combine(heroes, "Broken"));
		File.Copy(Path.Combine(heroes, "New Character", "Description.txt"), Path.Combine(heroes, "Broken", "Description.txt"));
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(10);
		var rows = Object.FindObjectsOfType<WorkshopItem>();
		Assert.Equal(new[] { "ERROR: NAME NOT FOUND", "New Character", "New Character", "Untitled item" }, rows.Select(r => r.WorkshopTitle.text).OrderBy(t => t));
		// false sorts first, so only the invalid row may show a warning icon.
		Assert.Equal(new[] { true, false, false, false }, rows.OrderBy(r => r.CommItem.IsValid).Select(r => r.WorkshopWarningIcons.activeSelf));
		var last = rows.Where(r => r.CommItem.IsValid).Max(r => r.uiObject.ItemIndex);
		// Down is pressed ItemIndex times, which assumes the cursor starts on index 0.
		for (int i = 0; i < last; i++) Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(10);
		var ui = Object.FindObjectOfType<WorkshopUIManager>();
		Assert.Equal(WorkshopUIManager.EWorkshopState.Upload, ui._workshopState);
		Game.Press(KeyCode.Escape);
		Assert.Equal(WorkshopUIManager.EWorkshopState.MainMenu, ui._workshopState);
		Directory.Delete(Path.Combine(heroes, "Hero B"), true);
		Directory.Delete(Path.Combine(heroes, "Hero C"), true);
		Game.Press(KeyCode.Return);
		Game.Frames(10);
		Assert.Equal(2, Object.FindObjectsOfType<WorkshopItem>().Length);
		Assert.Empty(PlayerLoop.exceptions);
		var broken = Object.FindObjectsOfType<WorkshopItem>().Single(r => !r.CommItem.IsValid);
		for (int i = 0; i < broken.uiObject.ItemIndex; i++) Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(5);
		// Uploading the invalid folder is refused with this message and publishes nothing.
		Assert.Equal("Workshop Upload|Invalid number of files", WorkshopFlow.Prompt());
		Assert.Equal(WorkshopUIManager.EWorkshopState.MainMenu, ui._workshopState);
		Assert.Empty(SteamWorld.PublishedBy(SteamWorld.LocalUser));
		// With every hero gone, the list must open empty and nothing may throw.
		foreach (var dir in Directory.GetDirectories(heroes)) Directory.Delete(dir, true);
		Game.Frames(300);
		Game.Press(KeyCode.Return);
		Game.Frames(10);
		Assert.Equal(WorkshopUIManager.EWorkshopState.UploadSelection, ui._workshopState);
		Assert.Empty(Object.FindObjectsOfType<WorkshopItem>());
		Game.Press(KeyCode.Return);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void DownloadSkipsTitlesOrEntriesThatLeaveTheWorkshopFolder() {
		var data = WorkshopFlow.ToWorkshop();
		WorkshopFlow.CreateHero();
		var hero = Path.Combine(data, "Workshop", "My Heroes", "New Character");
		var package = Path.Combine(data, "hero.tfpackage");
		// The package holds the hero files plus one entry whose path climbs two folders up.
		// Extraction must skip that entry.
		using (var zip = new ZipOutputStream(File.Create(package)))
			foreach (var file in Directory.GetFiles(hero).Append(Path.Combine(hero, "../../escape.txt"))) {
				zip.PutNextEntry(new ZipEntry(file.EndsWith("escape.txt") ? "../../escape.txt" : Path.GetFileName(file)));
				zip.Write(File.Exists(file) ? File.ReadAllBytes(file) : new byte[] { 1 });
			}
		Directory.Delete(hero, true);
		var modder = SteamWorld.AddUser(76561197960265750UL, "Modder");
		// Three items are published: one titled with a climbing path, one whose package file is
		// removed, and one valid. Only Rambo may be installed.
		SteamWorld.Subscribe(SteamWorld.LocalUser, SteamWorld.Publish(modder, package, null, "../../Evil", ""));
		var lost = SteamWorld.Publish(modder, package, null, "Lost", "");
		File.Delete(Path.Combine(SteamWorld.WorkshopFolder, lost.ToString(), "hero.tfpackage"));
		SteamWorld.Subscribe(SteamWorld.LocalUser, lost);
		SteamWorld.Subscribe(SteamWorld.LocalUser, SteamWorld.Publish(modder, package, null, "Rambo", ""));
		Application.LoadLevel("Workshop");
		Run.ToScene("Workshop");
		Game.Press(KeyCode.UpArrow);
		Game.Press(KeyCode.Return);
		Game.Frames(60);
		Assert.True(File.Exists(Path.Combine(data, "Workshop", "Downloaded", modder.ToString(), "Rambo", "manifest")));
		Assert.Empty(Directory.GetFiles(data, "escape.txt", SearchOption.AllDirectories));
		Assert.Equal(new[] { "Rambo.tfpackage" }, Directory.GetFiles(Path.Combine(data, "Workshop", "packages")).Select(Path.GetFileName).OrderBy(f => f));
		// The installed title comes from the packaged description, not from the published name.
		Assert.Equal("New Character", ResourcesManager.RequestCommunityItem(0).WorkshopTitle);
		Assert.Single(ResourcesManager.GetWorkshopCharacterNames());
		Assert.Equal("Workshop items are ready", Object.FindObjectOfType<GamePrompt>().TextLabel.text);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
