/*
 * Error reporting contract: initialize with an id and extra values, attach metadata, breadcrumbs
 * and a username, and record handled exceptions with optional extra log data.
 */
using System;
using System.Collections.Generic;

namespace MeldaRix.Client.Core.Services.ErrorReporting
{
    public interface IErrorReportingService
    {
        void Initialize(string id, params object[] additionalValues);

        void SetMetadata(KeyValuePair<string, string> metadata);

        void SetMetadata(string key, string value);

        void LeaveBreadcrumb(string breadcrumb);

        void SetUsername(string username);

        void HandledException(Exception exception, bool isFatal, Dictionary<string, string> extraLogData = null);

    }
}
