/*
 * Method hooks: Init receives the instance, method and arguments, plus callbacks for entry, exit
 * and a thrown exception.
 */
namespace MeldaRix.Client.Core.Diagnostics
{
    using System;
    using System.Reflection;

    public interface IMethodDecorator
    {
        #region Methods

        void Init(object instance, MethodBase method, object[] args);

        void OnEntry();

        void OnExit();

        void OnException(Exception exception);

        #endregion
    }
}
