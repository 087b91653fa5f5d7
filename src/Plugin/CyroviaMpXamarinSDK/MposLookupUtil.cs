/*
 * Hands out the MposLookup singleton through the same lazy pattern, reading
 * MposLookupImplementation.Instance on the first access of Current.
 */
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
  class MPosLookupUtil
  {
    /// <summary>
    /// Current Settings to use
    /// </summary>
    public static MposLookup Current
    {
      get
      {
        var ret = Implementation.Value;
        // A null Instance is cached by the Lazy, so every later read of Current throws
        // NotImplementedException.
        if (ret == null)
        {
          throw NotImplementedInReferenceAssembly();
        }
        return ret;
      }
    }

    private static Lazy<MposLookup> Implementation = new Lazy<MposLookup>(() => CreateUtilImpl(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    static MposLookup CreateUtilImpl()
    {
      return MposLookupImplementation.Instance;
    }
    internal static Exception NotImplementedInReferenceAssembly()
    {
      return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }
  }
}
