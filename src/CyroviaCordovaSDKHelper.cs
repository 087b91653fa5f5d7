/*
 * Drives one mPOS printer device and keeps a list of named device entries, each with an interface
 * type and an address, loaded from and saved to an XML file in the app's local folder. Callers
 * reach the single instance through Instance, which on first read loads that list and creates the
 * printer device. A session runs Open to check a name, then Claim to connect to that entry's
 * address, then SetDeviceEnable(true), and only then the print, status, character-set and
 * page-mode calls, which report MPOS_FAIL_DEVICE_DISABLE until enabled. Release or Close ends the
 * session, clears both flags and empties the list, so the next Open reads the file again. The
 * lookup methods return found devices as comma-separated JSON objects built by hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Windows.Storage;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace WinRT.EltaTix
{
  /// <summary>
  /// DeviceEnable and DeviceClaimed live on the one object Instance hands out, while the device,
  /// the entry list and the semaphore are static and shared by every call.
  /// </summary>
  internal class CyroviaCordovaSDKHelper
  {
    /// <summary>
    /// Assigned only inside Instance, under the lock, and null until Instance is first read.
    /// </summary>
    public static CyroviaCordovaSDKHelper MposUwpApiWrapper { get; private set; } = null;

    /// <summary>
    /// Created with MposDeviceType, the printer type, so the methods below check for and cast to
    /// MPosControllerPrinter before each controller call.
    /// </summary>
    public static MPosControllerDevices MposDeviceObj { get; private set; } = null;

    /// <summary>
    /// Set only by SetDeviceEnable and cleared by Release; the print, status, character-set and
    /// page-mode methods return MPOS_FAIL_DEVICE_DISABLE while it is false.
    /// </summary>
    public bool DeviceEnable { get; private set; }

    /// <summary>
    /// Set true only by a Claim whose openService returns 0, and SetDeviceEnable refuses to run
    /// while it is false.
    /// </summary>
    public bool DeviceClaimed { get; private set; }

    public static MPosDeviceType MposDeviceType { get; private set; } = MPosDeviceType.MPOS_DEVICE_PRINTER;

    /// <summary>
    /// Name relative to ApplicationData.Current.LocalFolder; InitDevInfoCollection reads this file
    /// and AddEntry rewrites it.
    /// </summary>
    public static string XmlFileName { get; private set; } = "DeviceEntry.xml";
    public static string CodePage { get; private set; } = "WPC1252";
    /// <summary>
    /// Taken only around Claim's select-interface, select-mode and open steps, so two overlapping
    /// Claims cannot interleave those steps on the shared device.
    /// </summary>
    private static SemaphoreSlim _printSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Static list of known devices kept unique by Name: loading keeps the first entry for a name,
    /// and AddEntry removes an existing entry before adding.
    /// </summary>
    private static ObservableCollection<CyroviaDeviceInfoEntry> _deviceEntryCollection = new ObservableCollection<CyroviaDeviceInfoEntry>();
    private static readonly object _locker = new object();
    /// <summary>
    /// Read and set only inside the lock, so the setup in Instance runs once.
    /// </summary>
    private static bool _intialized = false;

    public static CyroviaCordovaSDKHelper Instance
    {
      get
      {
        // Concurrent first reads wait here, so only one thread loads the list and creates the
        // device and the wrapper.
        lock (_locker)
        {
          if (_intialized == false)
          {
            // The list is loaded before the device is created; a missing or unreadable file is
            // only logged and does not stop setup.
            InitDevInfoCollection();
            MposDeviceObj = new MPosDeviceFactoryImplementation().createDevice(MposDeviceType);
            MposUwpApiWrapper = new CyroviaCordovaSDKHelper();
            _intialized = true;
          }
        }
        return MposUwpApiWrapper;
      }
    }

    private CyroviaCordovaSDKHelper()
    {

    }


    /// <summary>
    /// Rebuilds the entry list from the XML file. If the file is missing, the list is left as it
    /// was and only a log line is written. Otherwise the list is cleared and filled by a forward
    /// scan: deviceName and interfaceType values are stored as they appear, and each address
    /// element closes an entry using the latest stored values. So the address must come after the
    /// other two within each entry, which is the layout AddEntry writes. Any exception is logged
    /// and swallowed, and entries read before it stay in the list.
    /// </summary>
    private static void InitDevInfoCollection()
    {
      if (!File.Exists(Path.Combine(ApplicationData.Current.LocalFolder.Path, XmlFileName)))
      {
        MPosDebug.WriteLine("InitDevInfoCollection : xml file not found");
      }
      else
      {
        _deviceEntryCollection.Clear();

        try
        {
          using (var reader = XmlReader.Create(Path.Combine(ApplicationData.Current.LocalFolder.Path, XmlFileName)))
          {
            // Slots 0, 1 and 2 hold the latest name, interface type and address; they are not
            // reset between entries, so an entry missing an element reuses the previous entry's
            // value.
            var xmlDataArray = new string[3];

            reader.MoveToContent();
            // Element names are matched wherever they appear, so the devices root and each
            // per-device wrapper element fall through to default and are read past.
            while (reader.Read())
            {
              if (reader.IsStartElement())
              {
                switch (reader.Name.Trim())
                {
                  case "deviceName":
                    // This Read moves from the start tag to its text node, whose Value is the
                    // element's content.
                    reader.Read();
                    xmlDataArray[0] = reader.Value.Trim();
                    break;

                  case "interfaceType":
                    reader.Read();
                    xmlDataArray[1] = reader.Value.Trim();
                    break;

                  case "address":
                    reader.Read();
                    xmlDataArray[2] = reader.Value.Trim();
                    MPosDebug.WriteLine("InitDevInfoCollection : XML DATA = " + xmlDataArray[0] + " " + xmlDataArray[1] + " " + xmlDataArray[2]);

                    // When a name appears twice, only its first entry is kept and the later one is
                    // just logged.
                    if (!_deviceEntryCollection.Any(x => x.Name == xmlDataArray[0]))
                    {
                      _deviceEntryCollection.Add(new CyroviaDeviceInfoEntry
                      {
                        Name = xmlDataArray[0],
                        InterfaceType = xmlDataArray[1],
                        Address = xmlDataArray[2]
                      });
                    }
                    break;

                  default:
                    break;
                }
              }
            }

          }
        }
        catch (Exception ex)
        {
          MPosDebug.WriteLine("InitDevInfoCollection : ex = " + ex);
        }

        MPosDebug.WriteLine("InitDevInfoCollection : Count = " + _deviceEntryCollection.Count);

      }

    }

    /// <summary>
    /// Checks only that the trimmed deviceName is in the list and makes no device call. When the
    /// list is empty, as after Release, it first reloads it from the file. Returns 0 when the name
    /// is found and 1000 when it is not.
    /// </summary>
    public int Open(string deviceName)
    {
      MPosDebug.WriteLine("Open : deviceName = " + deviceName);

      if (_deviceEntryCollection.Count <= 0)
      {
        InitDevInfoCollection();
      }

      if (_deviceEntryCollection.Any(x => x.Name == deviceName.Trim()))
      {
        return 0;
      }

      return 1000;
    }

    /// <summary>
    /// Connects to the listed device with exactly this name, compared without trimming. It returns
    /// 5000 when the name is not listed and 1001 for an unknown interface code, both before any
    /// device call; otherwise it returns openService's result. When that result is 0 it also sets
    /// the text encoding from the printer's code page and marks the device claimed. Enabling the
    /// device is a separate SetDeviceEnable call.
    /// </summary>
    public async Task<int> Claim(string deviceName, uint timeout = 3000)
    {
      var result = 1006;
      var interfaceType = (int)MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
      CyroviaDeviceInfoEntry item;

      MPosDebug.WriteLine("Claim : deviceName = " + deviceName + ", timeout =" + timeout);

      if (_deviceEntryCollection.Any(x => x.Name == deviceName) == false)
      {
        MPosDebug.WriteLine("Claim : MPOS_FAIL_NO_DEVICE_FOUND");
        return 5000;
      }

      // Single finds exactly one match here, because the check above proved the name is present
      // and the list is kept unique by name.
      item = _deviceEntryCollection.Where(x => x.Name == deviceName).Single();
      MPosDebug.WriteLine("Claim : Address = " + item.Address.Trim());
      MPosDebug.WriteLine("Claim : InterfaceType = " + item.InterfaceType.Trim());

      // Example: an entry saved with interface type "1" connects over Ethernet to its address,
      // while "2" or any other unlisted value logs MPOS_FAIL_INVALID_INTERFACE and returns 1001.
      switch (item.InterfaceType.Trim())
      {
        case "0":
          interfaceType = (int)MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
          break;
        case "1":
          interfaceType = (int)MPosInterfaceType.MPOS_INTERFACE_ETHERNET;
          break;
        case "3":
          interfaceType = (int)MPosInterfaceType.MPOS_INTERFACE_WIFI;
          break;

        default:
          MPosDebug.WriteLine("Claim : MPOS_FAIL_INVALID_INTERFACE");
          return 1001;
      }

      try
      {
        // The two select calls set state on the shared device that openService then uses, so all
        // three run under the semaphore, which finally releases even if one of them throws.
        await _printSemaphore.WaitAsync();

        MposDeviceObj.selectInterface(interfaceType, item.Address.Trim());
        MposDeviceObj.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_DIRECT);
        result = await MposDeviceObj.openService(timeout);

        if (result == 0)
        {
          // Asks the printer for its code page name and passes SetTextEncoding as the callback,
          // which maps that name to a number and sets it as the text encoding.
          await ((MPosControllerPrinter)MposDeviceObj).getCodePageName(SetTextEncoding);
          DeviceClaimed = true;
        }
      }
      finally
      {
        _printSemaphore.Release();
      }

      return result;
    }

    /// <summary>
    /// When a device object exists, closes the service and clears both flags whatever closeService
    /// returns, so print calls report disabled and SetDeviceEnable reports not claimed until the
    /// next Claim. It also empties the entry list, which makes the next Open reload it from the
    /// file. Without a device object nothing changes and 1006 is returned.
    /// </summary>
    public async Task<int> Release()
    {
      var result = 1006;

      if (MposDeviceObj != null)
      {
        result = await MposDeviceObj.closeService(0);
        DeviceEnable = false;
        DeviceClaimed = false;
        _deviceEntryCollection.Clear();
      }

      return result;
    }

    /// <summary>
    /// Same effect and result as Release.
    /// </summary>
    public async Task<int> Close()
    {
      return await Release();
    }

    /// <summary>
    /// Adds the entry for deviceName to the list, or replaces the existing one, then rewrites the
    /// whole XML file from the list. A replaced entry is removed and added again, so it moves to
    /// the end of the list and of the file. Returns 0 when the file is written and 1000 when any
    /// step of the write throws; the change to the list stays in both cases.
    /// </summary>
    public async Task<int> AddEntry(string deviceName, string interfaceType, string address)
    {
      var result = 1006;

      if (_deviceEntryCollection.Any(x => x.Name == deviceName))
      {
        _deviceEntryCollection.Remove(_deviceEntryCollection.Where(x => x.Name == deviceName).Single());
      }
      _deviceEntryCollection.Add(new CyroviaDeviceInfoEntry
      {
        Name = deviceName,
        InterfaceType = interfaceType,
        Address = address
      });

      try
      {
        MPosDebug.WriteLine("AddEntry : LocalFolder.Path = " + ApplicationData.Current.LocalFolder.Path);

        // ReplaceExisting recreates the file, so it ends up holding only the current list rather
        // than old content plus new.
        var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(XmlFileName, CreationCollisionOption.ReplaceExisting);
        using (var stream = await file.OpenAsync(FileAccessMode.ReadWrite))
        {
          // Wraps the WinRT stream as a .NET Stream so XmlWriter can write to it.
          var outputStream = stream.AsStreamForWrite();
          // Async must be true for the FlushAsync call below to be allowed.
          var settings = new XmlWriterSettings() { Async = true, Indent = true };

          MPosDebug.WriteLine("AddEntry : _deviceEntryCollection.Count = " + _deviceEntryCollection.Count);

          using (var xw = XmlWriter.Create(outputStream, settings))
          {
            // Writes a devices root with one element per entry, each holding deviceName,
            // interfaceType and address children in that order, which is the order
            // InitDevInfoCollection needs.
            xw.WriteStartDocument();
            xw.WriteStartElement("devices");

            foreach (var item in _deviceEntryCollection)
            {
              MPosDebug.WriteLine("AddEntry : DATA = " + item.Name + " " + item.InterfaceType + " " + item.Address);

              // The device name, encoded as a valid XML name, is used as the element name; the
              // entry is read back from its deviceName element.
              xw.WriteStartElement(XmlConvert.EncodeName(item.Name));
              xw.WriteElementString("deviceName", item.Name);
              xw.WriteElementString("interfaceType", item.InterfaceType);
              xw.WriteElementString("address", item.Address);
              xw.WriteEndElement();
            }

            xw.WriteEndElement();
            xw.WriteEndDocument();
            xw.Flush();
            await xw.FlushAsync();
          }

        }

        result = 0;

      }
      catch (Exception ex)
      {
        MPosDebug.WriteLine("AddEntry : ex = " + ex.Message);
        result = 1000;
      }

      return result;
    }

    /// <summary>
    /// Mode 11 selects MPOS_TRANSACTION_IN and any other value selects MPOS_TRANSACTION_OUT;
    /// returns the controller's result, or 1006 when the device is not a printer.
    /// </summary>
    public async Task<int> TransactionPrint(int mode)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("TransactionPrint : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        if (mode == 11)
        {
          result = await ((MPosControllerPrinter)MposDeviceObj).setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN);
        }
        else
        {
          result = await ((MPosControllerPrinter)MposDeviceObj).setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT);
        }
      }

      return result;
    }

    /// <summary>
    /// Sends the bytes to the printer unchanged through directIO and returns its result, or 1006
    /// when the device is not a printer.
    /// </summary>
    public async Task<int> DirectIO(byte[] data)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("directIO : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = await ((MPosControllerPrinter)MposDeviceObj).directIO(data);
      }

      return result;
    }

    /// <summary>
    /// Prints the string through printText, passing null as its second argument; returns 1006 when
    /// the device is not a printer.
    /// </summary>
    public async Task<int> PrintNormal(string data)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("PrintNormal : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = await ((MPosControllerPrinter)MposDeviceObj).printText(data, null);
      }

      return result;
    }

    /// <summary>
    /// Prints PDF417 codes, in both the plain and U variants, and QR codes, also in both variants.
    /// QR codes go out as model 2 with ECC level H, and PDF417 codes with ECC level 0; the other
    /// size arguments are fixed values. Returns 1004 for any other symbology and when the device is
    /// not a printer.
    /// </summary>
    public async Task<int> Print2dCode(string data, int symbology, int height, int width, int alignment, int hriPosition)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("Print2dCode : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      // Default result when the device is not a printer, the same code that the
      // unsupported-symbology branch returns.
      result = 1004;

      MPosDebug.WriteLine("Print2dCode : symbology = " + symbology + " alignment = " + alignment + " hriPosition = " + hriPosition);
      // Maps the caller's alignment a to -a - 1, so -1 gives 0, -2 gives 1 and -3 gives 2. HRI
      // position h likewise becomes -h - 11, so -11 gives 0 and -12 gives 1. The mapping happens
      // here, which is why PrintBarCode passes raw values for 2D codes.
      alignment = ((alignment * -1) - 1);
      hriPosition = ((hriPosition * -1) - 11);
      switch ((UposCodeType)symbology)
      {
        case UposCodeType.PTR_BCS_PDF417:
        case UposCodeType.PTR_BCS_UPDF417:
          if (MposDeviceObj is MPosControllerPrinter)
          {
            result = await ((MPosControllerPrinter)MposDeviceObj).printPDF417(data, (int)MPos2dCodeType.MPOS_BARCODE_PDF417, alignment, 0, 0, 3, 3, (int)MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_0);
          }
          break;
        case UposCodeType.PTR_BCS_QRCODE:
        case UposCodeType.PTR_BCS_UQRCODE:
          if (MposDeviceObj is MPosControllerPrinter)
          {
            result = await ((MPosControllerPrinter)MposDeviceObj).printQRCode(data, (int)MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL2, alignment, 3, (int)MPosQRCodeECCLevel.MPOS_QRCODE_ECC_LEVEL_H);
          }
          break;

        default:
          MPosDebug.WriteLine("Print2dCode : NOT SUPPORTED CODE");
          return 1004;
      }

      return result;
    }

    /// <summary>
    /// Symbology values of 131 and above go to Print2dCode with the caller's unconverted arguments,
    /// since Print2dCode applies its own alignment mapping. Lower values are checked against the
    /// supported 1D types and printed through print1DBarcode. Returns 1004 for unsupported types
    /// and when the device is not a printer.
    /// </summary>
    public async Task<int> PrintBarCode(string data, int symbology, int height, int width, int alignment, int hriPosition)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("PrintBarCode : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if (symbology >= 131)
      {
        result = await this.Print2dCode(data, symbology, height, width, alignment, hriPosition);
      }
      else
      {
        result = 1004;
        MPosDebug.WriteLine("PrintBarCode : symbology = " + symbology + " alignment = " + alignment + " hriPosition = " + hriPosition);

        // Same mapping as Print2dCode: alignment -2 becomes 1 and HRI position -12 becomes 1.
        alignment = ((alignment * -1) - 1);
        hriPosition = ((hriPosition * -1) - 11);
        switch ((UposCodeType)symbology)
        {
          case UposCodeType.PTR_BCS_UPCA:
          case UposCodeType.PTR_BCS_UPCE:
          case UposCodeType.PTR_BCS_JAN8:
          case UposCodeType.PTR_BCS_JAN13:
          case UposCodeType.PTR_BCS_ITF:
          case UposCodeType.PTR_BCS_CODABAR:
          case UposCodeType.PTR_BCS_CODE39:
          case UposCodeType.PTR_BCS_CODE93:
          case UposCodeType.PTR_BCS_CODE128:
            break;
          default:
            // Parsed Code 128 is printed as plain Code 128, and data of even length gets "{C" put
            // in front: "123456" is sent as "{C123456", while "12345" is sent unchanged.
            if ((UposCodeType)symbology == UposCodeType.PTR_BCS_CODE128_PARSED)
            {
              symbology = (int)UposCodeType.PTR_BCS_CODE128;
              if (data.Length % 2 == 0)
              {
                data = "{C" + data;
              }
              break;
            }

            MPosDebug.WriteLine("PrintBarCode : NOT SUPPORTED CODE");
            return 1004;
        };

        if (MposDeviceObj is MPosControllerPrinter)
        {
          // Width comes before height in this call, the reverse of this method's parameter order.
          result = await ((MPosControllerPrinter)MposDeviceObj).print1DBarcode(data, symbology, width, height, alignment, hriPosition);
        }
      }

      return result;
    }

    /// <summary>
    /// Fetches the image at uriString into a temporary file through createImageFileFromURL and
    /// prints that file with printBitmapFile, returning its result. A positive width is passed
    /// through, and alignment a is mapped to -a - 1 as for barcodes. Returns
    /// MPOS_FAIL_IMAGE_CREATION when no path comes back or the device is not a printer.
    /// </summary>
    public async Task<int> PrintBitmapWithURL(string uriString, int width, int alignment)
    {
      // Only the disabled check below returns before this value is replaced, and it returns the
      // same code.
      var result = (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      var tempFilePath = "";

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("PrintBitmapWithURL : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      result = (int)cordovaResult.MPOS_FAIL_IMAGE_CREATION;

      MPosDebug.WriteLine("PrintBitmapWithURL : uriString = " + uriString);

      tempFilePath = await MPosImagePrintCommand.createImageFileFromURL(uriString);

      if (!String.IsNullOrEmpty(tempFilePath) && (MposDeviceObj is MPosControllerPrinter))
      {
        if (width > 0)
        {
          result = await ((MPosControllerPrinter)MposDeviceObj).printBitmapFile(tempFilePath, width, (alignment * -1) - 1, 50, true, true);
        }
        else
        {
          // With no width given, the call passes -2 as the width, with the same -a - 1 alignment
          // mapping as the width > 0 branch.
          result = await ((MPosControllerPrinter)MposDeviceObj).printBitmapFile(tempFilePath, (int)MPosImageWidth.MPOS_IMAGE_WIDTH_ORIGIN_SIZE, (alignment * -1) - 1, 50, true, true);
        }

      }

      return result;
    }

    /// <summary>
    /// Decodes the base64 image in memory, sizes it, converts its BGRA8 pixels into a print command
    /// with getRleCmd and sends that command through directIO, returning directIO's result. Any
    /// exception, including invalid base64 or an image that cannot be decoded, gives
    /// MPOS_FAIL_IMAGE_DECODE. The result starts at 0, so when the device is not a printer nothing
    /// is sent and 0 is returned.
    /// </summary>
    public async Task<int> PrintBitmapWithBase64(string base64String, int width, int alignment)
    {
      var result = 0;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("PrintBitmapWithBase64 : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      try
      {
        var stream = new InMemoryRandomAccessStream();
        using (var dataWriter = new DataWriter(stream))
        {
          dataWriter.WriteBytes(System.Convert.FromBase64String(base64String));
          // StoreAsync commits the buffered bytes to the stream; without it the decoder would find
          // the stream empty.
          await dataWriter.StoreAsync();


          // The writer leaves the position at the end, so it is reset to 0 for the decoder.
          stream.Seek(0);
          var decoder = await BitmapDecoder.CreateAsync(stream);
          var softwareBitmap = await decoder.GetSoftwareBitmapAsync();

          MPosDebug.WriteLine("printBitmapWithBase64 : softwareBitmap.PixelHeight = " + softwareBitmap.PixelHeight);
          MPosDebug.WriteLine("printBitmapWithBase64 : softwareBitmap.PixelWidth = " + softwareBitmap.PixelWidth);

          BitmapTransform transform = null;

          // A width of zero or less keeps the decoded size. Otherwise the image is scaled to the
          // width and its height in proportion.
          if (width <= 0)
          {
            transform = new BitmapTransform
            {
              ScaledWidth = Convert.ToUInt32(softwareBitmap.PixelWidth),
              ScaledHeight = Convert.ToUInt32(softwareBitmap.PixelHeight),
            };

          }
          else
          {
            // Height keeps the aspect ratio using integer division: a 400 x 300 image at width 200
            // gets 300 * 200 / 400 = 150 rows, and a 100 x 33 image at width 50 gets 16, cut down
            // from 16.5.
            transform = new BitmapTransform
            {
              ScaledWidth = (uint)width,
              ScaledHeight = Convert.ToUInt32(softwareBitmap.PixelHeight * width / softwareBitmap.PixelWidth),
            };
          }

          // Pixels come back already scaled by the transform, so the size given to getRleCmd is
          // the transform's and not the decoded bitmap's.
          var pixelData = await decoder.GetPixelDataAsync(
                                                            BitmapPixelFormat.Bgra8,
                                                            BitmapAlphaMode.Straight,
                                                            transform,
                                                            ExifOrientationMode.IgnoreExifOrientation,
                                                            ColorManagementMode.DoNotColorManage
                                                         );

          // Alignment goes through the same -a - 1 mapping as in the other print methods.
          var data = MPosImagePrintCommand.getRleCmd(pixelData.DetachPixelData(),
                                                   transform.ScaledWidth,
                                                   transform.ScaledHeight, 50u,
                                                   (((alignment * -1) - 1)), true, 128);

          if (MposDeviceObj is MPosControllerPrinter)
          {
            result = await ((MPosControllerPrinter)MposDeviceObj).directIO(data);
          }
        }
      }
      catch (Exception ex)
      {
        MPosDebug.WriteLine("printBitmapWithBase64 : ex = " + ex.ToString());
        result = (int)cordovaResult.MPOS_FAIL_IMAGE_DECODE;
      }

      return result;
    }

    /// <summary>
    /// Returns a new list holding the current entries, so adding to it or removing from it leaves
    /// the shared list unchanged. It is empty after Release until the list is loaded again.
    /// </summary>
    public IList<CyroviaDeviceInfoEntry> GetEntry()
    {
      var entryList = new List<CyroviaDeviceInfoEntry>();

      if (_deviceEntryCollection.Count > 0)
      {
        foreach (var entry in _deviceEntryCollection)
        {
          entryList.Add(entry);
        }
      }

      MPosDebug.WriteLine("GetEntry : Count = " + entryList.Count);

      return entryList;
    }

    public bool GetDeviceEnable()
    {
      MPosDebug.WriteLine("GetDeviceEnable : DeviceEnable = " + this.DeviceEnable);

      return this.DeviceEnable;
    }

    /// <summary>
    /// Searches over WiFi when wireless is true and over Ethernet otherwise, passing searchTime to
    /// the lookup. Returns the found devices as comma-separated JSON objects with address,
    /// portNumber and name keys. Returns an empty string when the refresh does not return 0 or
    /// finds nothing. It does not check DeviceEnable, so it can run before any Claim.
    /// </summary>
    public async Task<string> GetNetworkDevice(bool wireless, int searchTime)
    {
      var ret = "";

      MPosDebug.WriteLine("GetNetworkDevice : wireless = " + wireless.ToString() + ", searchTime = " + searchTime);

      var mposLookup = MPosLookupUtil.Current;
      var interfaceType = MPosInterfaceType.MPOS_INTERFACE_WIFI;

      if (!wireless)
      {
        interfaceType = MPosInterfaceType.MPOS_INTERFACE_ETHERNET;
      }

      if (await mposLookup.refreshDeivcesList((int)interfaceType, searchTime) == 0)
      {
        var deviceList = mposLookup.getDeviceList((int)interfaceType);
        MPosDebug.WriteLine("GetNetworkDevice : deviceList.Count = " + deviceList.Count);


        if (deviceList.Count > 0)
        {
          var jsonData = "";

          foreach (var networkDevInfo in deviceList)
          {
            MPosDebug.WriteLine("GetNetworkDevice : networkDevInfo.Name = " + networkDevInfo.Name);

            // Example for one device: {"address": "<ip>","portNumber": "<port>","name": "<name>"},
            // with a comma after each object.
            jsonData += @"{""address"": ";
            jsonData += @"""";
            jsonData += networkDevInfo.IpAddress;
            jsonData += @""",";
            jsonData += @"""portNumber"": ";
            jsonData += @"""";
            jsonData += networkDevInfo.PortNumber;
            jsonData += @""",";
            jsonData += @"""name"": ";
            jsonData += @"""";
            // Trailing whitespace is dropped first. Backslashes are then escaped before quotes, so
            // the backslash added for a quote is not doubled: the name a"b becomes a\"b. Only the
            // name is escaped; the address and port are inserted as they are.
            jsonData += networkDevInfo.Name.TrimEnd().Replace(@"\", @"\\").Replace(@"""", @"\""");
            jsonData += @"""";
            jsonData += "},";
          }

          // Removes the trailing comma. The result is comma-separated objects with no surrounding
          // brackets.
          jsonData = jsonData.Substring(0, jsonData.Length - 1);

          MPosDebug.WriteLine("GetNetworkDevice : jsonData = " + jsonData);

          ret = jsonData;

        }
      }

      return ret;
    }

    /// <summary>
    /// Lists paired Bluetooth devices in the same format as GetNetworkDevice, but with address and
    /// modelName keys and a fixed search time of 1. The name is escaped the same way, but its
    /// trailing whitespace is kept.
    /// </summary>
    public async Task<string> GetPairedDevice()
    {
      var ret = "";

      var mposLookup = MPosLookupUtil.Current;
      var interfaceType = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

      if (await mposLookup.refreshDeivcesList((int)interfaceType, 1) == 0)
      {
        var deviceList = mposLookup.getDeviceList((int)interfaceType);
        MPosDebug.WriteLine("GetPairedDevice : deviceList.Count = " + deviceList.Count);

        if (deviceList.Count > 0)
        {
          var jsonData = "";

          foreach (var networkDevInfo in deviceList)
          {
            jsonData += @"{""address"": ";
            jsonData += @"""";
            jsonData += networkDevInfo.Address;
            jsonData += @""",";
            jsonData += @"""modelName"": ";
            jsonData += @"""";
            jsonData += networkDevInfo.Name.Replace(@"\", @"\\").Replace(@"""", @"\""");
            jsonData += @"""";
            jsonData += @"},";


          }

          // This line is reached only after at least one object was appended, so there is always a
          // trailing comma to remove.
          jsonData = jsonData.Substring(0, jsonData.Length - 1);

          MPosDebug.WriteLine("GetPairedDevice : jsonData = " + jsonData);

          ret = jsonData;
        }
      }

      return ret;
    }

    /// <summary>
    /// Reads the printer status bitmask and rewrites three bits before returning it. Bit 8, logged
    /// as printer error, is cleared and replaced by 32; bits 128 and 256, logged as drawer low and
    /// drawer high, are cleared. Example: 0x109 becomes 0x121 after the first step and 0x21 (33)
    /// after the last. Returns 1006 when the device is not a printer.
    /// </summary>
    public async Task<int> GetPrinterStatus()
    {
      var result = 1006;
      var status = 0;

      MPosDebug.WriteLine("GetPrinterStatus : START");

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("GetPrinterStatus : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null)
           && (MposDeviceObj is MPosControllerPrinter))
      {
        status = (int)await ((MPosControllerPrinter)MposDeviceObj).checkPrinterStatus();
        MPosDebug.WriteLine("GetPrinterStatus : status = 0x" + status.ToString("X2"));

        if ((status & 8) != 0)
        {

          MPosDebug.WriteLine("GetPrinterStatus : MPOS_STATUS_PRINTER_ERROR");

          status = status & ~8;
          status = status | 32;
        }

        if ((status & 128) != 0)
        {
          MPosDebug.WriteLine("GetPrinterStatus : MPOS_STATUS_DRAWER_LOW");

          status = status & ~128;

        }

        if ((status & 256) != 0)
        {
          MPosDebug.WriteLine("GetPrinterStatus : MPOS_STATUS_DRAWER_HIGH");

          status = status & ~256;

        }

        result = status;
      }

      MPosDebug.WriteLine("GetPrinterStatus : result = " + result);
      MPosDebug.WriteLine("GetPrinterStatus : END");

      return result;
    }

    /// <summary>
    /// Levels 1 and 3 return 1000 without a device call. Level 2 reads the status, prints one line
    /// describing it and returns PrintNormal's result. Any other level returns 1006.
    /// </summary>
    public async Task<int> CheckHealth(int level)
    {
      var result = 1006;
      string printContentString = null;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("CheckHealth : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        switch (level)
        {
          case 1:
            result = 1000;
            break;

          case 2:
            printContentString = "CheckHealth: ";
            // Bits 1, 2, 4 and 8 are tested in that order and the first one set names the line. So
            // status 6 prints "CheckHealth: Paper Empty" and never "Near End", and a status with
            // none of these bits set prints "Successful".
            var mposStatus = await ((MPosControllerPrinter)MposDeviceObj).checkPrinterStatus();
            if ((mposStatus & 1) != 0)
            {
              printContentString += "Cover Open";
            }
            else
            {
              if ((mposStatus & 2) != 0)
              {
                printContentString += "Paper Empty";
              }
              else
              {
                if ((mposStatus & 4) != 0)
                {
                  printContentString += "Near End";
                }
                else
                {
                  if ((mposStatus & 8) != 0)
                  {
                    printContentString += "Error";
                  }
                  else
                  {
                    printContentString += "Successful";
                  }
                }
              }
            }
            printContentString += "\r\n";
            // Prints through PrintNormal, which repeats the enabled and printer checks that have
            // already passed here.
            result = await this.PrintNormal(printContentString);
            break;

          case 3:
            result = 1000;
            break;
        }

        printContentString = null;

      }

      return result;
    }

    /// <summary>
    /// Passes mode unchanged to setPagemode and returns its result, or 1006 when the device is not
    /// a printer.
    /// </summary>
    public async Task<int> PageModePrint(int mode)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("PageModePrint : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = await ((MPosControllerPrinter)MposDeviceObj).setPagemode(mode);
      }



      return result;
    }

    /// <summary>
    /// Maps the requested character set number to the number passed to setTextEncoding, and returns
    /// that call's result synchronously. Most numbers map to themselves, and numbers not listed
    /// also pass through unchanged. A few are replaced by the numbers SetTextEncoding picks for
    /// printer code page names: 8411 becomes 34, as for a name containing THAI11, and 7065 becomes
    /// 28, as for FARSI.
    /// </summary>
    public int SetCharacterSet(int characterSet)
    {
      var result = 1006;

      MPosDebug.WriteLine("SetCharacterSet : START");
      MPosDebug.WriteLine("SetCharacterSet : characterSet = " + characterSet);

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("SetCharacterSet : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      switch (characterSet)
      {
        case 437:
          characterSet = 437;
          break;
        case 850:
          characterSet = 850;
          break;
        case 860:
          characterSet = 860;
          break;
        case 863:
          characterSet = 863;
          break;
        case 865:
          characterSet = 865;
          break;
        case 1252:
          characterSet = 1252;
          break;
        case 866:
          characterSet = 866;
          break;
        case 852:
          characterSet = 852;
          break;
        case 858:
          characterSet = 858;
          break;
        case 862:
          characterSet = 862;
          break;
        case 8411:
          characterSet = 34;
          break;
        case 8414:
          characterSet = 31;
          break;
        case 8416:
          characterSet = 39;
          break;
        case 8418:
          characterSet = 35;
          break;
        case 8442:
          characterSet = 23;
          break;
        case 1253:
          characterSet = 1253;
          break;
        case 1254:
          characterSet = 1254;
          break;
        case 1257:
          characterSet = 1257;
          break;
        case 1251:
          characterSet = 1251;
          break;
        case 7065:
          characterSet = 28;
          break;
        case 737:
          characterSet = 737;
          break;
        case 775:
          characterSet = 775;
          break;
        case 1255:
          characterSet = 1255;
          break;
        case 855:
          characterSet = 855;
          break;
        case 857:
          characterSet = 857;
          break;
        case 928:
          characterSet = 928;
          break;
        case 1258:
          characterSet = 1258;
          break;
        case 1250:
          characterSet = 1250;
          break;
        case 3031:
          characterSet = 49;
          break;
        case 3032:
          characterSet = 50;
          break;
        case 5601:
          characterSet = 949;
          break;
        case 2312:
          characterSet = 936;
          break;
        case 6605:
          characterSet = 950;
          break;
        case 8374:
          characterSet = 932;
          break;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = ((MPosControllerPrinter)MposDeviceObj).setTextEncoding(characterSet);
      }

      MPosDebug.WriteLine("SetCharacterSet : END");
      return result;
    }

    /// <summary>
    /// Callback from Claim that turns the printer's code page name into a number and sets it as the
    /// text encoding. Names are matched by substring in the order below, and the first match wins.
    /// A name that matches none of them falls back to 1252. Some names share a number: KATAKANA and
    /// SHIFT-JIS both give 932.
    /// </summary>
    private void SetTextEncoding(string codepage)
    {
      MPosDebug.WriteLine("SetTextEncoding : START");
      MPosDebug.WriteLine("SetTextEncoding : codepage = " + codepage);

      var cs = 1252;

      if (codepage.IndexOf("PC437") >= 0)
      {
        cs = 437;
      }
      else if (codepage.IndexOf("PC850") >= 0)
      {
        cs = 850;
      }
      else if (codepage.IndexOf("PC852") >= 0)
      {
        cs = 852;
      }
      else if (codepage.IndexOf("PC855") >= 0)
      {
        cs = 855;
      }
      else if (codepage.IndexOf("PC857") >= 0)
      {
        cs = 857;
      }
      else if (codepage.IndexOf("PC858") >= 0)
      {
        cs = 858;
      }
      else if (codepage.IndexOf("PC860") >= 0)
      {
        cs = 860;
      }
      else if (codepage.IndexOf("PC862") >= 0)
      {
        cs = 862;
      }
      else if (codepage.IndexOf("PC863") >= 0)
      {
        cs = 863;
      }
      else if (codepage.IndexOf("PC864") >= 0)
      {
        cs = 864;
      }
      else if (codepage.IndexOf("PC865") >= 0)
      {
        cs = 865;
      }
      else if (codepage.IndexOf("PC866") >= 0)
      {
        cs = 866;
      }
      else if (codepage.IndexOf("PC737") >= 0)
      {
        cs = 737;
      }
      else if (codepage.IndexOf("PC775") >= 0)
      {
        cs = 775;
      }
      else if (codepage.IndexOf("PC928") >= 0)
      {
        cs = 928;
      }

      else if (codepage.IndexOf("WPC1250") >= 0)
      {
        cs = 1250;
      }
      else if (codepage.IndexOf("WPC1251") >= 0)
      {
        cs = 1251;
      }
      else if (codepage.IndexOf("WPC1252") >= 0)
      {
        cs = 1252;
      }
      else if (codepage.IndexOf("WPC1253") >= 0)
      {
        cs = 1253;
      }
      else if (codepage.IndexOf("WPC1254") >= 0)
      {
        cs = 1254;
      }
      else if (codepage.IndexOf("WPC1255") >= 0)
      {
        cs = 1255;
      }
      else if (codepage.IndexOf("WPC1256") >= 0)
      {
        cs = 1256;
      }
      else if (codepage.IndexOf("WPC1257") >= 0)
      {
        cs = 1257;
      }
      else if (codepage.IndexOf("WPC1258") >= 0)
      {
        cs = 1258;
      }

      else if (codepage.IndexOf("FARSI") >= 0)
      {
        cs = 28;
      }

      else if (codepage.IndexOf("KHMER") >= 0)
      {
        cs = 42;
      }

      else if (codepage.IndexOf("THAI11") >= 0)
      {
        cs = 34;
      }
      else if (codepage.IndexOf("THAI14") >= 0)
      {
        cs = 31;
      }
      else if (codepage.IndexOf("THAI16") >= 0)
      {
        cs = 39;
      }
      else if (codepage.IndexOf("THAI18") >= 0)
      {
        cs = 35;
      }
      else if (codepage.IndexOf("THAI42") >= 0)
      {
        cs = 23;
      }

      else if (codepage.IndexOf("TCVN-3(1)") >= 0)
      {
        cs = 49;
      }
      else if (codepage.IndexOf("TCVN-3(2)") >= 0)
      {
        cs = 50;
      }
      else if (codepage.IndexOf("VISCII") >= 0)
      {
        cs = 51;
      }
      else if (codepage.IndexOf("KATAKANA") >= 0)
      {
        cs = 932;
      }
      else if (codepage.IndexOf("KS5601") >= 0)
      {
        cs = 949;
      }
      else if (codepage.IndexOf("BIG5") >= 0)
      {
        cs = 950;
      }
      else if (codepage.IndexOf("GB2312") >= 0)
      {
        cs = 936;
      }
      else if (codepage.IndexOf("SHIFT-JIS") >= 0)
      {
        cs = 932;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        ((MPosControllerPrinter)MposDeviceObj).setTextEncoding(cs);
      }

      MPosDebug.WriteLine("SetTextEncoding : END");
    }


    /// <summary>
    /// Sets the enabled flag that the print, status, character-set and page-mode methods check; it
    /// sends nothing to the printer. Returns MPOS_FAIL_NOT_CLAIMED until a Claim succeeds, and 0
    /// once the flag is set; disabling follows the same rule.
    /// </summary>
    public int SetDeviceEnable(bool enable)
    {
      var result = 1006;



      if (DeviceClaimed == false)
      {
        result = (int)cordovaResult.MPOS_FAIL_NOT_CLAIMED;
        MPosDebug.WriteLine("SetDeviceEnable : MPOS_FAIL_NOT_CLAIMED");
        return result;
      }

      if (MposDeviceObj != null)
      {
        DeviceEnable = enable;
        result = 0;
      }

      MPosDebug.WriteLine("SetDeviceEnable : DeviceEnable = " + DeviceEnable.ToString());

      return result;
    }

    /// <summary>
    /// Passes the area unchanged to setPagemodePrintArea; the call runs synchronously and its
    /// result is returned in an already completed task.
    /// </summary>
    public async Task<int> SetPageModePrintArea(int x, int y, int width, int height)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("SetPageModePrintArea : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = ((MPosControllerPrinter)MposDeviceObj).setPagemodePrintArea(x, y, width, height);
      }

      return result;
    }

    /// <summary>
    /// Passes direction unchanged to setPagemodeDirection and returns its result, or 1006 when the
    /// device is not a printer.
    /// </summary>
    public async Task<int> SetPageModePrintDirection(int direction)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("SetPageModePrintDirection : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = ((MPosControllerPrinter)MposDeviceObj).setPagemodeDirection(direction);
      }

      return result;
    }

    /// <summary>
    /// Sets only the vertical position: x is passed as -1 and y comes from the caller, the reverse
    /// of SetPageModeHorizontalPosition.
    /// </summary>
    public async Task<int> SetPageModeVerticalPosition(int y)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("SetPageModeVerticalPosition : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = ((MPosControllerPrinter)MposDeviceObj).setPagemodePosition(-1, y);
      }

      return result;
    }

    /// <summary>
    /// Sets only the horizontal position: y is passed as -1 and x comes from the caller.
    /// </summary>
    public async Task<int> SetPageModeHorizontalPosition(int x)
    {
      var result = 1006;

      if (DeviceEnable == false)
      {
        MPosDebug.WriteLine("SetPageModeHorizontalPosition : MPOS_FAIL_DEVICE_DISABLE");
        return (int)cordovaResult.MPOS_FAIL_DEVICE_DISABLE;
      }

      if ((MposDeviceObj != null) && (MposDeviceObj is MPosControllerPrinter))
      {
        result = ((MPosControllerPrinter)MposDeviceObj).setPagemodePosition(x, -1);
      }

      return result;
    }
  }
}
