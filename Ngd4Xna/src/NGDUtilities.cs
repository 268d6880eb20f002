namespace Ngd4Xna
{
	/// <summary>
	/// The engine speaks in integers where the wrappers speak in bools.
	/// </summary>
	internal static class NGDUtilities
	{
		public static int BoolToInt(bool value)
		{
			return value ? 1 : 0;
		}

		public static uint BoolToUInt(bool value)
		{
			return value ? 1u : 0u;
		}

		public static bool IntToBool(int value)
		{
			return value != 0;
		}
	}
}
