using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MeldaRix.Client.Core.Comparers
{
    /// <summary>
    /// Evaluate equality only by reference equality, using <see cref="RuntimeHelpers.GetHashCode(object)"/>, and <see cref="object.ReferenceEquals(object, object)"/>. Can be usefull to compare objects without taking general equality semantics into consideration.
    /// </summary>
    /// <typeparam name="T">Type of instances to compare.</typeparam>
    public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static readonly ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

        private ReferenceEqualityComparer()
        {
        }

        /// <summary>
        /// Ignores any Equals override on T; two separate but equal objects count as different.
        /// </summary>
        public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
        /// <summary>
        /// Uses the identity hash even when T overrides GetHashCode, which keeps it consistent with
        /// Equals.
        /// </summary>
        public int GetHashCode(T obj) { return RuntimeHelpers.GetHashCode(obj); }
    }
}
