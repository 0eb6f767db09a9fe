/*
 * Contract for a window that is given a session manager and a video manager.
 */
namespace TT
{
    public interface IInfoWindow
    {
        ISessionManager SessionManager { get; set; }
        IVideoManager VideoManager { get; set; }
    }
}
