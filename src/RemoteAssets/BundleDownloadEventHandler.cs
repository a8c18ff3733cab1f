/*
 * Defines the signature of handlers that receive bundle download arguments.
 */
namespace RemoteAssets
{
    public delegate void BundleDownloadEventHandler(BundleDownloadEventArgs args);
}
