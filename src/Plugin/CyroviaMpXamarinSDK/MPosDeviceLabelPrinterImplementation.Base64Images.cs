using System;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

// UWP
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Label printer implementation of Plugin.CyroviaMpXamarinSDK
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /**
         * DrawImageWithBase64
         * @param base64String Base64 code
         * @param xPos X position
         * @param yPos Y position
         * @param width image width
         * @param brightness brightness
         * @param isDithering use dithering
         * @param isCompress use compress
         * @return success: 0, otherwise error code
         */
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            int resultCode = 1000;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : brightness = " + brightness + ", xPos = " + xPos + ", yPos = " + yPos + ", width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : isCompress = " + isCompress + ", base64String.Length = " + base64String.Length + ", isDithering = " + isDithering);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : END");

                return 1002;
            }

            {
                ///@note Part of API that depends on .NET 4.0 or higher
#if !NET40

                try
                {
                    // Printing data
                    InMemoryRandomAccessStream imageRAStream = new InMemoryRandomAccessStream();
                    Windows.Storage.Streams.DataWriter writer = new Windows.Storage.Streams.DataWriter(imageRAStream);

                    try
                    {
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : FromBase64String");
                        writer.WriteBytes(Convert.FromBase64String(base64String));

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : StoreAsync");
                        await writer.StoreAsync();

                        // Make stream start position
                        imageRAStream.Seek(0);

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : CreateAsync");
                        BitmapDecoder imageDecoder = await BitmapDecoder.CreateAsync(imageRAStream);

                        SoftwareBitmap sb = await imageDecoder.GetSoftwareBitmapAsync();
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelHeight = " + sb.PixelHeight + ", PixelWidth = " + sb.PixelWidth);

                        byte[] commandData = null;

                        // Number of horizontal pixels of resizied image
                        uint resizeWidth = 0;

                        // Number of vertical pixels of resized image
                        uint resizeHeight = 0;

                        // Check that final resized size
                        if (width == -2 || width < 0)
                        {
                            // Use original size
                            resizeWidth = imageDecoder.PixelWidth;
                            resizeHeight = imageDecoder.PixelHeight;
                        }
                        else
                        {
                            // Horizontal number of pixels at the time of resizing = width specifying number of pixels
                            resizeWidth = (uint)width;

                            // Vertical number of pixels when resizing = original vertical * resized horizontal / original horizontal (Aspect ratio is maintained)
                            resizeHeight = (imageDecoder.PixelHeight * resizeWidth) / imageDecoder.PixelWidth;
                        }

                        // For resizing
                        var transform = new BitmapTransform();

                        transform.ScaledWidth = resizeWidth;
                        transform.ScaledHeight = resizeHeight;

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelWidth = " + imageDecoder.PixelWidth + ", PixelHeight = " + imageDecoder.PixelHeight);
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                        // Get resized image
                        var pixel = await imageDecoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                        if(pixel != null)
                        {
                            if (isCompress)
                            {
                                commandData = MPosImagePrintCommand.getLabelRleCmd(
                                                                                   pixel.DetachPixelData(),
                                                                                   (uint)xPos,                                                 // x
                                                                                   (uint)yPos,                                                 // y
                                                                                   transform.ScaledWidth,
                                                                                   transform.ScaledHeight,
                                                                                   (uint)((brightness > 0) ? brightness : 50),   // brightness
                                                                                   isDithering,
                                                                                   128);                                               // threshold
                            }
                            else
                            {
                                commandData = MPosImagePrintCommand.getLabelLDCmd(pixel.DetachPixelData(),
                                                                                  (uint)xPos,                                                 // x
                                                                                  (uint)yPos,                                                 // y
                                                                                  transform.ScaledWidth,
                                                                                  transform.ScaledHeight,
                                                                                  (uint)((brightness > 0) ? brightness : 50),   // brightness
                                                                                  isDithering,
                                                                                  128);                                               // threshold
                            }

                            if (commandData != null)
                            {
                                // Add line feed
                                byte[] dataToSend = MPosByteArrayHelper.concat(commandData, System.Text.Encoding.ASCII.GetBytes("\r\n"));

                                int ret = await this._MPosConnection.writeAsync(this.DeviceID, dataToSend, true, true, 3000);
                                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : written bytes = " + ret + ", dataToSend = " + dataToSend.Length);

                                if (ret == dataToSend.Length)
                                {
                                    resultCode = 0;
                                }

                                dataToSend = null;
                            }
                        }

                        imageDecoder = null;
                        transform = null;
                    }
                    finally
                    {
                        writer?.Dispose();
                    }

                    writer = null;
                    imageRAStream = null;
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : ex = " + e.Message);
                }

#endif
            }

            return resultCode;
        }

        /**
         * @brief DrawImageWithBase64
         * @param base64String Base64 code
         * @param xPos X position
         * @param yPos Y position
         * @param width image width
         * @param threshold threshold
         * @param ditheringType ditheringType
         * @param compressType compressType
         * @return success: 0, otherwise error code
         */
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            int resultCode = 1000;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : threshold = " + threshold + ", xPos = " + xPos + ", yPos = " + yPos + ", width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : compressType = " + compressType + ", base64String.Length = " + base64String.Length + ", ditheringType = " + ditheringType);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : END");

                return 1002;
            }

            {
                ///@note Part of API that depends on .NET 4.0 or higher
#if !NET40

                try
                {
                    // Printing data
                    InMemoryRandomAccessStream imageRAStream = new InMemoryRandomAccessStream();
                    Windows.Storage.Streams.DataWriter writer = new Windows.Storage.Streams.DataWriter(imageRAStream);

                    try
                    {
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : FromBase64String");
                        writer.WriteBytes(Convert.FromBase64String(base64String));

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : StoreAsync");
                        await writer.StoreAsync();

                        // Make stream start position
                        imageRAStream.Seek(0);

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : CreateAsync");
                        BitmapDecoder imageDecoder = await BitmapDecoder.CreateAsync(imageRAStream);

                        SoftwareBitmap sb = await imageDecoder.GetSoftwareBitmapAsync();
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelHeight = " + sb.PixelHeight + ", PixelWidth = " + sb.PixelWidth);

                        byte[] commandData = null;

                        // Number of horizontal pixels of resizied image
                        uint resizeWidth = 0;

                        // Number of vertical pixels of resized image
                        uint resizeHeight = 0;

                        // Check that final resized size
                        if (width == -2 || width < 0)
                        {
                            // Use original size
                            resizeWidth = imageDecoder.PixelWidth;
                            resizeHeight = imageDecoder.PixelHeight;
                        }
                        else
                        {
                            // Horizontal number of pixels at the time of resizing = width specifying number of pixels
                            resizeWidth = (uint)width;

                            // Vertical number of pixels when resizing = original vertical * resized horizontal / original horizontal (Aspect ratio is maintained)
                            resizeHeight = (imageDecoder.PixelHeight * resizeWidth) / imageDecoder.PixelWidth;
                        }

                        // For resizing
                        var transform = new BitmapTransform();

                        transform.ScaledWidth = resizeWidth;
                        transform.ScaledHeight = resizeHeight;

                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelWidth = " + imageDecoder.PixelWidth + ", PixelHeight = " + imageDecoder.PixelHeight);
                        MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                        // Get resized image
                        var pixel = await imageDecoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                        if (pixel != null)
                        {
                            // Dithering is used unless the dithering type is NONE
                            bool        isDithering = true;
                            if (ditheringType == (int)Model.MPosImagePrintCommandFactoryDitheringType.NONE)
                            {
                                isDithering = false;
                            }

                            if (compressType == (int)Model.MPosImagePrintCommandFactoryCompressType.RLE)
                            {
                                commandData = MPosImagePrintCommand.getLabelRleCmd(
                                                                                   pixel.DetachPixelData(),
                                                                                   (uint)xPos,                                                 // x
                                                                                   (uint)yPos,                                                 // y
                                                                                   transform.ScaledWidth,
                                                                                   transform.ScaledHeight,
                                                                                   50,                                                // brightness
                                                                                   isDithering,
                                                                                   threshold);                                         // threshold
                            }
                            else if (compressType == (int)Model.MPosImagePrintCommandFactoryCompressType.LZMA)
                            {
                                commandData = MPosImagePrintCommand.getLabelLZMACmd(pixel.DetachPixelData(),
                                                                                  (uint)xPos,                                                 // x
                                                                                  (uint)yPos,                                                 // y
                                                                                  transform.ScaledWidth,
                                                                                  transform.ScaledHeight,
                                                                                  50,                                                // brightness
                                                                                  isDithering,
                                                                                  threshold);                                         // threshold
                            }
                            else
                            {
                                commandData = MPosImagePrintCommand.getLabelLDCmd(pixel.DetachPixelData(),
                                                                                  (uint)xPos,                                                 // x
                                                                                  (uint)yPos,                                                 // y
                                                                                  transform.ScaledWidth,
                                                                                  transform.ScaledHeight,
                                                                                  50,                                                // brightness
                                                                                  isDithering,
                                                                                  threshold);                                         // threshold
                            }

                            if (commandData != null)
                            {
                                // Add line feed
                                byte[] dataToSend = MPosByteArrayHelper.concat(commandData, System.Text.Encoding.ASCII.GetBytes("\r\n"));

                                int ret = await this._MPosConnection.writeAsync(this.DeviceID, dataToSend, true, true, 3000);
                                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : written bytes = " + ret + ", dataToSend = " + dataToSend.Length);

                                if (ret == dataToSend.Length)
                                {
                                    resultCode = 0;
                                }

                                dataToSend = null;
                            }
                        }

                        imageDecoder = null;
                        transform = null;
                    }
                    finally
                    {
                        writer?.Dispose();
                    }

                    writer = null;
                    imageRAStream = null;
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : ex = " + e.Message);
                }

#endif
            }

            return resultCode;
        }
    }
}
