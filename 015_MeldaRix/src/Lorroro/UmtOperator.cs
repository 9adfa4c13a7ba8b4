using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// The signed-in operator for the current transaction; ClearCurrent starts a new one.
    /// </summary>
    public sealed class UmtOperator
    {
        private static UmtOperator current;

        public static UmtOperator Current => current ?? (current = new UmtOperator());

        public static void ClearCurrent()
        {
            current = null;
        }

        private readonly string transactionId = Guid.NewGuid().ToString("N").Substring(0, 8);

        public string LogString => $"{App.UserName} ({Environment.UserDomainName}\\{Environment.UserName}, {transactionId})";
    }
}
