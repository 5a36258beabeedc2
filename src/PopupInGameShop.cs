/*
 * Sells one in-game item as a five-pack priced from the InGameShop table and as a single priced
 * from the InGame table, both paid in gems. set_data stores the item ID, raises the blocker and
 * builds the UI. update_ui fills icons, names and prices, and disables any buy button whose price
 * exceeds the current gems. Each buy handler rechecks the price, deducts gems, adds items, saves,
 * then redraws this popup and the play scene's item UI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public class PopupInGameShop : PopupBase
{
    public GameObject m_blocker;
    public TextMeshProUGUI m_txtGems;
    public RawImage m_rawIcon5;
    public TextMeshProUGUI m_txtName5;
    public TextMeshProUGUI m_txtPrice5;
    public Button m_btnBuy5;

    public RawImage m_rawIcon1;
    public TextMeshProUGUI m_txtName1;
    public TextMeshProUGUI m_txtPrice1;
    public Button m_btnBuy1;

    /// <summary>
    /// Indexed directly by item ID, so only IDs 0 to 7 have an entry.
    /// </summary>
    static ObscuredInt[] s_shopList = new ObscuredInt[] {
            0,//00
            6,//01
            0,//02
            0,//03
            4,//04
            2,//05
            0,//06
            0//07
        };

    /// <summary>
    /// Set by set_data and read by every refresh and purchase; the InGame table row is this ID
    /// minus one, so ID 1 maps to row 0.
    /// </summary>
    ObscuredInt m_itemID = 0;
    void Start()
    {
    }

	private void OnDisable()
	{
        m_blocker.SetActive(false);
    }

    public void set_data(int _itemID)
    {
        m_blocker.SetActive(true);

        m_itemID = _itemID;

        update_ui();
    }

    public void on_update_ui()
    {
        if (gameObject.activeSelf)
        {
            update_ui();
        }
    }

    void update_ui()
    {
        m_txtGems.text = Globals.instance().curGems.ToString("n0");

        int _ingameIndex = m_itemID - 1;
        _ItemInfo _inGameInfo = ItemInfoLoader.instance().m_items["InGame"][_ingameIndex];

        // A closed item returns early, so every widget keeps whatever the previous call wrote.
        if (_inGameInfo.isOpen == false)
        {
            return;
        }

        // For item 1, s_shopList[1] is 6, giving shop row 5; an ID whose entry is 0 yields -1
        // here, and such an item is offered only singly.
        int _ingameShopIndex = s_shopList[m_itemID] - 1;
        m_btnBuy5.gameObject.SetActive(_ingameShopIndex >= 0);
        // Without a bundle row, the five-pack falls back to the single item's info while its
        // button stays hidden.
        _ItemInfo _inGameShopInfo = _ingameShopIndex >= 0 ? ItemInfoLoader.instance().m_items["InGameShop"][_ingameShopIndex] : _inGameInfo;

        m_rawIcon5.texture = BundleManager.instance().load_resource<Texture>("image", _inGameInfo.strPicFile, "/03_Item/");
        m_txtName5.text = LocalTextLoader.instance().get_string(_inGameInfo.type + ".name" + _inGameInfo.id) + "x5";
        m_txtPrice5.text = _inGameShopInfo.nSale.ToString("n0");
        // Re-enabled first so the button recovers once gems reach the price: 300 gems against a
        // price of 250 leaves it enabled.
        m_btnBuy5.interactable = true;
        if (Globals.instance().curGems < _inGameShopInfo.nSale)
        {
            m_btnBuy5.interactable = false;
        }

        m_rawIcon1.texture = BundleManager.instance().load_resource<Texture>("image", _inGameInfo.strPicFile, "/03_Item/");
        m_txtName1.text = LocalTextLoader.instance().get_string(_inGameInfo.type + ".name" + _inGameInfo.id) + "x1";
        m_txtPrice1.text = _inGameInfo.nSale.ToString("n0");
        m_btnBuy1.interactable = true;
        if (Globals.instance().curGems < _inGameInfo.nSale)
        {
            m_btnBuy1.interactable = false;
        }
    }

    public void on_btn_buy_5()
    {
        int _ingameShopIndex = s_shopList[m_itemID] - 1;
        _ItemInfo _info = ItemInfoLoader.instance().m_items["InGameShop"][_ingameShopIndex];

        // Rechecks gems at click time; on a shortfall it shows a ticker message and disables the
        // button until the next update_ui.
        if (Globals.instance().curGems < _info.nSale)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            m_btnBuy5.interactable = false;
            return;
        }

        Globals.instance().curGems -= _info.nSale;
        DataManager.instance().m_userData.add_item(m_itemID, "InGame", 5, 0);
        // Gems are deducted and items added before saving, so the save holds both changes.
        DataManager.instance().save_etc();

        update_ui();

        // Refreshes the play scene's item display so the new count also shows outside the popup.
        KgGameLogic.instance().m_scenePlay.refresh_item_ui();
    }

    /// <summary>
    /// Mirrors the five-pack path, but prices from the InGame row and adds one item.
    /// </summary>
    public void on_btn_buy_1()
    {
        int _ingameIndex = m_itemID - 1;
        _ItemInfo _info = ItemInfoLoader.instance().m_items["InGame"][_ingameIndex];

        if (Globals.instance().curGems < _info.nSale)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            m_btnBuy1.interactable = false;
            return;
        }

        Globals.instance().curGems -= _info.nSale;
        DataManager.instance().m_userData.add_item(m_itemID, "InGame", 1, 0);
        DataManager.instance().save_etc();

        update_ui();

        KgGameLogic.instance().m_scenePlay.refresh_item_ui();
    }
}
