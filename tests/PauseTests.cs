/*
 * Checks the pause menu through keyboard and pad, and a pad player joining and dropping out during
 * a mission. PadJoins is a helper that joins a given player slot by pressing that pad's first
 * button.
 */
using UnityEngine;
using Xunit;

public class PauseTests {
	internal static void PadJoins(int player) {
		// Unity's KeyCode values give each joystick 20 buttons, so player 1 maps to
		// Joystick2Button0. Up to 8 presses are made until the slot holds a player.
		var pad = KeyCode.Joystick1Button0 + 20 * player;
		for (int i = 0; i < 8 && GameDirector.PlayerList[player] == null; i++) Game.Press(pad);
		Assert.NotNull(GameDirector.PlayerList[player]);
	}

	[Fact]
	public void PauseMenuResumesShowsKeyboardAndPadControlsAndQuitsToTheMenu() {
		Run.ToMission();
		// Escape pauses the game with the P1 icon and no dropout entry for a lone player. Return
		// resumes and removes the menu.
		Game.Press(KeyCode.Escape);
		var menu = Object.FindObjectOfType<PauseMenu>();
		Assert.True(GameDirector.GamePaused);
		Assert.Equal("P1", menu.PauseIcon.spriteName);
		Assert.False(menu.DropoutMenuItem.activeSelf);
		Game.Press(KeyCode.Return);
		Assert.False(GameDirector.GamePaused);
		Assert.Null(Object.FindObjectOfType<PauseMenu>());
		Game.Press(KeyCode.P);
		menu = Object.FindObjectOfType<PauseMenu>();
		// P also pauses, and H shows the keyboard controls. After 60 frames Return closes them,
		// but the game stays paused.
		Game.Press(KeyCode.H);
		Assert.True(menu.KeyboardControls.activeInHierarchy);
		Assert.Equal("Keyboard_White_Q", menu.KeyboardControls.GetComponent<PauseBindingskeyboard>().ChangeWeapon.spriteName);
		Game.Frames(60);
		Game.Press(KeyCode.Return);
		Assert.False(menu.ControlsObject.activeSelf);
		Assert.True(GameDirector.GamePaused);
		// Tab shows the pad bindings, checked by the language key index of each button label.
		Game.Press(KeyCode.Tab);
		var pad = menu.GamePadControls.GetComponent<PauseBindingsGamepad>();
		Assert.True(pad.gameObject.activeInHierarchy);
		Assert.Equal(new[] { 710, 730, 720, 701, 700, 750, 740 }, new[] { pad.LT.LanguageKeyIndex, pad.RT.LanguageKeyIndex, pad.LB.LanguageKeyIndex,
			pad.RB.LanguageKeyIndex, pad.XBut.LanguageKeyIndex, pad.BBut.LanguageKeyIndex, pad.ABut.LanguageKeyIndex });
		Game.Frames(60);
		Game.Press(KeyCode.Return);
		// Backspace opens the quit prompt with its overlay sprite, and Q quits to MainMenu
		// unpaused.
		Game.Press(KeyCode.Backspace);
		Assert.True(menu.QuitObject.activeSelf);
		Assert.Equal("8_1_TF_PauseMenu_overlay_2", menu.GetComponent<tk2dSprite>().spriteName);
		Game.Press(KeyCode.Q);
		Run.ToScene("MainMenu");
		Assert.False(GameDirector.GamePaused);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void PadJoinsMidMissionAndDropsOutFromItsPauseMenu() {
		Run.ToMission();
		var d = GameDirector.instance;
		// The third pad opens a join panel. Its Button1 cancels, leaving slot index 2 Inactive
		// with its join prompt shown.
		Game.Press(KeyCode.Joystick3Button0);
		Assert.NotNull(Object.FindObjectOfType<JoinUIHandler>());
		Assert.False(d.JoinUI[2].gameObject.activeSelf);
		Game.Press(KeyCode.Joystick3Button1);
		Game.Frames(2);
		Assert.Null(Object.FindObjectOfType<JoinUIHandler>());
		Assert.True(d.JoinUI[2].gameObject.activeSelf);
		Assert.Equal(EJoinState.Inactive, GameDirector.joinStates[2]);
		// After two presses of the second pad's Button0 the panel shows Arius A1, and a third
		// press changes it to 12 Gauge.
		Game.Press(KeyCode.Joystick2Button0);
		Game.Press(KeyCode.Joystick2Button0);
		var weapon = Object.FindObjectOfType<JoinUIHandler>().weaponNameLabel.GetComponent<tk2dTextMesh>();
		Assert.Equal("Arius A1", weapon.text);
		Game.Press(KeyCode.Joystick2Button0);
		Assert.Equal("12 Gauge", weapon.text);
		PadJoins(1);
		Assert.Equal(2, GameDirector.PlayerCount);
		Assert.NotEqual(GameDirector.PlayerList[0].HeroIndex, GameDirector.PlayerList[1].HeroIndex);
		Assert.True(d.PlayerUI[1].gameObject.activeSelf);
		// Button7 on the second pad pauses with that player as owner and shows the dropout entry.
		// Button3 opens the dropout choice, and Button0 confirms it, freeing the slot and
		// unpausing.
		Game.Press(KeyCode.Joystick2Button7);
		var menu = Object.FindObjectOfType<PauseMenu>();
		Assert.Same(GameDirector.PlayerList[1], menu.MenuOwner);
		Assert.Equal("P2", menu.PauseIcon.spriteName);
		Assert.True(menu.DropoutMenuItem.activeSelf);
		Game.Press(KeyCode.Joystick2Button3);
		Assert.True(menu.DropoutButtons.activeSelf);
		Game.Press(KeyCode.Joystick2Button0);
		Assert.True(GameDirector.PlayerList[1] == null);
		Assert.Equal(1, GameDirector.PlayerCount);
		Assert.True(d.JoinUI[1].gameObject.activeSelf);
		Assert.False(GameDirector.GamePaused);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
