namespace JRemoteForAndroid
{
	/// <summary>
	/// The app's Resource under this namespace: the nested Drawable, String, ... classes are
	/// inherited, so Resource.String.countingScan here is AndroidAccessControl's.
	/// </summary>
	class Resource : AndroidAccessControl.Resource
	{
	}
}
