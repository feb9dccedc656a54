using UnityEngine;
using Xunit;

public class BootTests {
	[Fact]
	public void BootLoadsConfigsAndTitleKeyOpensMainMenu() {
		Run.Boot();
		Assert.Equal(6, CentralHQ.HeroBarracks.Count);
		Assert.True(CentralHQ.WeaponData.Count > 53);
		Assert.Contains("Gordon", CentralHQ.BossList.Keys);
		Assert.Equal(4, CentralHQ.AllPlayerInputs.Length);
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}
}
