// Stand-in for Unity's Handheld (the device's full-screen movie player): no device plays here, the call logs the movie and returns at once, as if it had ended.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode { }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Debug.Log("PlayFullScreenMovie " + path + " (" + controlMode + ")");
			return true;
		}
	}
}
