/*
 * Message that states which MeldaRixOperation it concerns.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public interface IOperationMessage
    {
        MeldaRixOperation Operation { get; }
    }
}
