/*
 * Four stages, the start and end of downloading and of unpacking.
 */
namespace TT
{
	public enum UpdateMode
	{
		DownloadStarting,
		DownloadEnding,
		UnpackStarting,
		UnpackEnding
	}
}
