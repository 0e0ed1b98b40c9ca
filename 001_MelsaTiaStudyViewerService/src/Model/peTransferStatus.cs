/*
 * Download states a queued study moves through, from None to Transferred.
 */
namespace MelsaTia.StudyViewerService.Model
{
    public enum peTransferStatus
    {
        None,
        InQueue,
        Transferring,
        Transferred,
        Error

    }
}
