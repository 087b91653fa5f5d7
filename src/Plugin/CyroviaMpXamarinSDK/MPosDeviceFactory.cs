/*
 * Lazily creates one IMPosDeviceFactory, always an MPosDeviceFactoryImplementation, and hands it
 * out through Current.
 */
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System;
using System.Runtime.CompilerServices;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
  /// <summary>
  /// Factory Class for doing CrossPlatform Activation of Iplatform classes
  /// </summary>
  class MPosDeviceFactory
  {
    /// <summary>
    /// Current Settings to use
    /// </summary>
    public static IMPosDeviceFactory Current
    {
      get
      {
        var ret = Implementation.Value;
        // A null from the factory would be cached by the Lazy, so every later read of Current
        // would throw here too.
        if (ret == null)
        {
          throw NotImplementedInReferenceAssembly();
        }
        return ret;
      }
    }

    /// <summary>
    /// PublicationOnly lets concurrent first reads each run the creator, but all get the first
    /// published instance.
    /// </summary>
    private static Lazy<IMPosDeviceFactory> Implementation = new Lazy<IMPosDeviceFactory>(() => CreateFactoryImpl(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

    static IMPosDeviceFactory CreateFactoryImpl()
    {
      return new MPosDeviceFactoryImplementation();
    }

    internal static Exception NotImplementedInReferenceAssembly()
    {
      return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }
  }
}
