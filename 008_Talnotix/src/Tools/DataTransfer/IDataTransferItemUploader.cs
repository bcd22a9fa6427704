/*
 * Uploads a single transfer item. It reports status changes through a callback that carries the
 * item, a DataTransferFileStatus and a message, and it honours a bandwidth cap and a cancellation
 * token. The two flags control metadata-file use and overwriting. Implementations are disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talnotix.Tools.DataTransfer
{
    interface IDataTransferItemUploader : IDisposable
    {
        bool UseMigrationMetadataFiles { get; set; }
        bool OverwriteExistingFiles { get; set; }

        Task<ViewModel.DataTransferItemViewModel> TransferAsync(ViewModel.DataTransferItemViewModel item, Action<ViewModel.DataTransferItemViewModel, Model.DataTransferFileStatus, string> statusChangedAction, Action callback, int maximumBandwidthKbps, CancellationToken cancellationToken);
    }
}
