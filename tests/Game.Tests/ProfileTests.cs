/*
 * Checks the player profile on a booted game. Values set on App.User are saved, the game is
 * rebooted, and the loaded profile is compared against them. A truncated save file is shown to
 * fall back to the earlier save, and XP gains are checked for level-ups and their rewards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests : GameTest
	{
		/// <summary>
		/// First throws if no airplane data in the inventory has this id.
		/// </summary>
		private static AirplaneData Airplane(string id)
		{
			return App.User.Inventory.GetItemsData<AirplaneData>().First(a => a.UniqueId == id);
		}

		[Fact]
		public void J2_SaveAndLoad()
		{
			Boot();
			// Kept to check its stars and that it is still the selected level after loading.
			var mission = (MissionData)App.User.Regions[0][1];
			App.User.SoftCurrency = 1234;
			App.User.XP = 150;
			App.User.LotteryTickets = 7;
			App.User.Inventory.Add(Airplane("cessna"));
			App.User.SelectedAirplane = Airplane("cessna");
			App.User.Regions[0].Unlock();
			App.User.Regions.SelectedLevel = mission;
			// Win(true, false, true) yields two stars, which is also the total stars after the
			// reload.
			mission.Win(true, false, true);
			App.User.ControlTypeArcade = false;
			App.AudioEnabled = false;
			App.SaveGame();

			Reboot();

			mission = (MissionData)App.User.Regions[0][1];
			Assert.Equal(1234 + 100, App.User.SoftCurrency); // the level-up to pilot level 2 pays 100
			Assert.Equal(150, App.User.XP);
			Assert.Equal(7, App.User.LotteryTickets);
			Assert.True(App.User.Inventory.Contains(Airplane("cessna")));
			Assert.Equal("cessna", App.User.SelectedAirplane.UniqueId);
			Assert.True(App.User.Regions[0].IsUnlocked);
			Assert.False(App.User.Regions[1].IsUnlocked);
			Assert.True(mission.IsCompleted);
			Assert.Equal(2, mission.NumberOfStars);
			Assert.Equal(2, App.User.TotalStars());
			Assert.Same(mission, App.User.Regions.SelectedLevel);
			Assert.False(App.User.ControlTypeArcade);
			Assert.False(App.AudioEnabled);
			Assert.True(AudioListener.pause);
		}

		[Fact]
		public void DamagedSaveFallsBackToTheBackup()
		{
			Boot();
			App.User.SoftCurrency = 800;
			App.SaveGame();
			App.User.SoftCurrency = 900;
			App.SaveGame();
			string file = Path.Combine(DataPath, "profile.bin");
			// Keeps only the first 20 bytes of the latest save (900 coins). The reboot then loads
			// the earlier save of 800.
			File.WriteAllBytes(file, File.ReadAllBytes(file).Take(20).ToArray());

			Reboot();

			Assert.Equal(800, App.User.SoftCurrency);
		}

		[Fact]
		public void PilotLevelUpGivesItsRewardsOnce()
		{
			Boot();
			int levelUps = 0;
			App.User.EventLevelUP += level => levelUps++;

			// 90 XP stays at level 1. Reaching 340 crosses two levels at once and fires the event
			// twice.
			App.User.XP += 90;
			Assert.Equal(1, App.User.Level);
			App.User.XP += 250;

			Assert.Equal(3, App.User.Level);
			Assert.Equal(2, levelUps);
			Assert.True(App.User.LeveledUp);
			// The totals read as a start of 500 coins and 1 ticket, plus 100 coins and 1 ticket
			// for level 2 and 250 coins and 2 tickets for level 3.
			Assert.Equal(500 + 100 + 250, App.User.SoftCurrency);
			Assert.Equal(1 + 1 + 2, App.User.LotteryTickets);
			// At 340 XP the progress is 0.1, compared to three decimals.
			Assert.Equal(0.1f, App.User.ProgressForXP(340), 3);
		}
	}
}
