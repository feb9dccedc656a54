/*
 * Boots the game once and steps it frame by frame to check several UI pieces in turn: the
 * changelog label at start, a settings prompt that hides itself after its time, a blur control
 * reaching full strength, and an action progress bar at half. It ends by asserting that no
 * exceptions were logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PromptTests {
	[Fact]
	public void PromptsTickerChangelogAnnouncerBarsAndBlurDoTheirPart() {
		Run.Boot();
		var changelog = File.ReadAllText(Path.Combine(Run.Root, "Assets", "changelog.log"));
		// The single label must begin with the whole changelog file's text. It is gone after the
		// wait below, and Return shows it again.
		Assert.StartsWith(changelog, GUI.labels.Single());
		Game.Frames(1250);
		Assert.Empty(GUI.labels);
		Game.Press(KeyCode.Return);
		Assert.StartsWith(changelog, GUI.labels.Single());
		Game.Frames(40);
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Click("Settings");
		Run.ToScene("GameSettings");
		GamePrompter.DisplayPrompt("Settings", "Resetting Bindings...", true, false, 2f);
		var prompt = Object.FindObjectOfType<GamePrompt>();
		Assert.Equal(("Settings", "Resetting Bindings...", true), (prompt.HeaderLabel.text, prompt.TextLabel.text, prompt.LoadingIcon.enabled));
		Game.Frames(125);
		Assert.False(prompt.gameObject.activeSelf);

		var blur = new GameObject("Blur");
		blur.AddComponent<Renderer>();
		var control = blur.AddComponent<BlurShaderControl>();
		control.blurred = true;
		Game.Frames(370);
		Assert.Equal(control.maxBlur, blur.renderer.material.GetFloat("_Size"), 0);

		var bar = (ActionProgressBar)Object.Instantiate(Resources.Load("Prefabs/UI/ActionProgressBar", typeof(ActionProgressBar)));
		bar.SetProgress(0.5f, true);
		Assert.Equal((0.5f, "HEALTH_TOP_YELLOW"), (bar.progressBar.localScale.x, bar.barSprite.spriteName));
		Assert.Empty(PlayerLoop.exceptions);
	}
}
