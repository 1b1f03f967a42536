// Stand-in for Unity's value enums (KeyCode, Space, flags and the like) that the game's scripts name.
namespace UnityEngine
{
	public enum KeyCode
	{
		Backspace = 8,
		Return = 13,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Backslash = 92,
		F12 = 293,
		LeftShift = 304,
	}

	public enum Space
	{
		Self = 1,
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	[System.Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1,
	}

	[System.Flags]
	public enum DepthTextureMode
	{
		Depth = 1,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2,
	}
}
