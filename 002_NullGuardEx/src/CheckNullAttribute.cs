/*
 * Declares an empty marker attribute that can only be placed on properties, parameters and return
 * values.
 */
using System;

namespace NullGuardEx
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class CheckNullAttribute : Attribute
    {
    }
}
