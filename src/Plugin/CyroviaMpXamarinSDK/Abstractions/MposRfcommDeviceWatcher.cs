/*
 * Runs one Windows device query for RFCOMM services with the serial-port service id, wraps each
 * DeviceInformation found in an MPosRfcommDevice in the order returned, and builds a new
 * collection on every call.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Lists the paired Bluetooth devices that offer the serial-port service.
    /// </summary>
    internal static class MposRfcommDeviceWatcher
    {
        public static async Task<ObservableCollection<MPosRfcommDevice>> getRfcommDeviceCollection()
        {
            var collection = new ObservableCollection<MPosRfcommDevice>();
            // A query that finds nothing gives an empty collection, not null.
            foreach (DeviceInformation info in await DeviceInformation.FindAllAsync(RfcommDeviceService.GetDeviceSelector(RfcommServiceId.SerialPort)))
            {
                collection.Add(new MPosRfcommDevice(info));
            }
            return collection;
        }
    }
}
