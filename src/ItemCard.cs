/*
 * Fills one card UI for an item, unit or monster. Each init variant looks up the entry by id and
 * type through ItemInfoLoader and returns early, leaving the card as it was, when the found id is
 * zero or below. Otherwise it loads the icon from a bundle folder chosen by type and sets the
 * slider, count text, cost panel, level text and stars. init_hon, init_hon_with_name and
 * init(UnitUserData) also store the entry's id and type, which on_btn_tooltip later reads to pick
 * a help text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class ItemCard : MonoBehaviour
{
	
	public RawImage m_rawIcon;
	public Slider m_slider;
	public TextMeshProUGUI m_textValue;
	public Text m_cost;
	public Text m_level;
	public Text m_text;
	/// <summary>
	/// Nothing in this class turns these on; every branch that touches them hides all of them.
	/// </summary>
	public GameObject[] m_stars;
	public GameObject m_cover;
	public RawImage m_rawNew;
	public Button m_tooltip;

	/// <summary>
	/// Set only by init_hon, init_hon_with_name and init(UnitUserData), and read only by
	/// on_btn_tooltip; until one of those runs, no tooltip case matches.
	/// </summary>
	private int m_id;
	private string m_type = string.Empty;

	private void Start() 
    {
    }
    
	/// <summary>
	/// Shows an owned item with its count. Money, Food and the default branch behave the same: icon
	/// from /03_Item/, cost panel and stars hidden. HonPiece instead uses a /Picture/ icon, the
	/// cost of the "Hon" entry with the same id and the level of the user's Hon unit.
	/// </summary>
	public void init( ItemUserData _itemData )
	{
		_ItemInfo tmpItemInfo = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( tmpItemInfo.id <= 0 )
		{
			return;
		}
		
		switch( _itemData.type )
		{
			case "Money" :
			{
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/03_Item/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
			case "Food" :
			{
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/03_Item/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
			case "HonPiece" :
			{
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/Picture/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				
				_ItemInfo honItemInfo = ItemInfoLoader.instance().find_item_by_id( _itemData.id, "Hon" );
				// With no Hon entry the method stops after the count is shown, so the cost panel
				// and stars keep their previous state.
				if( honItemInfo.id <= 0 )
				{
					return;
				}
				
				m_cost.transform.parent.gameObject.SetActive( true );
				m_cost.text = honItemInfo.dicStat[ "cost" ];
				
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
				
				if( m_level != null )
				{
					UnitUserData unitData = DataManager.instance().get_unit_user_data( tmpItemInfo.id, "Hon", false );
					if( unitData != null )
						m_level.text = "Lv." + unitData.gLv;
				}
			}
			break;
			default :
			{
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/03_Item/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Like init(ItemUserData) but for a reward tied to a level: the cover shows while _curLevel is
	/// below _itemLevel.level, so current 3 with required 5 is covered and current 5 is not.
	/// </summary>
	public void init( ItemUserData _itemData, _ItemLevel _itemLevel, int _curLevel )
	{
		_ItemInfo tmpItemInfo = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( tmpItemInfo.id <= 0 )
		{
			return;
		}
		
		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/Picture/" );
		
		m_cover.SetActive( _curLevel < _itemLevel.level );

		switch( _itemData.type )
		{
			case "HonPiece" :
			{
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				
				// As in init(ItemUserData), the cost shown comes from the matching "Hon" entry.
				_ItemInfo honItemInfo = ItemInfoLoader.instance().find_item_by_id( _itemData.id, "Hon" );
				if( honItemInfo.id <= 0 )
				{
					return;
				}
				
				m_cost.transform.parent.gameObject.SetActive( true );
				m_cost.text = honItemInfo.dicStat[ "cost" ];
				
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
				
				if( m_level != null )
				{
					UnitUserData unitData = DataManager.instance().get_unit_user_data( tmpItemInfo.id, "Hon", false );
					if( unitData != null )
						m_level.text = "Lv." + unitData.gLv;
				}
			}
			break;
			default :
			{
				// Other items take their icon from the item folder, as in init(ItemUserData).
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/03_Item/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty + _itemData.cnt;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
		}
	}

	/// <summary>
	/// Shows a hon with a progress bar of pieces toward its next level. Other types get the icon,
	/// an empty count text and no bar or cost.
	/// </summary>
	public void init_hon( UnitUserData _itemData )
	{
		_ItemInfo hon = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( hon.id <= 0 )
		{
			return;
		}

		m_id = hon.id;
		m_type = hon.type;
		
		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", hon.strPicFile, "/Picture/" );
		
		switch( _itemData.type )
		{
			case "Hon":
			{
				m_slider.gameObject.SetActive( true );
				m_text.gameObject.SetActive( false );
				m_cost.transform.parent.gameObject.SetActive( true );
				
				int honID = _itemData.id;
				ItemUserData honPiece = DataManager.instance().m_userData.find_item( honID, "HonPiece", true );

				m_rawNew.gameObject.SetActive( false );
				// A level 0 hon with at least one piece is unlocked here: level and exp become 1,
				// one piece is removed from the user's items and the new badge shows. Later calls
				// skip this block.
				if( _itemData.gLv == 0 && honPiece.cnt > 0 )
				{
					m_rawNew.gameObject.SetActive( true );
					_itemData.gLv = 1;
					_itemData.gExp = 1;
					DataManager.instance().m_userData.delete_item( honPiece, 1 );
				}

				m_cover.SetActive( _itemData.gLv <= 0 );
				
				// Raw_UP is an optional child of the slider found by name; it stays hidden unless
				// the gauge below is full.
				Transform LvUp = m_slider.transform.Find( "Raw_UP" );
				if( LvUp )
				{
					LvUp.gameObject.SetActive( false );
				}
				
				if( _itemData.gLv >= 10 )
				{
					m_textValue.text = "MAX";
					m_slider.value = 1.0f;
				}
				else if( _itemData.gLv > 0 )
				{
					// Pieces needed are indexed by the current level. If the table gives 10, 7
					// pieces give 0.7 with a blue bar and "7/10"; 12 pieces give 1.2, so the bar
					// is held at 1.0, turns orange and the arrow starts bobbing.
					int needPieceForLevelUp = PopupHeroRoom.s_needCardPerHonLevel[( int )_itemData.gLv];
					float gauge = ( int )honPiece.cnt / ( float )needPieceForLevelUp;
					// Enough pieces for the next level (gauge 1.0 or more) show the level-up cue.
					if( gauge >= 1.0f )
					{
						m_slider.value = 1.0f;
						m_slider.fillRect.GetComponent< Image >().color = new Color( 255.0f / 255.0f, 125.0f / 255.0f, 47.0f / 255.0f );
						if( LvUp )
						{
							LvUp.gameObject.SetActive( true );
							// DOKill stops any tween already on the arrow, so a repeated init does
							// not stack a second endless yoyo loop.
							LvUp.DOKill();
							LvUp.DOLocalMoveY( 24.0f, 0.625f ).SetEase( Ease.InBack ).SetLoops( -1, LoopType.Yoyo );
						}
					}
					else
					{
						m_slider.fillRect.GetComponent< Image >().color = new Color( 24.0f / 255.0f, 130.0f / 255.0f, 230.0f / 255.0f );
						m_slider.value = gauge;
					}
					m_textValue.text = honPiece.cnt.ToString() + "/" + needPieceForLevelUp;
				}
				else
				{
					// At level 0 this is reached only with no pieces, since the unlock block
					// raised level 0 with pieces to 1; one piece unlocks, hence "/1".
					m_slider.value = 0.0f;
					m_textValue.text = honPiece.cnt.ToString() + "/1";
				}
				m_cost.text = hon.dicStat[ "cost" ];

				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}

				if( _itemData.gLv == 0 )
				{
					m_level.text = string.Empty;
				}
				else
				{
					m_level.text = "Lv." + _itemData.gLv;
				}
			}
			break;
			default :
			{
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
		}
	}

	/// <summary>
	/// Same lookup and unlock step as init_hon, including the level and piece change, but shows the
	/// localized name in m_text instead of a progress bar.
	/// </summary>
	public void init_hon_with_name( UnitUserData _itemData )
	{
		_ItemInfo hon = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( hon.id <= 0 )
		{
			return;
		}
		
		m_id = hon.id;
		m_type = hon.type;

		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", hon.strPicFile, "/Picture/" );
		
		switch( _itemData.type )
		{
			case "Hon":
			{
				m_slider.gameObject.SetActive( false );
				m_textValue.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_cost.transform.parent.gameObject.SetActive( true );
				
				int honID = _itemData.id;
				ItemUserData honPiece = DataManager.instance().m_userData.find_item( honID, "HonPiece", true );

				m_rawNew.gameObject.SetActive( false );
				if( _itemData.gLv == 0 && honPiece.cnt > 0 )
				{
					m_rawNew.gameObject.SetActive( true );
					_itemData.gLv = 1;
					_itemData.gExp = 1;
					DataManager.instance().m_userData.delete_item( honPiece, 1 );
				}

				m_cover.SetActive( _itemData.gLv <= 0 );
				m_text.text = LocalTextLoader.instance().get_string( "mon" + honID + ".name" );
				m_cost.text = hon.dicStat[ "cost" ];
				

				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}

				if( _itemData.gLv == 0 )
				{
					m_level.text = string.Empty;
				}
				else
				{
					m_level.text = "Lv." + _itemData.gLv;
				}
			}
			break;
			default :
			{
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Handles only "Mercenary": cover at level 0 or below, localized name in m_textValue, empty
	/// level text at level 0. Other types get just the icon and stored id and type.
	/// </summary>
	public void init( UnitUserData _itemData )
	{
		_ItemInfo hon = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( hon.id <= 0 )
		{
			return;
		}
		
		m_id = hon.id;
		m_type = hon.type;
		
		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", hon.strPicFile, "/Picture/" );

		switch( _itemData.type )
		{
			case "Mercenary":
			{
				m_cover.SetActive( _itemData.gLv <= 0 );
				m_textValue.text = LocalTextLoader.instance().get_string( "Mercenary" + _itemData.id + ".name" );
				if( _itemData.gLv == 0 )
				{
					m_level.text = string.Empty;
				}
				else
				{
					m_level.text = "Lv." + _itemData.gLv;
				}
			}
			break;
		}
	}

	/// <summary>
	/// "Monster" is looked up as the "Hon" entry, but the switch tests the original _type, so only
	/// "Monster" sets the cover and name.
	/// </summary>
	public void init( int _id, string _type )
	{
		string type = _type;
		
		if( type == "Monster" )
		{
			type = "Hon";
		}
		
	    _ItemInfo honInfo = ItemInfoLoader.instance().find_item_by_id( _id, type );
		if( honInfo.id <= 0 )
		{
			return;
		}

		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", honInfo.strPicFile, "/Picture/" );

		switch( _type )
		{
			case "Monster":
			{
				bool hideInfo = Globals.instance().get_showMonsterInfo( "mon" + _id ) == "0";
				m_cover.SetActive( hideInfo );
				m_text.text = LocalTextLoader.instance().get_string( "mon" + _id + ".name" );
			}
			break;
		}
	}

	/// <summary>
	/// Piece progress for a pet level slot, with the same level-based cover as the reward init.
	/// Unlike init_hon, the needed count comes from the hon's own level table, there is no colour
	/// or arrow, and user data is not changed.
	/// </summary>
	public void init_pet_hon( UnitUserData _itemData, _ItemLevel _itemLevel, int _curLevel )
	{
		_ItemInfo tmpItemInfo = ItemInfoLoader.instance().find_item_by_id( _itemData.id, _itemData.type );
		if( tmpItemInfo.id <= 0 )
		{
			return;
		}
		
		m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/Picture/" );
		
		m_cover.SetActive( _curLevel < _itemLevel.level );
		
		switch( _itemData.type )
		{
			case "Hon" :
			{
				m_slider.gameObject.SetActive( true );
				m_text.gameObject.SetActive( false );
				m_cost.transform.parent.gameObject.SetActive( true );

				int honID = _itemData.id;
				ItemUserData honPiece = DataManager.instance().m_userData.find_item( honID, "HonPiece", true );
				
				if( _itemData.gExp > 0 )
				{
					int needPieceForLevelUp;
					_ItemLevel levelInfo = tmpItemInfo.levels[ ( int )_itemData.gLv ];
					// Pieces needed come from the "piece" entry of level gLv, parsed as an
					// integer: with 8 needed, 4 pieces give 0.5 and "4/8", while 10 pieces cap the
					// bar at 1.0 and read "10/8".
					needPieceForLevelUp = int.Parse( levelInfo.dicInfo[ "piece" ] );

					float gauge = ( int )honPiece.cnt / ( float )needPieceForLevelUp;
					if( gauge > 1.0f )
					{
						m_slider.value = 1.0f;
					}
					else
					{
						m_slider.value = gauge;
					}
					m_textValue.text = honPiece.cnt.ToString() + "/" + needPieceForLevelUp;
				}
				else
				{
					m_slider.value = 0.0f;
					m_textValue.text = honPiece.cnt.ToString() + "/1";
				}
				m_cost.text = tmpItemInfo.dicStat[ "cost" ];
				
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
				
				if( m_level != null )
				{
					m_level.text = "Lv." + _itemData.gLv;
				}
			}
			break;
			default :
			{
				m_rawIcon.texture = BundleManager.instance().load_resource< Texture >( "image", tmpItemInfo.strPicFile, "/03_Item/" );
				m_slider.gameObject.SetActive( false );
				m_text.gameObject.SetActive( true );
				m_text.text = string.Empty;
				m_cost.transform.parent.gameObject.SetActive( false );
				for( int i = 0; i < m_stars.Length; ++i )
				{
					m_stars[i].gameObject.SetActive( false  );
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Mercenaries use a key built from their id; hon ids are grouped into five shared keys. Any
	/// other id or type leaves the key empty and opens nothing.
	/// </summary>
	public void on_btn_tooltip()
	{
		string tooltipKey = string.Empty;
		if( m_type == "Mercenary" )
		{
			tooltipKey = "how_get_mer_" + m_id;
		}
		else if( m_type == "Hon" )
		{
			if( m_id == 5 || m_id == 13 )
			{
				tooltipKey = "how_get_hon_1";
			}
			else if( m_id == 1 || m_id == 24 )
			{
				tooltipKey = "how_get_hon_2";
			}
			else if( m_id == 3 || m_id == 6 || m_id == 14 || m_id == 20 )
			{
				tooltipKey = "how_get_hon_3";
			}
			else if( m_id == 2 || m_id == 7 || m_id == 8 || m_id == 15 )
			{
				tooltipKey = "how_get_hon_4";
			}
			else if( m_id == 12 || m_id == 23 || m_id == 25 )
			{
				tooltipKey = "how_get_hon_5";
			}
		}
		
		if( tooltipKey != string.Empty )
		{
            PopupManager.instance().on_add_popup( "popupTooltip" );
            // curPopup is read right after on_add_popup, and text is set only when that object has
            // a PopupTooltip; it is placed at this card's position.
            PopupTooltip popupTooltip = PopupManager.instance().curPopup.GetComponent< PopupTooltip >();
            if( popupTooltip )
            {
				popupTooltip.set_key( LocalTextLoader.instance().get_string( tooltipKey ), transform.position, new Vector3( 0.0f, 180.0f ), true );
			}
		}
	}
}
