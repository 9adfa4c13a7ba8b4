/*
 * Extends the rule contract with a nullable processing order, user options and a cancellable
 * asynchronous fetch of source users.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
	public interface IUsersRule : IRule
	{
		int? ProcessingOrder { get; set; }

		MeldaRixUserOptions UserOptions { get; set; }

		Task<IEnumerable<IUser>> GetSourceObjectsAsync(CancellationToken cancellation);
	}
}
