// Stand-in for the MeldaRix API client, written from its callers: uploads and downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;

namespace MeldaRix.Api.Client.Transfers
{
    public class TransferEventArgs : EventArgs
    {
        public TransferProgress Progress { get; set; }
    }

    public struct TransferProgress
    {
        public long TotalBytes { get; set; }
        public long BytesTransferred { get; set; }
        public bool Complete { get; set; }
    }

    public class UploadSpecification : ODataObject { }
    public class UploadedFile
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Hash { get; set; }
        public string LocalHash { get; set; }
    }
    public class UploadResponse : List<UploadedFile> { }
    public class FileUploaderConfig { public int NumberOfThreads { get; set; } }

    public class ActiveUploadState
    {
        public ActiveUploadState(UploadSpecification uploadSpecification, long bytesUploaded) { UploadSpecification = uploadSpecification; BytesUploaded = bytesUploaded; }
        public UploadSpecification UploadSpecification { get; }
        public long BytesUploaded { get; }
    }

    public abstract class TransfererBase
    {
        private volatile bool paused;
        public void Pause() => paused = true;
        public void Resume() => paused = false;
        public event EventHandler<TransferEventArgs> OnTransferProgress;

        protected async Task CopyAsync(Stream from, Stream to, long total, CancellationToken token)
        {
            var buffer = new byte[81920];
            long done = 0;
            int n;
            while ((n = await from.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
            {
                while (paused) await Task.Delay(200, token).ConfigureAwait(false);
                await to.WriteAsync(buffer, 0, n, token).ConfigureAwait(false);
                done += n;
                Report(done, Math.Max(total, done), false);
            }
            Report(done, Math.Max(total, done), true);
        }

        protected void Report(long done, long total, bool complete) =>
            OnTransferProgress?.Invoke(this, new TransferEventArgs { Progress = new TransferProgress { BytesTransferred = done, TotalBytes = total, Complete = complete } });
    }
}

namespace MeldaRix.Api.Client.Transfers.Downloaders
{
    public class AsyncFileDownloader : TransfererBase
    {
        private readonly IMeldaRixClient client;
        private readonly Item item;
        public AsyncFileDownloader(IMeldaRixClient client, Item item) { this.client = client; this.item = item; }

        public async Task DownloadToAsync(Stream target, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var s = await client.Items.Download(item.url).ExecuteAsync(cancellationToken).ConfigureAwait(false))
                await CopyAsync(s, target, item.FileSizeBytes ?? 0, cancellationToken).ConfigureAwait(false);
        }
    }
}

namespace MeldaRix.Api.Client.Transfers.Uploaders
{
    public class AsyncUploaderBase : TransfererBase
    {
        private readonly IMeldaRixClient client;
        private readonly UploadSpecificationRequest request;
        private readonly Stream stream;
        public AsyncUploaderBase(IMeldaRixClient client, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config)
        {
            this.client = client; this.request = request; this.stream = stream;
        }
        public UploadSpecification UploadSpecification { get; protected set; }
        public long LastConsecutiveByteUploaded { get; protected set; }

        public async Task<UploadResponse> UploadAsync(Dictionary<string, string> transferMetadata = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var body = new MemoryStream();
            await CopyAsync(stream, body, request.FileSize, cancellationToken).ConfigureAwait(false);
            body.Position = 0;
            LastConsecutiveByteUploaded = body.Length;
            var q = new Query<UploadResponse>(client).From("Items").Ids(request.Parent).Action("Upload").Method("POST", body);
            q.QueryString("fileName", request.FileName).QueryString("fileSize", request.FileSize).QueryString("overwrite", request.Overwrite)
                .QueryString("unique", request.ForceUnique).QueryString("details", request.Details);
            return await q.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public class AsyncScalingFileUploader : AsyncUploaderBase
    {
        public AsyncScalingFileUploader(IMeldaRixClient client, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config) : base(client, request, stream, config) { }
    }
}
