using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the event coupons the notice announces, by coupon key. Created on first use.
/// </summary>
public class PopupCoupon : PopupBase
{
	static PopupCoupon s_instance = null;

	public Dictionary<string, CouponGroupM> m_eventCoupon = new Dictionary<string, CouponGroupM>();

	public static PopupCoupon instance()
	{
		if (s_instance == null)
		{
			GameObject go = new GameObject();
			go.name = "PopupCoupon";
			s_instance = go.AddComponent(typeof(PopupCoupon)) as PopupCoupon;
		}
		return s_instance;
	}
}
