/*
 * Analytics contract: NewSession starts a session with identifiers, account and ConnectionMode;
 * StartTiming and StopAndSendTiming bracket a timed EventTiming key; events, views and exceptions
 * are sent directly; InitializeService takes the client settings.
 */
using System;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Services.Analytics
{
    public interface IAnalyticsService
    {
        void NewSession(string appCP, string apiCP, string subdomain, Account account, ConnectionMode connectionMode);

        void StartTiming(EventTiming key);

        TimeSpan? StopAndSendTiming(EventTiming key);

        void SetCustomDimension(CustomDimension dimension, string value);

        void Dispatch();

        void SendTiming(EventTiming timing, TimeSpan time);

        void SendEvent(EventAction action);

        void SendView(AnalyticsPage screenName);

        void SendException(Exception ex, bool isFatal);

        void SetStartSession(bool value);

        void InitializeService(AnalyticsClientSettings settings);
    }
}
