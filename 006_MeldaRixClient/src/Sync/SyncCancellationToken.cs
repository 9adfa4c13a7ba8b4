/*
 * Wraps two independent cancellation sources, one for cancel and one for stop, plus a linked
 * source that fires when either does. Callers pass the wrapper wherever a CancellationToken is
 * expected and later ask which reason ended the work.
 */
using System;
using System.Threading;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Sync
{
    public class SyncCancellationToken : IDisposable
    {
        readonly CancellationTokenSource stopSource;
        readonly CancellationTokenSource cancelSource;
        readonly CancellationTokenSource linkedSource;

        public SyncCancellationToken(bool cancelled = false)
        {
            this.stopSource = new CancellationTokenSource();
            this.cancelSource = new CancellationTokenSource();
            this.linkedSource = CancellationTokenSource.CreateLinkedTokenSource(this.stopSource.Token, this.cancelSource.Token);

            // Lets callers create a token that is already cancelled, so work given it ends at
            // once.
            if (cancelled)
                this.cancelSource.Cancel();
        }

        public void Dispose()
        {
            this.linkedSource.Dispose();
        }

        public void Cancel()
        {
            // Passing false makes every registered callback run even if one throws; their
            // exceptions are gathered afterwards.
            this.cancelSource.Cancel(false);
        }

        public void Stop()
        {
            this.stopSource.Cancel();
        }

        public bool IsCancellationRequested => this.cancelSource.IsCancellationRequested;
        public bool IsStopRequested => this.stopSource.IsCancellationRequested;
        public bool IsCancelOrStopRequested => this.linkedSource.IsCancellationRequested;

        /// <summary>
        /// Yields the linked token, so observers stop on either Cancel or Stop.
        /// </summary>
        public static implicit operator CancellationToken(SyncCancellationToken syncCancellationToken)
        {
            return syncCancellationToken.linkedSource.Token;
        }
    }
}
