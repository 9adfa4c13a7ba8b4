/*
 * Implements the error-reporting interface with methods that do nothing: initialization, metadata,
 * breadcrumbs, usernames and handled exceptions are all accepted and discarded. AllowNull lets
 * extraLogData be null under NullGuard's checks.
 */
using System;
using System.Collections.Generic;
using NullGuard;

namespace MeldaRix.Client.Core.Services.ErrorReporting
{
    public class ErrorReportingServiceStub : IErrorReportingService
    {
        public void Initialize(String id, params object[] additionalValues) { }
        public void SetMetadata(KeyValuePair<String, String> metadata) { }
        public void SetMetadata(String key, String value) { }
        public void LeaveBreadcrumb(String breadcrumb) { }
        public void SetUsername(String username) { }
        public void HandledException(Exception exception, bool isFatal, [AllowNull] Dictionary<string, string> extraLogData = null) { }
    }
}
