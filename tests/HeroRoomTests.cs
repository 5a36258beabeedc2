/*
 * Checks the hero-room data rules in a running lobby. A spirit card's level-up cue and slider
 * follow the pieces held against s_needCardPerHonLevel. A spirit can sit in only one slot. The
 * upgrade tables read back the expected values. Upgrade levels written by save_etc must survive a
 * restart from the same save.
 */
using UnityEngine;
using Xunit;

public class HeroRoomTests
{
	[Fact]
	public void J27_a_spirit_card_cues_a_level_up_once_it_has_enough_pieces_and_slots_hold_a_spirit_once()
	{
		string save = Phone.StartInLobby();
		ItemCard card = Object.Instantiate(Resources.Load<GameObject>("ui/ItemCard")).GetComponent<ItemCard>();
		UnitUserData hon = DataManager.instance().get_unit_user_data(13, "Hon");
		// For example, with a need of 5, four pieces leave the cue off, and one more reaches 5,
		// which shows it and fills the slider to 1.
		int need = PopupHeroRoom.s_needCardPerHonLevel[1];

		DataManager.instance().m_userData.add_item(new ItemUserData(13, "HonPiece", need - 1, 0));
		// The card is re-initialised after each add, so it reads the current piece count.
		card.init_hon(hon);
		Assert.False(card.m_slider.transform.Find("Raw_UP").gameObject.activeSelf);
		DataManager.instance().m_userData.add_item(new ItemUserData(13, "HonPiece", 1, 0));
		card.init_hon(hon);
		Assert.True(card.m_slider.transform.Find("Raw_UP").gameObject.activeSelf);
		Assert.Equal(1f, card.m_slider.value);
		Phone.Click("ItemCard(Clone)/Tooltip");
		Assert.Equal(LocalTextLoader.instance().get_string("how_get_hon_1"), Phone.Text("popupTooltip/Root/Text"));
		Phone.Click("popupTooltip/Btn_Touch");
		Assert.False(PopupManager.instance().is_show_popup());

		// Putting spirit 7 in slot 2 moves it out of slot 1, which falls back to 0, and placing it
		// in slot 0 clears slot 2 the same way.
		Globals.instance().set_hon_index(1, 7);
		Globals.instance().set_hon_index(2, 7);
		Assert.Equal(7, Globals.instance().thirdHonIndex);
		Assert.Equal(0, Globals.instance().secondHonIndex);
		Globals.instance().set_hon_index(0, 7);
		Assert.Equal(0, Globals.instance().thirdHonIndex);
		Globals.instance().set_hon_index(2, 7);
		// Spirit 7 is put back in the third slot first, so the restart checks that the slot
		// assignment is saved.
		Phone.StartInLobby(save);
		Assert.Equal(7, Globals.instance().thirdHonIndex);
		Phone.NoErrors();
	}

	[Fact]
	public void J28_the_upgrade_tables_are_read_and_upgrade_levels_are_saved()
	{
		string save = Phone.StartInLobby();
		UpgradeInfoLoader up = UpgradeInfoLoader.instance();
		Assert.Equal(3, up.find_skill_by_id(1, "Archer").levels.Count);
		Assert.True(up.find_skill_by_id(3, "Archer").isLocked);
		_UpgradeLevel level = up.find_level_by_id(2, 2, "Archer");
		// dicStat holds its values as strings, so the stat is compared with "20" and not with a
		// number.
		Assert.Equal("20", level.buffs[0].dicStat["buy_p"][0]);
		Assert.Equal("ArrowCost", level.buffs[0].target[0]);
		Assert.Equal(-1, level.buffs[0].skill);
		Assert.Equal(0, up.find_level_by_id(9, 1, "Archer").level);
		Assert.Equal(3, up.find_level_by_id(3, 1, "Archer").level);
		Assert.Equal(14, up.find_level_by_id(1, 3, "Cannon").needItems[0].id);
		Assert.Equal(500, up.find_unit_level_by_id(1, "Hero").money);

		DataManager.instance().add_upgrade_user_data(1, "Archer", 2);
		// save_etc writes the level into the save that StartInLobby(save) reloads next.
		DataManager.instance().save_etc();
		Phone.StartInLobby(save);
		Assert.Equal(2, (int)DataManager.instance().get_upgrade_user_data(1, "Archer").lv);

		// A level raised again is saved too.
		DataManager.instance().add_upgrade_user_data(1, "Archer", 3);
		DataManager.instance().save_etc();
		Phone.StartInLobby(save);
		Assert.Equal(3, (int)DataManager.instance().get_upgrade_user_data(1, "Archer").lv);
	}
}
