using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MeldaRix.Client")]
