/*
 * Adds SimpleIoc helpers that replace a registration. Any mapping already held for the interface
 * is unregistered, and then the class or factory is registered, created at once when asked.
 */
using System;
using GalaSoft.MvvmLight.Ioc;

namespace MeldaRix.Client.ViewModels.Extensions
{
	public static class MVVMExtensions
	{
		public static void TryRegister<TInterface, TClass>( this SimpleIoc ioc, bool createImmediately = false)
			where TInterface : class
			where TClass : class, TInterface
		{
			if (ioc.IsRegistered<TInterface>())
				ioc.Unregister<TInterface>();

			ioc.Register<TInterface, TClass>(createImmediately);
		}

		public static void TryRegister<TInterface>(this SimpleIoc ioc, Func<TInterface> factory, bool createImmediately = false)
			where TInterface : class
		{
			if (ioc.IsRegistered<TInterface>())
				ioc.Unregister<TInterface>();

			ioc.Register(factory, createImmediately);
		}
	}
}
