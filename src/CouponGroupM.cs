/// <summary>
/// The group of an event coupon and its index within the group.
/// </summary>
public class CouponGroupM
{
	public string group;
	public int index;
}
