/*
 * Records user actions for survey metrics, resets those metrics, and registers a callback for when
 * a survey becomes available.
 */
using System;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public interface ISurveyService
    {
        void ResetSurveyMetrics();
        void ReportUserAction(EventAction action);
        void RegisterCallbackForSurveyAvailable(Action action);
    }
}
