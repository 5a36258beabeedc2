/*
 * Checks how the profile is kept in files and PlayerPrefs. A value changed in Globals is written
 * with no explicit save call, and each save goes to the other file of a pair and flips a flag key.
 * A restart reads only the flagged file, and it falls back to a fresh object when the data cannot
 * be read.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	[Fact]
	public void J3_a_new_profile_is_saved_and_the_next_start_loads_it()
	{
		string save = Phone.StartInLobby();
		DataManager dm = DataManager.instance();
		int key = dm.m_secureData.secureKey;
		string name = dm.m_secureData.name;
		Assert.NotEqual(0, key);
		Assert.NotNull(dm.get_unit_user_data(1, "Hero"));
		Assert.NotNull(dm.get_unit_user_data(1, "Mercenary"));
		// A new profile holds 26 "Hon" units, and unit 13 is at gLv 1.
		Assert.Equal(26, dm.m_userData.m_units["Hon"].Count);
		Assert.Equal(1, (int)dm.get_unit_user_data(13, "Hon").gLv);
		Assert.Equal(0, (int)Globals.instance().curGold);

		Globals.instance().curGold += 250;
		Globals.instance().firstHonIndex = 5;

		Phone.StartInLobby(save);
		dm = DataManager.instance();
		Assert.Equal(key, (int)dm.m_secureData.secureKey);
		Assert.Equal(name, (string)dm.m_secureData.name);
		Assert.Equal(250, (int)Globals.instance().curGold);
		Assert.Equal(5, Globals.instance().firstHonIndex);
		Assert.Equal(1, (int)dm.get_unit_user_data(13, "Hon").gLv);
		Assert.False(Globals.instance().firstRun);
		Phone.NoErrors();
	}

	[Fact]
	public void Each_checked_save_writes_the_other_file_of_the_pair_and_a_load_reads_the_flagged_one()
	{
		string save = Phone.StartInLobby();
		int first = PlayerPrefs.GetInt("EuserData1", 0);
		// No save is called here, so the changed flag shows that raising curGold writes the
		// wallet.
		Globals.instance().curGold += 10;
		int second = PlayerPrefs.GetInt("EuserData1", 0);
		Assert.NotEqual(first, second);
		Assert.Equal(second, PlayerPrefs.GetInt("SuserData1", 0));
		Assert.True(File.Exists(Path.Combine(save, "userData1.dat")));
		Assert.True(File.Exists(Path.Combine(save, "BuserData1.dat")));

		Globals.instance().curGold += 10;
		// Two saves bring the flag back to first. By the next test's mapping, flag 0 means
		// userData1.dat, so when first is 0 the line below corrupts BuserData1.dat, and
		// userData1.dat otherwise.
		Assert.Equal(first, PlayerPrefs.GetInt("EuserData1", 0));
		// The file not flagged holds the older wallet; the load must not read it.
		File.WriteAllBytes(Path.Combine(save, first == 0 ? "BuserData1.dat" : "userData1.dat"), new byte[] { 1, 2, 3 });

		Phone.StartInLobby(save);
		// 20 is both increments of 10, so the newer flagged file was read and the corrupted one
		// ignored.
		Assert.Equal(20, (int)Globals.instance().curGold);
		Phone.NoErrors();
	}

	[Fact]
	public void A_damaged_or_empty_save_file_loads_as_a_fresh_object()
	{
		string save = Phone.StartInLobby();
		DataManager.instance().m_userData.add_item(new ItemUserData(1, "InGame", 3, 0));
		DataManager.instance().save_etc();
		Globals.instance().curGold += 100;
		string items = PlayerPrefs.GetInt("EuserEtcData1", 0) == 1 ? "BuserEtcData1.dat" : "userEtcData1.dat";
		string wallet = PlayerPrefs.GetInt("EuserData1", 0) == 1 ? "BuserData1.dat" : "userData1.dat";
		// Sixty-four zero bytes in the items file and an empty wallet file give two kinds of
		// unreadable data.
		File.WriteAllBytes(Path.Combine(save, items), new byte[64]);
		File.WriteAllBytes(Path.Combine(save, wallet), new byte[0]);

		Phone.StartInLobby(save);
		Assert.Null(DataManager.instance().m_userData.find_item(1, "InGame"));
		Assert.Equal(0, (int)Globals.instance().curGold);
		// A fresh wallet reads firstHonIndex 13 and no gold, so the 100 added before is gone.
		Assert.Equal(13, Globals.instance().firstHonIndex);
		Phone.NoErrors();
	}
}
