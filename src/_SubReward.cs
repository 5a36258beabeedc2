/*
 * Rolls rewards from a tree of _SubReward entries. get_reward always grants entries at 100 percent
 * or more, and picks at most one entry below 100 by cumulative percent. set_reward rolls each
 * count and recurses into nested subItem lists, multiplying their counts.
 */
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


//보상정보
//보상량은 난수 범위로 나오게 됨
public struct _SubReward
{
	public int id;
	public string type;
	public ObscuredInt count;
	public ObscuredInt max;
	public float percent;
	public List<_SubReward> subItem;

	//보상을 지급하며, 확률 항목 중에서는 하나만 선택해서 지급
	public List<ItemUserData> get_reward()
	{
		List<ItemUserData> rewards=new List<ItemUserData>();

		// For example, percents 30 and 50 give thresholds 30 and 80. A roll of 45 picks the second
		// entry, and a roll of 85 picks neither.
		float percent_random=UnityEngine.Random.Range(0.0f, 99.0f);
		float percent_add=0.0f;
		bool check_break=false;

		for (int i=0; i<subItem.Count; i++)
		{
			_SubReward item=subItem[i];
			if (item.percent<100.0f)
			{
				if (check_break) continue;
				
				percent_add+=item.percent;
				if (percent_random<percent_add)
				{
					check_break=true;
					set_reward(ref rewards, item);
				}
			}
			else
			{
				set_reward(ref rewards, item);
			}
		}
		
		return rewards;
	}
	private void set_reward(ref List<ItemUserData> _rewards, _SubReward item)
	{
		int cnt=item.count;
		// The integer Random.Range excludes its upper bound, so count 1 and max 3 yields 1 or 2.
		if (item.max > cnt)
			cnt=UnityEngine.Random.Range(cnt, item.max);

		if (item.subItem != null && item.subItem.Count>0)
		{
			List<ItemUserData> subReward=item.get_reward();
			for (int i=0; i<subReward.Count; i++)
			{
				ItemUserData _item=subReward[i];
				// Nested counts scale by this roll, so a roll of 3 on a child of count 2 gives 6.
				_item.cnt=_item.cnt * cnt;
				_rewards.Add(_item);
			}
		}
		else
		{
			_rewards.Add(new ItemUserData(item.id, item.type, cnt, 0));
		}
	}
}
