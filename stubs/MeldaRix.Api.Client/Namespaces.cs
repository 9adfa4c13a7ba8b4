// Stand-in for the MeldaRix API client: namespaces its callers import without using a type from them.
namespace MeldaRix.Api.Client.Events { internal class Placeholder { } }
namespace MeldaRix.Api.Client.Client { internal class Placeholder { } }
namespace MeldaRix.Api.Client.Core { internal class Placeholder { } }
namespace MeldaRix.Api.Client.Entities.Extensions { internal class Placeholder { } }
