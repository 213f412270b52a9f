/*
 * Exercises the save format from both ends: a SaveDocument pairs a version with a SaveObject tree,
 * is written by Save or ToRawBytes and read back by Load or FromRawBytes, and each test checks
 * what comes back. Disk tests write under the host's DataPath, where Save leaves its data at the
 * path plus ".bin". When that file is damaged or deleted, Load returns the previous save; with a
 * wrong or absent key it returns null. Raw-byte tests show key names stored once and null entries
 * dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BRIBEVEL.Core;
using Xunit;

namespace Game.Tests
{
	public class SaveDocumentTests : HostTest
	{
		/// <summary>
		/// Save and Load must be given the same bytes; any other key, or none at all, makes Load
		/// return null.
		/// </summary>
		private static readonly byte[] Key = { 11, 22, 33, 44, 55, 66, 77, 88 };

		private string SavePath { get { return Path.Combine(DataPath, "profile"); } }

		/// <summary>
		/// Builds a version 3 document with one value of each kind the round trip checks: int,
		/// bool, string, float, a date stored through SaveUtils, and an array of three objects
		/// whose Id runs plane0 to plane2 and Amount 1 to 3.
		/// </summary>
		private static SaveDocument Profile(int coins)
		{
			var inventory = new SaveArray();
			for (int i = 0; i < 3; i++) {
				inventory.Add(new SaveObject { ["Id"] = "plane" + i, ["Amount"] = i + 1 });
			}
			var root = new SaveObject {
				["Coins"] = coins,
				["Arcade"] = true,
				["Pilot"] = "ace",
				["Speed"] = 0.25f,
				["LotteryDate"] = SaveUtils.SaveDateTime(new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc)),
				["Inventory"] = inventory,
			};
			return new SaveDocument(3, root);
		}

		[Fact]
		public void ProfileTreeRoundTripsThroughAnEncryptedFile()
		{
			Assert.True(Profile(1500).Save(SavePath, Key));
			// The item ids must not appear as readable ASCII in the file, so its contents are not
			// stored as plain text.
			Assert.DoesNotContain("plane", Encoding.ASCII.GetString(File.ReadAllBytes(SavePath + ".bin")));

			SaveDocument doc = SaveDocument.Load(SavePath, Key);

			Assert.Equal(3, doc.Version);
			Assert.Equal(1500, (int)doc.Root["Coins"]);
			Assert.True((bool)doc.Root["Arcade"]);
			Assert.Equal("ace", (string)doc.Root["Pilot"]);
			Assert.Equal(0.25f, (float)doc.Root["Speed"]);
			Assert.Equal(new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc), SaveUtils.LoadDateTime(doc.Root["LotteryDate"]));
			var inventory = (SaveArray)doc.Root["Inventory"];
			Assert.Equal(new[] { "plane0", "plane1", "plane2" }, inventory.Select(i => (string)((SaveObject)i)["Id"]));
			Assert.Equal(3, (int)((SaveObject)inventory[2])["Amount"]);
		}

		[Fact]
		public void AnEncryptingStreamLeavesTheWrittenBufferPlain()
		{
			byte[] data = Encoding.ASCII.GetBytes("plane0");
			var file = new MemoryStream();

			new SaveStream(file, Key).Write(data, 0, data.Length);

			Assert.Equal("plane0", Encoding.ASCII.GetString(data));
			Assert.NotEqual(data, file.ToArray());
		}

		[Fact]
		public void CreationDateOfAMissingSaveIsTheGivenDefault()
		{
			var fallback = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc);

			Assert.Equal(fallback, SaveDocument.GetCreationDateUtc(SavePath, fallback));
		}

		[Fact]
		public void DamagedOrMissingFileFallsBackToTheBackup()
		{
			Profile(100).Save(SavePath, Key);
			Profile(200).Save(SavePath, Key);
			byte[] bytes = File.ReadAllBytes(SavePath + ".bin");
			// Flipping the third-to-last byte damages the newest save (200 coins). Load then
			// returns the earlier one with 100, and does so again once the file is deleted.
			bytes[bytes.Length - 3] ^= 0xFF;
			File.WriteAllBytes(SavePath + ".bin", bytes);

			Assert.Equal(100, (int)SaveDocument.Load(SavePath, Key).Root["Coins"]);

			File.Delete(SavePath + ".bin");
			Assert.Equal(100, (int)SaveDocument.Load(SavePath, Key).Root["Coins"]);
		}

		[Fact]
		public void WrongOrMissingKeyDoesNotLoad()
		{
			Profile(100).Save(SavePath, Key);

			Assert.Null(SaveDocument.Load(SavePath, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
			Assert.Null(SaveDocument.Load(SavePath));
		}

		[Fact]
		public void RepeatedKeysAreWrittenOnceAndResolvedOnRead()
		{
			var items = new SaveArray();
			for (int i = 0; i < 20; i++) {
				items.Add(new SaveObject { ["Amount"] = i, ["Completed"] = i % 2 == 0 });
			}
			byte[] raw = new SaveDocument(1, new SaveObject { ["Levels"] = items, ["Amount"] = 99 }).ToRawBytes();

			string text = Encoding.ASCII.GetString(raw);
			// Splitting on the name leaves one piece after it only if "Amount" occurs once,
			// although the root and all 20 items use it.
			Assert.Single(text.Split("Amount").Skip(1));

			SaveObject root = SaveDocument.FromRawBytes(raw).Root;
			var levels = (SaveArray)root["Levels"];
			Assert.Equal(Enumerable.Range(0, 20), levels.Select(l => (int)((SaveObject)l)["Amount"]));
			// Item 19 was stored with 19 % 2 == 0, which is false.
			Assert.False((bool)((SaveObject)levels[19])["Completed"]);
			Assert.Equal(99, (int)root["Amount"]);
		}

		[Fact]
		public void EmptyEntriesAreLeftOutWithoutUnsettlingTheRest()
		{
			var planes = new SaveArray();
			planes.Add(null);
			planes.Add("cub");
			var root = new SaveObject { ["Stats"] = new SaveObject { ["Gone"] = null, ["Coins"] = 7 }, ["Planes"] = planes, ["Pilot"] = "ace" };

			SaveObject read = SaveDocument.FromRawBytes(new SaveDocument(1, root).ToRawBytes()).Root;

			var stats = (SaveObject)read["Stats"];
			Assert.False(stats.Has("Gone"));
			Assert.Equal(7, (int)stats["Coins"]);
			Assert.Equal(new[] { "cub" }, ((SaveArray)read["Planes"]).Select(p => (string)p));
			Assert.Equal("ace", (string)read["Pilot"]);
		}
	}
}
