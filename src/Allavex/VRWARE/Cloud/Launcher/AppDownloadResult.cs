/*
 * Lists the outcomes of a download request, including missing files, low space, pause, cancel and
 * task limits. Unknown is zero.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppDownloadResult
    {
        Unknown,
        NotFound,
        NotEnoughFreeSpace,
        AlreadyDownloading,
        Downloading,
        Success,
        Failed,
        Cancel,
        Pause,
        DownloadTaskLimit,
        NotMatchFile
    }
}
