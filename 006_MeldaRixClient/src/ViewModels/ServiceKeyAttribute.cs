using System;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Marks the constructor parameter that receives the instance key of a keyed view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ServiceKeyAttribute : Attribute
    {
    }
}
