/*
 * Sends a typed message, optionally with a token object.
 */
using System;

namespace MeldaRix.Client.Core.Services
{
    public interface IMessageProxy
    {
        void Send<T>(T message);

        void Send<T>(T message, Object token);
    }
}
