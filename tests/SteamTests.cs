/*
 * Places a 48-byte all-zero stats file in a fresh save's cloud folder, then checks that booting
 * yields no weapon statistics and no exceptions.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SteamTests {
	[Fact]
	public void DamagedStatsFileIsIgnoredAtStart() {
		string save = Path.Combine(Path.GetTempPath(), "tf-tests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(save, "cloud"));
		File.WriteAllBytes(Path.Combine(save, "cloud", "wstaprog.cfg"), new byte[48]);
		Run.Boot(save);
		Assert.Empty(GameStats.WeaponStatistics);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
