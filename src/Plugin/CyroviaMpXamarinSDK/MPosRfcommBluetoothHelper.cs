/*
 * Finds the Bluetooth RFCOMM entry for a host name and reports its connection state, its access
 * permission or its id. Each static method fetches the collection from
 * MposRfcommDeviceWatcher.getRfcommDeviceCollection again. It takes the first entry whose
 * DeviceInformation.Id contains the host name in all-lower or all-upper case, then queries the
 * Windows device APIs for that entry. When the collection is null or nothing matches, the two
 * checks return true and the id lookup returns null. The methods share no state, so they can be
 * called in any order.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
    using Windows.Devices.Enumeration;
    using System.Collections.Generic;

    internal class MPosRfcommBluetoothHelper
    {
        /// <summary>
        /// Starts from true and changes the answer only when the matched device reports a boolean
        /// for System.Devices.Aep.IsConnected, so a missing collection, no match or a missing
        /// property all report connected.
        /// </summary>
        public static async Task<bool> checkRfcommConnection(string hostName)
        {
            bool isConnected = true;
            MPosDebug.WriteLine("checkRfcommConnection : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : resultCollection is null");
                MPosDebug.WriteLine("checkRfcommConnection : END");
                return isConnected;
            }

            // Contains is case-sensitive, so host "ab:cd" matches ids holding "ab:cd" or "AB:CD"
            // but not "Ab:Cd". hostName must not be null, since ToLower and ToUpper are called on
            // it.
            var rfcommInfoDisp = resultCollection.ToArray()
                .Where(c => (c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())))
                .FirstOrDefault();
            if (rfcommInfoDisp != null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : rfcommInfoDisp.Id = " + rfcommInfoDisp.Id);

                // Asking for this one property by name is what puts it in info.Properties for the
                // lookup below.
                var info = await DeviceInformation
                    .CreateFromIdAsync(
                        rfcommInfoDisp.Id,
                        new List<string>() { "System.Devices.Aep.IsConnected" }
                );
                var kv = info
                    .Properties
                    .FirstOrDefault(p => p.Key == "System.Devices.Aep.IsConnected");

                // If the key is missing, kv is the default pair with a null Value, and the state
                // stays as it was.
                isConnected = (bool?)kv.Value ?? isConnected;
            }

            MPosDebug.WriteLine("checkRfcommConnection : isConnected = " + isConnected.ToString());
            MPosDebug.WriteLine("checkRfcommConnection : END");
            return isConnected;
        }

        /// <summary>
        /// Returns false only when the matched device's access status is DeniedByUser.
        /// DeniedBySystem, Allowed, Unspecified, any other status, no match and a null collection
        /// all fall through to true.
        /// </summary>
        public static async Task<bool> checkBluetoothPermission(string hostName)
        {
            MPosDebug.WriteLine("checkBluetoothPermission : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkBluetoothPermission : resultCollection is null");
                MPosDebug.WriteLine("checkBluetoothPermission : END");
                return true;
            }
            MPosDebug.WriteLine("checkBluetoothPermission : resultCollection.Count = " + resultCollection.Count);

            var rfcommInfoDisp = resultCollection.ToArray()
                .Where(c => (c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())))
                .FirstOrDefault();
            if (rfcommInfoDisp != null)
            {
                // The status is read once, at call time, from the matched entry's Id rather than
                // from its DeviceInformation.Id.
                var accessInformation = DeviceAccessInformation.CreateFromId(rfcommInfoDisp.Id);
                DeviceAccessStatus accessStatus = accessInformation.CurrentStatus;
                MPosDebug.WriteLine("checkBluetoothPermission: accessStatus = " + accessStatus);
                switch (accessStatus)
                { 
                    case DeviceAccessStatus.DeniedBySystem:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedBySystem");
                        break;

                    case DeviceAccessStatus.DeniedByUser:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedByUser");
                        MPosDebug.WriteLine("checkBluetoothPermission: END");
                        return false;

                    case DeviceAccessStatus.Allowed:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Allowed");
                        break;

                    case DeviceAccessStatus.Unspecified:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Unspecified");
                        break;
                }
            }

            MPosDebug.WriteLine("checkBluetoothPermission : END");
            return true;
        }

        /// <summary>
        /// Returns the Id of the first entry matched by the same case rule as the checks above, or
        /// null when the collection is null or nothing matches.
        /// </summary>
        public static async Task<string> getRfcommId(string hostName)
        {
            MPosDebug.WriteLine("getRfcommId : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            string result = null;
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("getRfcommId : resultCollection is null");
                MPosDebug.WriteLine("getRfcommId : END");
                return result;
            }
            MPosDebug.WriteLine("getRfcommId : resultCollection.Count = " + resultCollection.Count);

            var rfcommInfoDisp = resultCollection.ToArray()
                .Where(c => (c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())))
                .FirstOrDefault();
            if (rfcommInfoDisp != null)
            {
                // This is the entry's own Id, not the DeviceInformation.Id that the match tested.
                result = rfcommInfoDisp.Id;
            }

            MPosDebug.WriteLine("getRfcommId : END");
            return result;
        }
    }
}
