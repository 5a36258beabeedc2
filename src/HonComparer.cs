using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Sorts item ids for descending order: a negative result puts x first, so higher level comes
/// first, then higher cost.
/// </summary>
public class HonComparer : IComparer
{
	/// <summary>
	/// 레벨 높은 순, 레벨이 같으면 비용 높은 순
	/// </summary>
	/// <param name="x"></param>
	/// <param name="y"></param>
    public int Compare(object x, object y )
    {		
		UnitUserData uud0 = DataManager.instance().get_unit_user_data( (int)x, "Hon", false);
		UnitUserData uud1 = DataManager.instance().get_unit_user_data((int)y, "Hon", false);

		_ItemInfo ii0 = ItemInfoLoader.instance().find_item_by_id((int)x, "Hon");
		_ItemInfo ii1 = ItemInfoLoader.instance().find_item_by_id((int)y, "Hon");
				
		// gLv is an ObscuredInt: the casts compare the plain levels, and equal levels fall through
		// to cost.
		if ((int)uud0.gLv < (int)uud1.gLv)
		{			
			return 1;
		}
		else if ((int)uud0.gLv == (int)uud1.gLv)
		{	
			// Cost is stored as text; int.Parse throws if it is missing or not a whole number.
			int costX = int.Parse( ii0.dicStat["cost"] );
			int costY = int.Parse( ii1.dicStat["cost"] );

			if(costX < costY)
			{
				return 1;			
			}
			else if (costX == costY)
			{
				return 0;
			}
			else
			{			
				return -1;
			}
		}		
		else
		{			
			return -1;
		}		
    }
}
