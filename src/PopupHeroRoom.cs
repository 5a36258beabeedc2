/// <summary>
/// The hero room. Of it, the table of spirit pieces needed for each level up is in use.
/// </summary>
public class PopupHeroRoom : PopupBase
{
	/// <summary>
	/// Pieces a spirit of the index's level needs for the next level.
	/// </summary>
	public static int[] s_needCardPerHonLevel = { 1, 2, 4, 6, 10, 15, 20, 30, 40, 60, 80 };
}
