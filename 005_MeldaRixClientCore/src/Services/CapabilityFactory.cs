/*
 * Hands out CapabilityService instances, either through a factory function registered for the
 * process or, when none has been registered, by constructing one directly. The Uri and ODataObject
 * paths each have their own registration.
 */
#region using

using System;
using NullGuardEx;
using MeldaRix.Api.Client.Models;

#endregion

namespace MeldaRix.Client.Core.Services
{
  public class CapabilityFactory
  {
    private static Func<Uri, CapabilityService> factory;
    private static Func<ODataObject, CapabilityService> oDataFactory;

    /// <summary>
    /// Replaces any earlier Uri factory, so later GetInstance calls use it instead of the
    /// constructor. The registered function is not passed appService.
    /// </summary>
    public static void Register(Func<Uri, CapabilityService> suppliedFactory)
    {
      factory = suppliedFactory;
    }

    public static void Register(Func<ODataObject, CapabilityService> suppliedFactory)
    {
      oDataFactory = suppliedFactory;
    }

    public static CapabilityService GetInstance(ICoreAppService appService, [CheckNullAttribute] Uri url)
    {
      if (url == null) throw new ArgumentNullException("url", "[NullGuardEx] url is null.");

      if (factory == null)
      {
        // With no registered factory, the Uri is wrapped in a bare ODataObject so the same
        // constructor as the ODataObject path can be used.
        return new CapabilityService(appService, new ODataObject(){url = url});
      }
      return factory(url);
    }

    public static CapabilityService GetInstance(ICoreAppService appService, [CheckNullAttribute] ODataObject obj)
    {
      if (obj == null) throw new ArgumentNullException("obj", "[NullGuardEx] obj is null.");

      if (oDataFactory == null)
      {
        return new CapabilityService(appService, obj);
      }
      return oDataFactory(obj);
    }
  }
}
