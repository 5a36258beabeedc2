/// <summary>
/// The build number of this app; the notice's "build" above it asks for an update.
/// </summary>
public static class CurrentBundleVersion
{
	public const int number = 1;
}
