/*
 * Publishers and unpublishers share a base supplying session, code and progress managers; Publish
 * takes a file name, and Unpublish also takes a directory to uncompress into.
 */
namespace TT {
    public interface ITTPublishBase {
        ISessionManager SessionManager { get; set; }
        ICodeManager CodeManager { get; set; }
        IProgressManager ProgressManager { get; set; }
    }

    public interface ITTPublisher : ITTPublishBase {
        void Publish(string fullFileName);
    }

    public interface ITTUnpublisher : ITTPublishBase {
        void Unpublish(string fullFileName, string uncompressDir);
    }
}
