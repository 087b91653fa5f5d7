/*
 * Turns images into byte streams of printer commands. Async helpers move image data between
 * storage and memory: one decodes a file into a 4-byte-per-pixel buffer scaled to a target width,
 * one downloads a URL into the temporary folder, and one encodes a bitmap into a fixed-name
 * temporary file that deleteTempImageFile removes. The command builders take such a pixel buffer
 * with its width and height and may dither it in place. They reduce it to one bit per pixel and
 * wrap the bits in band or strip headers, optionally run-length or LZMA compressed. The class
 * keeps no state besides the temporary file name, so calls need no order, but dithering rewrites
 * the caller's buffer.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

// 名前空間宣言
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    // MPosImagePrintCommandクラスの宣言部
    class MPosImagePrintCommand
    {
        // テンポラリファイル名を定義するフィールド
        private const string tempImgFileName = "tempImgFile";

        // 画像ファイルのPixelDataデータを生成するメソッド

        //* 形式 : public static async Task<byte[]> getResizedPixelData(StorageFile file, Guid decoderId, int targetWidth, uint[] imageSize)
        //* 引数 : file ・・・・・ PixelDataを生成する対象となるファイルを格納するStorageFileクラスオブジェクト
        //*       decoderId ・・・ PixelDataを生成する対象となるファイルの種別を表す識別子(BitmapDecoderクラスのVstaticBuffer reの１つ)
        //*       targetWidth ・・ 生成するPixelDataの画像幅の指定
        //*                       指定値が負の場合は、BitmapDecoderクラスオブジェクトが保持する値
        //*       imageSize ・・・・変化が完了した画像ファイルの幅と高さを格納する配列
        //*                       第1要素が幅、第2要素が高さにあたる
        //* 戻値 : PixelDataを格納したbyte配列が戻る
        public static async Task<byte[]> getResizedPixelData(StorageFile file, Guid decoderId, int targetWidth, uint[] imageSize)
        {

            // Stays null unless every step inside the try succeeds, so callers must treat null as
            // "could not decode".
            byte[] pixelData = null;
            MPosDebug.WriteLine("getResizedPixelData : START");

            try
            {
                // StorageFileからBitmapDecoder経由でOpenStreamしてImageData用streamを取得する
                using (IRandomAccessStream ras = await file.OpenAsync(FileAccessMode.Read))
                {
                    // 識別子をもとにBitmapDecoderを取得する
                    uint resizeWidth = 0;
                    uint resizeHeight = 0;
                    // The decoder reads the stream opened above, so it is only usable inside this
                    // using block.
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, ras);

                    // BitmapTransformを生成(リサイズ処理用)
                    if (targetWidth != -2 && targetWidth >= 0)
                    {
                        // The height keeps the aspect ratio with integer division. A 1200x800
                        // image with targetWidth 576 gives 576*800/1200 = 384 rows.
                        resizeWidth = (uint)targetWidth;
                        resizeHeight = (resizeWidth * decoder.PixelHeight) / decoder.PixelWidth;
                    }
                    else//-1 or -2
                    {
                        // Any negative targetWidth, and also -2, keeps the decoder's own size, so
                        // no scaling takes place.
                        resizeWidth = decoder.PixelWidth;
                        resizeHeight = decoder.PixelHeight;
                    }
                    // imageSize must have at least two elements. It is filled before the pixels
                    // are decoded, so it can hold the new size even when a later step fails and
                    // null is returned.
                    imageSize[0] = resizeWidth;
                    imageSize[1] = resizeHeight;
                    // The transform scales to exactly resizeWidth x resizeHeight, so the returned
                    // buffer holds resizeWidth*resizeHeight*4 bytes.
                    BitmapTransform transform = new BitmapTransform { ScaledWidth = resizeWidth, ScaledHeight = resizeHeight };

                    MPosDebug.WriteLine("getResizedPixelData : decoder.PixelWidth = " + decoder.PixelWidth);
                    MPosDebug.WriteLine("getResizedPixelData : decoder.PixelHeight = " + decoder.PixelHeight);

                    MPosDebug.WriteLine("getResizedPixelData : resizeWidth = " + resizeWidth);
                    MPosDebug.WriteLine("getResizedPixelData : resizeHeight = " + resizeHeight);

                    // ビットマップの変形イメージデータをロード
                    PixelDataProvider pixelDataProvider = await decoder.GetPixelDataAsync(
                        BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform,
                        ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
                    // The bytes are row-major Bgra8, four per pixel. This is the layout the
                    // command builders index as 4*(x + width*y), with the fourth byte of each
                    // pixel never read.
                    pixelData = pixelDataProvider.DetachPixelData();
                }
            }
            catch (Exception e)
            {
                // Any failure in opening, decoding or transforming lands here. The method only
                // logs it and returns the still-null pixelData.
                MPosDebug.WriteLine("getResizedPixelData : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("getResizedPixelData : Exception = " + e.ToString());
            }

            MPosDebug.WriteLine("getResizedPixelData : END");
            return pixelData;
        }

        // URLで指定した画像ファイルをダウンロードし、一時ファイルを生成するメソッド

        //* 形式 : public static async Task<string> createImageFileFromURL(string uriString)
        //* 引数 : uriString ・・・・ ダウンロード対象のファイルが格納されているURI
        //* 戻値 : 作成した一時ファイルのフルパスが格納された文字列が戻る
        public static async Task<string> createImageFileFromURL(string uriString)
        {
            // Stays empty on failure, so an empty string is how callers tell that nothing was
            // saved.
            string tempFileName = "";
            string fileName = "";

            MPosDebug.WriteLine("createImageFileFromURL : UriString = " + uriString);

            try
            {
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    // Readable streamを入手
                    Stream imageStreamData = await client.GetStreamAsync(new Uri(uriString));

                    // ファイル名を入手 (the path alone, without a query or fragment)
                    char[] charArray = new Uri(uriString).AbsolutePath.ToCharArray();
                    // The last segment of the escaped path becomes the file name: "/img/logo.png"
                    // reversed is "gnp.ogol/gmi/", its first '/'-piece is "gnp.ogol", and
                    // reversing again gives "logo.png". A path ending in '/' yields an empty name.
                    Array.Reverse(charArray);
                    uriString = new string(charArray);
                    charArray = uriString.Split('/')[0].ToCharArray();
                    Array.Reverse(charArray);
                    fileName = new string(charArray);

                    MPosDebug.WriteLine("createImageFileFromURL : fileName = " + fileName);

                    // ファイルを作成
                    MPosDebug.WriteLine("createImageFileFromURL : TemporaryFolder.Path = " + ApplicationData.Current.TemporaryFolder.Path);

                    // ReplaceExisting overwrites an earlier download with the same name. These
                    // files keep their URL-derived names, so deleteTempImageFile, which looks only
                    // for the fixed temporary name, does not remove them.
                    StorageFile savedFile = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                    using (Stream outputStream = await savedFile.OpenStreamForWriteAsync())
                    {
                        // ファイルを書き出し
                        await imageStreamData.CopyToAsync(outputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures of the request, of the URI parse and of the file write alike.
                // All of them return an empty string.
                MPosDebug.WriteLine("createImageFileFromURL : ex = " + ex.ToString());
                tempFileName = "";
                return tempFileName;
            }
            // The returned path joins the folder path and the derived name, so it matches the file
            // created above only when that name is a valid file name.
            tempFileName = Path.Combine(ApplicationData.Current.TemporaryFolder.Path, fileName);

            return tempFileName;
        }

        // テンポラリファイルを削除するメソッド
        //* 形式 : public static async Task<bool> deleteTempImageFile()
        //* 引数 : なし
        //* 戻値 : 削除に成功するとtrue、失敗するとfalseを返す
        public static async Task<bool> deleteTempImageFile()
        {
            try
            {
                MPosDebug.WriteLine("deleteTempImageFile : TemporaryFolder.Path = " + ApplicationData.Current.TemporaryFolder.Path);

                // GetFileAsync throws when the file does not exist, so a missing file ends in the
                // catch and yields false rather than an exception.
                StorageFile file = await ApplicationData.Current.TemporaryFolder.GetFileAsync(tempImgFileName);
                if (file != null)
                {
                    await file.DeleteAsync();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the lookup or the deletion threw.
            return false;
        }

        // WritableBitmapからデコードしファイルを作成し返すメソッド
        //* 形式 : public static async Task<StorageFile> writeableBitmapToStorageFile(WriteableBitmap WB, Guid encoderId)
        //* 引数 : WB ・・・ デコードする対象となるWritableBitmapクラスオブジェクト
        //*      : encoderId ・・・・・・デコードする画像の種別を表す識別子(BitmapEncoderクラスのStatic Guid型フィールドのいずれか)
        //* 戻値 : デコードしたファイルが格納されているStorageFileクラスオブジェクトが戻る
        public static async Task<StorageFile> writeableBitmapToStorageFile(WriteableBitmap WB, Guid encoderId)
        {
            StorageFile saveFile = null;

            MPosDebug.WriteLine("writeableBitmapToStorageFile : START");
            MPosDebug.WriteLine("writeableBitmapToStorageFile : encoderId = " + encoderId.ToString());

            try
            {
                MPosDebug.WriteLine("writeableBitmapToStorageFile : TemporaryFolder.Path = " + ApplicationData.Current.TemporaryFolder.Path);

                // ファイルを作成しファイルへのアクセスストリームを取得する。
                StorageFile file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(tempImgFileName, CreationCollisionOption.ReplaceExisting);
                // Assigned before any bytes are written, so the catch below must reset it.
                // Otherwise a half-written file would be returned as a success.
                saveFile = file;
                using (IRandomAccessStream writeStream = await file.OpenAsync(FileAccessMode.ReadWrite))
                {
                    MPosDebug.WriteLine("writeableBitmapToStorageFile : WB.PixelWidth = " + WB.PixelWidth);
                    MPosDebug.WriteLine("writeableBitmapToStorageFile : WB.PixelHeight = " + WB.PixelHeight);

                    // エンコードの結果が流し込まれるBitmapEncoder
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(encoderId, writeStream);

                    // Copies the whole BGRA pixel buffer of the bitmap into a managed array, which
                    // SetPixelData needs.
                    Stream pixelStream = WB.PixelBuffer.AsStream();
                    byte[] pixels = new byte[pixelStream.Length];
                    await pixelStream.ReadAsync(pixels, 0, pixels.Length);
                    // The bitmap's alpha is dropped and a fixed 96 dpi is recorded. The encoder
                    // format is whatever encoderId names.
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore,
                        (uint)WB.PixelWidth, (uint)WB.PixelHeight, 96.0, 96.0, pixels);

                    // The encoded image reaches the file only after FlushAsync completes, which
                    // must happen before the using block disposes the stream.
                    await encoder.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("writeableBitmapToStorageFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("writeableBitmapToStorageFile : Exception = " + ex.ToString());
                saveFile = null;
            }

            MPosDebug.WriteLine("writeableBitmapToStorageFile : END");

            return saveFile;
        }

        // byte型データの先頭が指定データとして連続している回数を返すメソッド
        //* 形式 : public static uint compressData(byte byCode, byte[] pSourceData, uint dwCurrentPos, uint dwRemainDataLength)
        //* 引数 : byCode ・・・・・・・・ 指定データ(0 or 255)
        //*      : pSourceData ・・・・・・ 処理対象のbyteデータ
        //*      : dwCurrentPos ・・・・・・ pSourceDataから処理を開始する位置の指定
        //*      : dwRemainDataLength ・・・pSourceData内で未処理の残りデータ長
        //* 戻値 : 指定データの数
        // ラスタ形式データのイメージデータを圧縮するための関数
        public static uint compressData(byte byCode, byte[] pSourceData, uint dwCurrentPos, uint dwRemainDataLength)
        {
            // Counts how many bytes equal to byCode follow from dwCurrentPos onward. The RLE
            // builders call it only when the byte at dwCurrentPos already matches, so they always
            // get at least 1.
            uint count = 0;
            uint i;

            // The fourth argument acts as an exclusive end index, not as a length. getLabelRleCmd
            // passes the array length, and getRleCmd passes the end of the current band, so runs
            // never cross that point. If the start is at or beyond it, 0 is returned.
            for (i = dwCurrentPos; i < dwRemainDataLength; i++)
            {
                if (pSourceData[i] == byCode)
                {
                    count++;
                    // The cap keeps each run length within one output byte. A run of 300 zero
                    // bytes becomes two runs, of 255 and 45.
                    if (count == 255)
                    {
                        return count;
                    }
                }
                else
                {
                    break;
                }
            }
            return count;
        }
        /*◇◇◇◇◇ ここまで共通で使用する関数 ◇◇◇◇◇*/

        /*◇◇◇◇◇ ここから ディザリング用 ◇◇◇◇◇*/
        // RoundのPolyfill
        private static double Round(double value)
        {
            // Adds 0.5 away from zero; callers then cast to byte, which truncates, so 143.75
            // becomes 144.25 and then 144, and 143.5 becomes 144.
            return value + ((value > 0) ? 0.5 : -0.5);
        }

        /// <summary>
        /// Changes pixelImg in place in three passes over all width*height pixels: a fixed
        /// brightening, a gray average, and Floyd-Steinberg error diffusion to pure black or white.
        /// At the end the first three bytes of every pixel are 0 or 255, and the fourth byte is
        /// left untouched.
        /// </summary>
        private static void applyDitherAlgorithm(byte[] pixelImg, uint width, uint height, int threshold = 128)
        {
            MPosDebug.WriteLine("applyDitherAlgorithm : START");

            MPosDebug.WriteLine("applyDitherAlgorithm : width = " + width + ", height = " + height);

            // A 15 percent intensity rate adds 255*15/100 = 38.25 to every channel before the gray
            // step, which makes the image lighter overall.
            double _intensityRate = 15;
            long _width = width;
            long _height = height;

            // ジグ
            for (int x = 0; x < _height; x++)
            {
                // Here x walks rows and y walks columns, and the pixel index 4*(y + width*x)
                // follows that.
                for (int y = 0; y < _width; y++)
                {
                    int r = pixelImg[4 * (y + _width * x)];
                    int g = pixelImg[4 * (y + _width * x) + 1];
                    int b = pixelImg[4 * (y + _width * x) + 2];

                    // The sum is truncated to int and then clamped to 255 below. For example 200 +
                    // 38.25 becomes 238, and 230 + 38.25 = 268 clamps to 255.
                    r = (int)(pixelImg[4 * (y + _width * x)] + 255 * _intensityRate / 100);
                    g = (int)(pixelImg[4 * (y + _width * x) + 1] + 255 * _intensityRate / 100);
                    b = (int)(pixelImg[4 * (y + _width * x) + 2] + 255 * _intensityRate / 100);

                    pixelImg[4 * (y + _width * x)] = r > 255 ? (byte)255 : (byte)r;
                    pixelImg[4 * (y + _width * x) + 1] = g > 255 ? (byte)255 : (byte)g;
                    pixelImg[4 * (y + _width * x) + 2] = b > 255 ? (byte)255 : (byte)b;
                }
            }

            // グレースケール化
            float newColor = 0;
            // Each pixel is replaced by the plain average of its first three bytes, so the channel
            // order (BGR from getResizedPixelData) does not matter.
            for (int i = 0; i < _height; i++)
            {
                for (int j = 0; j < _width; j++)
                {
                    byte red = pixelImg[4 * (j + _width * i)];
                    byte green = pixelImg[4 * (j + _width * i) + 1];
                    byte blue = pixelImg[4 * (j + _width * i) + 2];

                    // The sum is divided as integers before it is stored as a float, so 238 + 238
                    // + 255 = 731 gives 243, and Round then leaves 243 unchanged.
                    newColor = (red + green + blue) / 3;

                    pixelImg[4 * (j + _width * i)] = (byte)Round(newColor);
                    pixelImg[4 * (j + _width * i) + 1] = (byte)Round(newColor);
                    pixelImg[4 * (j + _width * i) + 2] = (byte)Round(newColor);
                }
            }

            // 白黒化
            long newRed = 0;
            long error = 0;
            float carry = 0;
            float newVal = 0;
            // The diffusion reads and writes only channel 0. Because pixels are visited left to
            // right and top to bottom, every neighbour that receives error is visited later, and
            // its quantization then sees the error it has collected.
            for (int i = 0; i < _height; i++)
            {
                for (int j = 0; j < _width; j++)
                {
                    int _pixColorLvl = 0;  // 0の場合3色(RGB)のいずれでもよい
                    // After the gray pass all three channels are equal, so channel 0 alone stands
                    // for the pixel's gray level.
                    byte redColor = pixelImg[4 * (j + _width * i) + _pixColorLvl];

                    if (redColor < threshold)
                    {
                        newRed = 0;
                    }
                    else
                    {
                        newRed = 255;
                    }

                    // The error is the gray level minus the chosen black (0) or white (255). A
                    // level of 100 under threshold 128 becomes 0 with error +100, and a level of
                    // 200 becomes 255 with error -55.
                    error = redColor - newRed;
                    pixelImg[4 * (j + _width * i) + _pixColorLvl] = (byte)newRed;

                    // Floyd-Steinbergアルゴリズムで周辺のピクセルを書き換え
                    // 右
                    if ((j + 1) < _width)
                    {
                        // The right neighbour gets 7/16 of the error. With error 100 that is
                        // 43.75, so a neighbour at 100 becomes 143.75, which rounds to 144.
                        carry = (7.0f / 16.0f) * error;
                        newVal = pixelImg[4 * (j + 1 + _width * i) + _pixColorLvl] + carry;
                        // The neighbour is clamped to 0..255 before it goes back into the byte
                        // array. Negative error can push it below 0, and positive error above 255.
                        if (newVal < 0)
                        {
                            pixelImg[4 * (j + 1 + _width * i) + _pixColorLvl] = (byte)0;
                        }
                        else if ((newVal >= 0) && (newVal < 255))
                        {
                            pixelImg[4 * (j + 1 + _width * i) + _pixColorLvl] = (byte)Round(newVal);
                        }
                        else
                        {
                            pixelImg[4 * (j + 1 + _width * i) + _pixColorLvl] = (byte)255;
                        }
                    }
                    // 下左
                    if (((i + 1) < _height) && ((j - 1) >= 0))
                    {
                        // The lower-left neighbour gets 3/16. The column check keeps the first
                        // column from reaching back into the previous row's pixel data.
                        carry = (3.0f / 16.0f) * error;
                        newVal = pixelImg[4 * (j - 1 + _width * (i + 1)) + _pixColorLvl] + carry;
                        if (newVal < 0)
                        {
                            pixelImg[4 * (j - 1 + _width * (i + 1)) + _pixColorLvl] = (byte)0;
                        }
                        else if ((newVal >= 0) && (newVal < 255))
                        {
                            pixelImg[4 * (j - 1 + _width * (i + 1)) + _pixColorLvl] = (byte)Round(newVal);
                        }
                        else
                        {
                            pixelImg[4 * (j - 1 + _width * (i + 1)) + _pixColorLvl] = (byte)255;
                        }
                    }
                    // 下
                    if ((i + 1) < _height)
                    {
                        // The pixel directly below gets 5/16 of the error.
                        carry = (5.0f / 16.0f) * error;
                        newVal = pixelImg[4 * (j + _width * (i + 1)) + _pixColorLvl] + carry;
                        if (newVal < 0)
                        {
                            pixelImg[4 * (j + _width * (i + 1)) + _pixColorLvl] = (byte)0;
                        }
                        else if ((newVal >= 0) && (newVal < 255))
                        {
                            pixelImg[4 * (j + _width * (i + 1)) + _pixColorLvl] = (byte)Round(newVal);
                        }
                        else
                        {
                            pixelImg[4 * (j + _width * (i + 1)) + _pixColorLvl] = (byte)255;
                        }
                    }
                    // 下右
                    if (((i + 1) < _height) && ((j + 1) < _width))
                    {
                        // The lower-right neighbour gets the last 1/16, so the four shares add up
                        // to the whole error.
                        carry = (1.0f / 16.0f) * error;
                        newVal = pixelImg[4 * (j + 1 + _width * (i + 1)) + _pixColorLvl] + carry;
                        if (newVal < 0)
                        {
                            pixelImg[4 * (j + 1 + _width * (i + 1)) + _pixColorLvl] = (byte)0;
                        }
                        else if ((newVal >= 0) && (newVal < 255))
                        {
                            pixelImg[4 * (j + 1 + _width * (i + 1)) + _pixColorLvl] = (byte)Round(newVal);
                        }
                        else
                        {
                            pixelImg[4 * (j + 1 + _width * (i + 1)) + _pixColorLvl] = (byte)255;
                        }
                    }
                    // Writes the chosen black or white into all three channels, so later code that
                    // tests all three channels sees the same value in each.
                    pixelImg[4 * (j + _width * i) + _pixColorLvl] = (byte)newRed;
                    pixelImg[4 * (j + _width * i) + 1] = (byte)newRed;
                    pixelImg[4 * (j + _width * i) + 2] = (byte)newRed;
                }
            }

            MPosDebug.WriteLine("applyDitherAlgorithm : END");
        }

        // バッファのビットイメージにディザリングと明度の調整を行いモノクロ化しバッファを返すメソッド
        private static byte[] getDitherImage(byte[] pixelImg, uint width, uint height, uint brightnessLevel, bool isDithering = true, int threshold = 128)
        {
            uint sourceOffset = 0;
            uint bytesPerRow = 0;
            uint w = width;
            uint h = height;
            uint workCount = 0;
            byte bitDataPix = 0x00;
            byte bitPosition = 0x00;
            byte[] imageBuffer = null;

            MPosDebug.WriteLine("getDitherImage : START");

            MPosDebug.WriteLine("getDitherImage : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getDitherImage : brightnessLevel = " + brightnessLevel + ", isDithering = " + isDithering);

            // ディザリング実行
            if (isDithering == true)
            {
                // When dithering is on, the caller's pixelImg is rewritten in place, so the same
                // buffer cannot be reused later as the original image.
                applyDitherAlgorithm(pixelImg, width, height, threshold);
            }


            // コマンド化の処理
            brightnessLevel = (brightnessLevel * 255) / 100;
            // brightnessLevel has just been scaled from a 0–100 percentage to 0–255 with integer
            // division. For example 50 becomes 12750/100 = 127. After dithering every channel is 0
            // or 255, so any level below 255 just separates black from white.
            MPosDebug.WriteLine("getDitherImage : brightnessLevel = " + brightnessLevel);

            // Rows are padded to whole bytes. A width of 10 gives 1 + 1 = 2 bytes per row, and a
            // width of 16 gives exactly 2.
            bytesPerRow = (uint)((w / 8) + (((w % 8) == 0) ? 0 : 1));
            // A new array starts zeroed, so every unset bit means white and the padding bits at
            // the end of a row stay 0.
            imageBuffer = new byte[(h * bytesPerRow)];

            for (uint y = 0; y < h; y++)
            {
                uint x = 0;

                for (uint j = 0; j < w; j++)
                {
                    sourceOffset = 4 * (j + (w * y));
                    // A pixel counts as white (bit 0) only when all three colour bytes are above
                    // the level. Otherwise it is black (bit 1).
                    if ((pixelImg[sourceOffset] > brightnessLevel) && (pixelImg[sourceOffset + 1] > brightnessLevel) && (pixelImg[sourceOffset + 2] > brightnessLevel))
                    {
                        bitDataPix = 0;
                    }
                    else
                    {
                        bitDataPix = 1;
                    }

                    // The leftmost pixel of each group of eight goes into the most significant
                    // bit. Pixel j = 0 uses bit 7, and j = 9 uses bit 6 of the row's second byte.
                    bitPosition = (byte)(7 - (j % 8));
                    // Since each bit position is written once into a zeroed byte, adding works
                    // like a bitwise OR.
                    imageBuffer[workCount] += (byte)(bitDataPix << bitPosition);
                    // x counts bits already placed in the current output byte and moves in step
                    // with j % 8, because it restarts at 0 for every row.
                    if (x == 7)
                    {
                        workCount++;
                        x = 0;
                    }
                    else
                    {
                        x++;
                    }
                }
                // A partial final byte in a row still advances the output index, so every row
                // starts on a byte boundary and the buffer is exactly h*bytesPerRow long.
                if (x != 0)
                {
                    workCount++;
                }
            }

            MPosDebug.WriteLine("getDitherImage : imgBuffer length = " + imageBuffer.Length);
            MPosDebug.WriteLine("getDitherImage : END");

            return imageBuffer;
        }

        // EscLまたはEpsonGrExtコマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getLabelLDCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : EscLのコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getLabelLDCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true, int threshold = 128)
        {
            // Builds a label image command: a 10-byte header of "LD", X and Y position, bytes per
            // row and height, followed by the packed 1-bit rows from getDitherImage without
            // compression.
            uint inWidth = width;
            uint inHeight = height;
            uint bytesPerRow = 0;
            uint outIndex = 0;
            byte[] ImageBuffer = null;
            byte[] outBuffer = null;

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));

            MPosDebug.WriteLine("getLabelLDCmd : START");

            MPosDebug.WriteLine("getLabelLDCmd : xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("getLabelLDCmd : width = " + width + ", height = " + height);

            // getDitherImage may dither pixelImg in place before it packs the bits, and its result
            // is height*bytesPerRow bytes.
            ImageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);
            MPosDebug.WriteLine("getLabelLDCmd : imgBuffer.Length = " + ImageBuffer.Length);

            if (ImageBuffer == null)
            {
                MPosDebug.WriteLine("getLabelLDCmd : END");
                return null;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // The header holds four 16-bit little-endian values after the two letters. An xPos of
            // 300 is written as 44, then 1.
            outBuffer = new byte[ImageBuffer.Length + 10];
            outBuffer[outIndex++] = 0x4C;//L
            outBuffer[outIndex++] = 0x44;//D
            outBuffer[outIndex++] = (byte)((xPos % 256));
            // Only the low 16 bits survive. An xPos of 70000 gives 70000/256 = 273, which the byte
            // cast makes 17, so the value sent is 70000 mod 65536 = 4464.
            outBuffer[outIndex++] = (byte)((xPos / 256));
            outBuffer[outIndex++] = (byte)((yPos % 256));
            outBuffer[outIndex++] = (byte)((yPos / 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow % 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow / 256));
            outBuffer[outIndex++] = (byte)((inHeight % 256));
            outBuffer[outIndex++] = (byte)((inHeight / 256));
            for (uint z = 0; z < ImageBuffer.Length; z++)
            {
                outBuffer[outIndex++] = ImageBuffer[z];
            }

            // Here outIndex equals the allocated length, so this copy yields an array of the same
            // 10 + height*bytesPerRow bytes.
            byte[] separatedBuffer = new byte[outIndex];

            // separatedBufferに格納されている分だけコピー
            System.Buffer.BlockCopy(outBuffer, 0, separatedBuffer, 0, (int)outIndex);

            // outBuffer差し替え
            outBuffer = separatedBuffer;

            MPosDebug.WriteLine("getLabelLDCmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getLabelLDCmd : END");

            return outBuffer;
        }

        // EscLコマンド ラスタ形式(RLE圧縮)を使用する コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getLabelRleCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : EscLのコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getLabelRleCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true, int threshold = 128)
        {
            uint inWidth = width;
            uint inHeight = height;
            uint bytesPerRow = 0;
            uint outIndex = 0;
            byte[] ImageBuffer = null;
            byte[] outBuffer = null;

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));

            MPosDebug.WriteLine("getLabelRleCmd : START");

            MPosDebug.WriteLine("getLabelRleCmd : xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("getLabelRleCmd : width = " + width + ", height = " + height);

            ImageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);
            MPosDebug.WriteLine("getLabelRleCmd : imgBuffer.Length = " + ImageBuffer.Length);

            if (ImageBuffer == null)
            {
                MPosDebug.WriteLine("getLabelRleCmd : END");
                return null;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // Same position, row and height fields as the "LD" form, but after a 4-byte "LCR" tag.
            // Room is reserved for the whole uncompressed image, which the run-length coding below
            // can outgrow only through single-byte runs.
            outBuffer = new byte[ImageBuffer.Length + 12];
            outBuffer[outIndex++] = 0x4C;//L
            outBuffer[outIndex++] = 0x43;//C
            outBuffer[outIndex++] = 0x52;//R
            outBuffer[outIndex++] = 0x00;//無圧縮0x00
            outBuffer[outIndex++] = (byte)((xPos % 256));
            outBuffer[outIndex++] = (byte)((xPos / 256));
            outBuffer[outIndex++] = (byte)((yPos % 256));
            outBuffer[outIndex++] = (byte)((yPos / 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow % 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow / 256));
            outBuffer[outIndex++] = (byte)((inHeight % 256));
            outBuffer[outIndex++] = (byte)((inHeight / 256));

            for (uint z = 0; z < ImageBuffer.Length; z++)
            {
                // Only 0x00 (all white) and 0xFF (all black) bytes are run-length coded, as the
                // byte followed by its run length. Other bytes are copied as they are. For example
                // 00 00 00 A5 FF becomes 00 03 A5 FF 01.
                if ((ImageBuffer[z] == 0x00) || (ImageBuffer[z] == 0xFF))
                {
                    // The end index is the whole image, so runs here may go on across row
                    // boundaries, up to 255 bytes.
                    uint count = compressData(ImageBuffer[z], ImageBuffer, z, (uint)ImageBuffer.Length);
                    // A run of one turns one input byte into two output bytes, so the buffer grows
                    // by one. Longer runs never take more room than the bytes they replace.
                    if (count == 1)
                    {        // ランが１のデータが必要な時はexpandBufferを拡張する

                        // テンポラリバッファの作成
                        byte[] separatedBuffer = new byte[outBuffer.Length + 1];
                        System.Buffer.BlockCopy(outBuffer, 0, separatedBuffer, 0, outBuffer.Length);
                        outBuffer = separatedBuffer;
                    }
                    outBuffer[outIndex++] = ImageBuffer[z];
                    outBuffer[outIndex++] = (byte)count;

                    // Skips the rest of the run. The loop's own z++ then moves past its last byte,
                    // so z lands on the first byte after the run.
                    z += count - 1;
                }
                else
                {
                    outBuffer[outIndex++] = ImageBuffer[z];
                }
            }

            // Copies only the bytes written, dropping the unused reserve left by runs longer than
            // two.
            byte[] separatedBuffer1 = new byte[outIndex];

            // separatedBufferに格納されている分だけコピー
            System.Buffer.BlockCopy(outBuffer, 0, separatedBuffer1, 0, (int)outIndex);

            // outBuffer差し替え
            outBuffer = separatedBuffer1;

            MPosDebug.WriteLine("getLabelRleCmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getLabelRleCmd : END");

            return outBuffer;
        }

        // EscLコマンド LZMA圧縮を使用する コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getLabelLZMACmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : EscLのコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getLabelLZMACmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true, int threshold = 128)
        {
            uint inWidth = width;
            uint inHeight = height;
            uint bytesPerRow = 0;
            uint outIndex = 0;
            byte[] ImageBuffer = null;
            byte[] outBuffer = null;

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));

            MPosDebug.WriteLine("getLabelLZMACmd : START");

            MPosDebug.WriteLine("getLabelLZMACmd : xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("getLabelLZMACmd : width = " + width + ", height = " + height);

            ImageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);
            MPosDebug.WriteLine("getLabelLZMACmd : imgBuffer.Length = " + ImageBuffer.Length);

            if (ImageBuffer == null)
            {
                MPosDebug.WriteLine("getLabelLZMACmd : END");
                return null;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // The 12-byte header matches the "LCR" form with an "LCL" tag. It is followed by a
            // 3-byte compressed length and the LZMA data. The extra 15 bytes cover header and
            // length when the data shrinks under compression.
            outBuffer = new byte[ImageBuffer.Length + 15];
            outBuffer[outIndex++] = 0x4C;//L
            outBuffer[outIndex++] = 0x43;//C
            outBuffer[outIndex++] = 0x4C;//L
            outBuffer[outIndex++] = 0x00;
            outBuffer[outIndex++] = (byte)((xPos % 256));
            outBuffer[outIndex++] = (byte)((xPos / 256));
            outBuffer[outIndex++] = (byte)((yPos % 256));
            outBuffer[outIndex++] = (byte)((yPos / 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow % 256));
            outBuffer[outIndex++] = (byte)((bytesPerRow / 256));
            outBuffer[outIndex++] = (byte)((inHeight % 256));
            outBuffer[outIndex++] = (byte)((inHeight / 256));

            // LZMAで圧縮データを作成する
            byte[] lzmaBuffer = SevenZip.Compression.LZMA.SevenZipHelper.Compress(ImageBuffer);

            // When compression makes the data larger, a bigger buffer is made and only the 12
            // header bytes written so far are carried over.
            if (ImageBuffer.Length < lzmaBuffer.Length)
            {
                //圧縮後のimageBuffer.Length＞元データのimageBuffer.Length
                //      パディングした分だけコピー
                //      ※ 回避策
                byte[] separatedBuffer = new byte[lzmaBuffer.Length + 15];
                System.Buffer.BlockCopy(outBuffer, 0, separatedBuffer, 0, (int)outIndex);
                outBuffer = separatedBuffer;
            }

            // 圧縮データの長さを格納
            outBuffer[outIndex++] = (byte)(lzmaBuffer.Length % 256);
            // Together with the byte above, this makes a 24-bit little-endian length. 70000 bytes
            // are written as 0x70, 0x11 (273 truncated to a byte) and 0x01.
            outBuffer[outIndex++] = (byte)(lzmaBuffer.Length / 256);
            outBuffer[outIndex++] = (byte)(lzmaBuffer.Length / 65536);

            // 圧縮データを格納
            System.Buffer.BlockCopy(lzmaBuffer, 0, outBuffer, (int)outIndex, lzmaBuffer.Length);

            // 圧縮データの長さ分を足す
            outIndex += (uint)lzmaBuffer.Length;

            byte[] separatedBuffer1 = new byte[outIndex];

            // separatedBufferに格納されている分だけコピー
            System.Buffer.BlockCopy(outBuffer, 0, separatedBuffer1, 0, (int)outIndex);

            // outBuffer差し替え
            outBuffer = separatedBuffer1;

            MPosDebug.WriteLine("getLabelLZMACmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getLabelLZMACmd : END");

            return outBuffer;
        }


        /*◇◇◇◇◇ ここまで ディザリング用 ◇◇◇◇◇*/

        /*◇◇◇◇◇ ここから エスペジコマンド用 ◇◇◇◇◇*/

        // ラスタ形式(RLE圧縮)方式 コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getRleCmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : alignment ・・・・・・・・ 印字時の左右方向の配置指示値を指定するint変数
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : コマンド生成に成功するとデータが格納されたbyte型配列が戻る
        public static byte[] getRleCmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true, int threshold = 128)
        {
            // Builds banded raster commands of at most 100 rows. Each band has a 12-byte header, a
            // run-length coded body confined to that band, and a 5-byte closing sequence. A
            // three-byte alignment command is added in front at the end.
            const uint ESC_RL_MAX_LINE = 100;				// 一回に印字する行の最大数
            const int  ESC_RL_HEADER_SIZE = 12;				// ヘッダーのバイトサイズ
            const uint ESC_RL_BREAK_SIZE = 5;				// フッターのバイトサイズ

            uint bytesPerRow = 0;
            uint inWidth = width;
            uint inHeight = height;
            uint destIndex = 0;
            uint escLineMax = ESC_RL_MAX_LINE;				//一回に印刷できる行の最大数
            uint outHeight = inHeight;
            // The number of bands, rounded up. A height of 250 gives 2 + 1 = 3 bands, of 100, 100
            // and 50 rows.
            uint escLoopMax = (uint)((outHeight / escLineMax) + (((outHeight % escLineMax) == 0) ? 0 : 1));	//escLineMask単位の配列は何個存在するか

            MPosDebug.WriteLine("getRleCmd : START");

            MPosDebug.WriteLine("getRleCmd : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getRleCmd : brightnessLevel = " + brightnessLevel + ", alignment = " + alignment);

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));

            //生成するCMDの最大量分の配列を生成する
            int outSize = ((ESC_RL_HEADER_SIZE + (int)ESC_RL_BREAK_SIZE) * (int)escLoopMax) + (int)(bytesPerRow * outHeight);
            // The reserve is 17 header and trailer bytes per band plus the raw bit image.
            // Single-byte runs below grow it one byte at a time.
            uint inHeightLeft = outHeight;
            uint inLocation = 0;
            byte[] outBuffer = new byte[outSize];

            //高さ情報
            byte[] imageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);
            // imageBuffer holds height*bytesPerRow bytes; bands read from it by byte offset
            // inLocation*bytesPerRow.

            while (inHeightLeft > 0)
            {
                // Every band has 100 rows except possibly the last, which takes what remains.
                uint bandHeight = (inHeightLeft > ESC_RL_MAX_LINE) ? ESC_RL_MAX_LINE : inHeightLeft;
                {
                    //Rleコマンド
                    outBuffer[destIndex++] = 0x08;
                    // With the 0x08 written just above, this starts the band header. The fixed
                    // zero bytes come first, then a 16-bit width and a 16-bit band height.
                    outBuffer[destIndex++] = 0x43;//'C'
                    outBuffer[destIndex++] = 0x52;//'R'
                    outBuffer[destIndex++] = 0x00;//無圧縮0x00
                    outBuffer[destIndex++] = 0x00;//0x00
                    outBuffer[destIndex++] = 0x00;//0x00
                    outBuffer[destIndex++] = 0x00;//0x00
                    outBuffer[destIndex++] = 0x00;//0x00
                    // The width is sent in dots and rounded up to whole bytes. A 10-pixel-wide
                    // image gives 2 bytes per row, so 16 dots.
                    outBuffer[destIndex++] = (byte)((bytesPerRow * 8) % 256);
                    outBuffer[destIndex++] = (byte)((bytesPerRow * 8) / 256);
                    outBuffer[destIndex++] = (byte)(bandHeight % 256);
                    outBuffer[destIndex++] = (byte)(bandHeight / 256);
                }

                // Exclusive end index of this band in imageBuffer, for example 2*(100 + 100) = 400
                // for the second band of a 2-byte-wide image.
                uint inCount = bytesPerRow * (inLocation + bandHeight);	//ラスタの合計バイト数？
                uint continuityCount = 0;
                uint i = inLocation * bytesPerRow;

                for (; i < inCount; i++)
                {
                    if ((imageBuffer[i] == 0x00) || (imageBuffer[i] == 0xFF))
                    {
                        // Passing the band end as the limit keeps every run inside this band's
                        // body, so each band can be decoded on its own.
                        continuityCount = compressData(imageBuffer[i], imageBuffer, i, inCount);

                        // A run of one needs two output bytes for one input byte, which the
                        // reserve does not count, so the buffer grows by one byte.
                        if (continuityCount == 1)
                        {
                            //信頼性の低いランレングス圧縮処理(0x01方式で埋める)               				
                            //0x01のコマンド領域を確保する                				
                            byte[] buffer = new byte[outBuffer.Length + 1];
                            //既にコピーしたコマンドデータをoutBufferにする
                            Buffer.BlockCopy(outBuffer, 0, buffer, 0, outBuffer.Length);
                            outBuffer = buffer;
                        }

                        outBuffer[destIndex] = imageBuffer[i];
                        destIndex++;
                        // データ数を一単位としてランレングス圧縮方式が書くデータをコピーする「 (0x00 or 0xFF) EA」
                        outBuffer[destIndex] = (byte)continuityCount;
                        destIndex++;
                        // 処理連続 ( (0x00 or 0xFF) ED) の分だけ処理済みのデータが存在しているため、その処理済みの文を繰り越す
                        i += (continuityCount - 1);
                    }
                    else
                    {
                        outBuffer[destIndex] = imageBuffer[i];
                        destIndex++;
                    }
                }

                // Moves to the next band. The loop ends once all rows are used, and a height of 0
                // produces no bands.
                inHeightLeft -= bandHeight;
                inLocation += bandHeight;

                // Five-byte sequence that closes the band, marked by 0xFF in its fourth byte.
                outBuffer[destIndex++] = 0x08;//BLの開始
                outBuffer[destIndex++] = 0x43;//'C'
                outBuffer[destIndex++] = 0x52;//'R'
                outBuffer[destIndex++] = 0xFF;//終了フラグ0xFF
                outBuffer[destIndex++] = 0x00;//0x00
            }

            // 配置を設定コマンドを付ける
            byte[] buf;
            // Alignment values other than left, centre and right give three zero bytes, so the
            // prefix is always three bytes long.
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    buf = new byte[] { 0x1b, 0x61, 0x00 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    buf = new byte[] { 0x1b, 0x61, 0x01 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    buf = new byte[] { 0x1b, 0x61, 0x02 };
                    break;
                default:
                    buf = new byte[] { 0x00, 0x00, 0x00 };
                    break;
            }

            // Prepends the alignment bytes and keeps only the destIndex bytes actually written,
            // dropping the unused reserve.
            byte[] separatedBuffer = new byte[destIndex + buf.Length];

            Buffer.BlockCopy(buf, 0, separatedBuffer, 0, buf.Length);
            Buffer.BlockCopy(outBuffer, 0, separatedBuffer, buf.Length, (int)destIndex);

            outBuffer = separatedBuffer;

            MPosDebug.WriteLine("getRleCmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getRleCmd : END");

            return outBuffer;
        }

        // ESC *方式 コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getEscStarCmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDitherng = true)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : alignment ・・・・・・・・ 印字時の左右方向の配置指示値を指定するint変数
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //* 戻値 : ESC *のコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getEscStarCmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true)
        {
            // Builds column-format image data in strips of 8 rows. Unlike the other builders it
            // does not call getDitherImage, and it packs each column of eight pixels into one byte
            // itself.
            uint stripCount = 0;
            uint inWidth = width;
            uint inHeight = height;
            uint destIndex = 0;
            byte[] outBuffer = null;

            MPosDebug.WriteLine("getEscStarCmd : START");

            MPosDebug.WriteLine("getEscStarCmd : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getEscStarCmd : brightnessLevel = " + brightnessLevel + ", isDithering = " + isDithering);

            // ディザリング実行
            if (isDithering == true)
            {
                // The threshold is not passed here, so dithering always uses the default of 128.
                applyDitherAlgorithm(pixelImg, width, height);
            }

            // コマンド化の処理
            brightnessLevel = (brightnessLevel * 255) / 100;
            MPosDebug.WriteLine("getEscStarCmd : brightnessLevel = " + brightnessLevel);

            // The number of strips, rounded up. A height of 20 gives 3 strips covering rows 0–23,
            // and rows 20–23 stay white.
            stripCount = (uint)((inHeight / 8) + (((inHeight % 8) == 0) ? 0 : 1));

            // Each strip takes 3 + 3 + 2 header bytes, one byte per column and 3 trailing bytes,
            // which is 11 + width in total. So this allocation matches what is written exactly.
            outBuffer = new byte[(11 * stripCount) + (inWidth * stripCount)];

            // i is the top row of the current strip.
            for (uint i = 0; i < inHeight; i += 8)
            {
                //ラスタモード初期化
                outBuffer[destIndex++] = 0x1b;
                outBuffer[destIndex++] = 0x72;
                outBuffer[destIndex++] = 0x00;

                //方式変更
                outBuffer[destIndex++] = 0x1b;
                outBuffer[destIndex++] = 0x2a;
                outBuffer[destIndex++] = 0x01;

                //幅送信
                outBuffer[destIndex++] = (byte)(inWidth % 256);
                // Width in pixels as a 16-bit little-endian value, together with the low byte
                // written just above.
                outBuffer[destIndex++] = (byte)(inWidth / 256);

                // Builds one byte per column, from the eight rows of this strip.
                for (uint j = 0; j < inWidth; j++)
                {
                    byte Q1 = 0x00;
                    byte C1 = 0x80;
                    byte bitDataPix = 0x00;

                    //Q1を8ピクセル分作る
                    for (int k = 0; k < 8; k++)
                    {
                        // Rows past the image bottom in the last strip are not read from pixelImg
                        // and stay white; this bound keeps the index inside the buffer.
                        bitDataPix = 0;
                        if ((4 * (j + (inWidth * (i + k))) < (4 * inWidth * inHeight)))
                        {
                            if ((pixelImg[(4 * (j + (inWidth * (i + k))))] > brightnessLevel)
                                && (pixelImg[(4 * (j + (inWidth * (i + k))) + 1)] > brightnessLevel)
                                && (pixelImg[(4 * (j + (inWidth * (i + k))) + 2)] > brightnessLevel))
                            {
                                bitDataPix = 0;
                            }
                            else
                            {
                                bitDataPix = 1;
                            }
                        }

                        // C1 starts at 0x80 and shifts right, so the strip's top row lands in the
                        // most significant bit. A column that is black only in its top two rows
                        // gives 0xC0.
                        Q1 |= (byte)(bitDataPix * C1);
                        C1 = (byte)(C1 >> 1);
                    }
                    outBuffer[destIndex++] = Q1;
                }

                //改行させる、右ローテート処理
                outBuffer[destIndex++] = 0x1b;
                // Closes the strip with the line-feed sequence that ends in 8, which moves the
                // print position down by the strip's height.
                outBuffer[destIndex++] = 0x4A;
                outBuffer[destIndex++] = 8;

            }

            byte[] buf;
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    buf = new byte[] { 0x1b, 0x61, 0x00 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    buf = new byte[] { 0x1b, 0x61, 0x01 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    buf = new byte[] { 0x1b, 0x61, 0x02 };
                    break;
                default:
                    buf = new byte[] { 0x00, 0x00, 0x00 };
                    break;
            }

            byte[] separatedBuffer = new byte[destIndex + buf.Length];

            Buffer.BlockCopy(buf, 0, separatedBuffer, 0, buf.Length);
            Buffer.BlockCopy(outBuffer, 0, separatedBuffer, buf.Length, (int)destIndex);

            outBuffer = separatedBuffer;

            MPosDebug.WriteLine("getEscStarCmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getEscStarCmd : END");

            return outBuffer;
        }

        // GS v 0 方式 コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getGSv0Cmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : alignment ・・・・・・・・ 印字時の左右方向の配置指示値を指定するint変数
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : GS v 0のコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getGSv0Cmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true, int threshold = 128)
        {
            // Builds banded GS v 0 commands of at most 100 rows. Each band has an 8-byte header
            // followed by its uncompressed bytes from getDitherImage, and an alignment prefix is
            // added in front.
            const uint GSV0_MAX_LINE = 100;			        // 一回に印字する行の最大数
            const int GSV0_HEADER_SIZE = 12;				// ヘッダーのバイトサイズ

            uint bytesPerRow = 0;
            uint inWidth = width;
            uint inHeight = height;
            uint destIndex = 0;
            uint gsv0LineMax = GSV0_MAX_LINE;               //一回に印刷できる行の最大数
            uint outHeight = inHeight;
            uint gsv0LoopMax = (uint)((outHeight / gsv0LineMax) + (((outHeight % gsv0LineMax) == 0) ? 0 : 1)); //gsv0LineMask単位の配列は何個存在するか

            MPosDebug.WriteLine("getGSv0Cmd : START");

            MPosDebug.WriteLine("getGSv0Cmd : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getGSv0Cmd : brightnessLevel = " + brightnessLevel + ", alignment = " + alignment);

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));   //1ラインのバイト数

            //生成するCMDの最大量分の配列を生成する
            int outSize = (GSV0_HEADER_SIZE * (int)gsv0LoopMax) + (int)(bytesPerRow * outHeight);
            // The reserve is 12 bytes per band, but each band header uses only 8. The final copy
            // keeps only destIndex bytes, so the spare room is dropped.
            uint inHeightLeft = outHeight;
            uint inLocation = 0;
            byte[] outBuffer = new byte[outSize];

            //高さ情報
            byte[] imageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);

            while (inHeightLeft > 0)
            {
                // Each band has 100 rows except possibly the last.
                uint bandHeight = (inHeightLeft > GSV0_MAX_LINE) ? GSV0_MAX_LINE : inHeightLeft;
                {
                    //GS v 0コマンドを作成
                    outBuffer[destIndex++] = 0x1d;
                    // The header carries bytes per row and band height as 16-bit little-endian
                    // values. The width here is in bytes, unlike the dot width used by getRleCmd.
                    outBuffer[destIndex++] = 0x76;
                    outBuffer[destIndex++] = 0x30;//ビット情報
                    outBuffer[destIndex++] = 0x00;//倍幅?倍角？
                    outBuffer[destIndex++] = (byte)(bytesPerRow % 256);
                    outBuffer[destIndex++] = (byte)(bytesPerRow / 256);
                    outBuffer[destIndex++] = (byte)(bandHeight % 256);
                    outBuffer[destIndex++] = (byte)(bandHeight / 256);
                }

                //変換後イメージデータのコピー
                uint inCount = bytesPerRow * (inLocation + bandHeight);	//ラスタの合計バイト数？
                // Copies this band's rows as they are, starting at byte inLocation*bytesPerRow.
                uint j = inLocation * bytesPerRow;
                for (; j < inCount; j++)
                {
                    outBuffer[destIndex++] = imageBuffer[j];
                }

                inHeightLeft -= bandHeight;
                inLocation += bandHeight;
            }

            // 配置を設定コマンドを付ける
            byte[] buf;
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    buf = new byte[] { 0x1b, 0x61, 0x00 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    buf = new byte[] { 0x1b, 0x61, 0x01 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    buf = new byte[] { 0x1b, 0x61, 0x02 };
                    break;
                default:
                    buf = new byte[] { 0x00, 0x00, 0x00 };
                    break;
            }

            // The output is the three alignment bytes followed by the destIndex bytes written.
            byte[] separatedBuffer = new byte[destIndex + buf.Length];

            Buffer.BlockCopy(buf, 0, separatedBuffer, 0, buf.Length);
            Buffer.BlockCopy(outBuffer, 0, separatedBuffer, buf.Length, (int)destIndex);

            outBuffer = separatedBuffer;

            MPosDebug.WriteLine("getGSv0Cmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getGSv0Cmd : END");

            return outBuffer;
        }

        // GS v 0 方式(LZMA圧縮) コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getLZMACmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : alignment ・・・・・・・・ 印字時の左右方向の配置指示値を指定するint変数
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : GS v 0のコマンド生成に成功するとデータが格納されたbyte型配列が戻る、失敗するとnullが戻る
        public static byte[] getLZMACmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true, int threshold = 128)
        {
            // Wraps each band of up to 100 rows as a complete GS v 0 command and compresses it
            // with LZMA. The result goes into a container with an 8-byte header, a 24-bit length
            // and a 4-byte end marker. An alignment prefix is added in front at the end.
            const uint ESCL_MAX_LINE = 100; 		    // 一回に印字する行の最大数
            const int ESCL_HEADER_SIZE = 24;			// GSv0ヘッダー＋LCLヘッダー

            uint bytesPerRow = 0;
            uint inWidth = width;
            uint inHeight = height;
            uint destIndex = 0;
            uint escLineMax = ESCL_MAX_LINE;            //一回に印刷できる行の最大数
            uint outHeight = inHeight;
            uint escLoopMax = (uint)((outHeight / escLineMax) + (((outHeight % escLineMax) == 0) ? 0 : 1)); //escLineMask単位の配列は何個存在するか

            MPosDebug.WriteLine("getLZMACmd : START");

            MPosDebug.WriteLine("getLZMACmd : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getLZMACmd : brightnessLevel = " + brightnessLevel + ", alignment = " + alignment);

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));   //1ラインのバイト数

            //生成するCMDの最大量分の配列を生成する
            int outSize = (ESCL_HEADER_SIZE * (int)escLoopMax) + (int)(bytesPerRow * outHeight);
            // The reserve is 24 bytes per band plus the raw image. Compressed bands can outgrow
            // it, so space is checked again for each band.
            uint inHeightLeft = outHeight;
            uint inLocation = 0;
            byte[] outBuffer = new byte[outSize];

            //高さ情報
            byte[] imageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);

            while (inHeightLeft > 0)
            {
                uint bandHeight = (inHeightLeft > ESCL_MAX_LINE) ? ESCL_MAX_LINE : inHeightLeft;
                {
                    //変換後データ領域のサイズ＋ヘッダーサイズ(コマンド:GS v 0 = 8)
                    int bandWidth = (int)(bytesPerRow * bandHeight);

                    // The band's GS v 0 header and its bytes are compressed together, so the
                    // printer receives the whole command in compressed form.
                    byte[] tempBuffer = new byte[bandWidth + 8];

                    //GS v 0コマンドを作成
                    tempBuffer[0] = 0x1d;
                    tempBuffer[1] = 0x76;
                    tempBuffer[2] = 0x30;//ビット情報
                    tempBuffer[3] = 0x00;//倍幅?倍角？
                    tempBuffer[4] = (byte)(bytesPerRow % 256);
                    tempBuffer[5] = (byte)(bytesPerRow / 256);
                    tempBuffer[6] = (byte)(bandHeight % 256);
                    tempBuffer[7] = (byte)(bandHeight / 256);
                    // Copies bytesPerRow*bandHeight bytes, starting at this band's first row.
                    Buffer.BlockCopy(imageBuffer, (int)(inLocation * bytesPerRow), tempBuffer, 8, bandWidth);//GYXの本体を格納


                    //LZMA圧縮を行う
                    byte[] lzmaBuffer = SevenZip.Compression.LZMA.SevenZipHelper.Compress(tempBuffer);

                    // 12 is the 8-byte container header plus the 4-byte end marker. The buffer
                    // grows to exactly what this band needs.
                    if ((destIndex + lzmaBuffer.Length + 12) > outBuffer.Length)
                    {
                        byte[] expandedBuffer = new byte[(destIndex + (uint)lzmaBuffer.Length + 12)];
                        Buffer.BlockCopy(outBuffer, 0, expandedBuffer, 0, (int)destIndex);
                        outBuffer = expandedBuffer;
                    }

                    //ラスタ形式コマンドを作成
                    outBuffer[destIndex++] = 0x08;
                    // After the tag and a zero byte, the compressed length follows as 24-bit
                    // little-endian. A length of 70000 is written as 0x70, 0x11, 0x01.
                    outBuffer[destIndex++] = 0x43;//'C'
                    outBuffer[destIndex++] = 0x4c;//'L'
                    outBuffer[destIndex++] = 0x00;
                    outBuffer[destIndex++] = 0x00;
                    outBuffer[destIndex++] = (byte)(lzmaBuffer.Length % 256);
                    outBuffer[destIndex++] = (byte)(lzmaBuffer.Length / 256);
                    outBuffer[destIndex++] = (byte)(lzmaBuffer.Length / 65536);

                    Buffer.BlockCopy(lzmaBuffer, 0, outBuffer, (int)destIndex, lzmaBuffer.Length);
                    destIndex += (uint)lzmaBuffer.Length;

                    //BL終了
                    outBuffer[destIndex++] = 0x08;
                    // Closes this band's container, marked by 0xFF in its fourth byte.
                    outBuffer[destIndex++] = 0x43;
                    outBuffer[destIndex++] = 0x4c;
                    outBuffer[destIndex++] = 0xff;//終了フラグ0xFF
                }

                inHeightLeft -= bandHeight;
                inLocation += bandHeight;
            }

            // 配置を設定コマンドを付ける
            byte[] buf;
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    buf = new byte[] { 0x1b, 0x61, 0x00 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    buf = new byte[] { 0x1b, 0x61, 0x01 };
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    buf = new byte[] { 0x1b, 0x61, 0x02 };
                    break;
                default:
                    buf = new byte[] { 0x00, 0x00, 0x00 };
                    break;
            }

            byte[] separatedBuffer = new byte[destIndex + buf.Length];

            Buffer.BlockCopy(buf, 0, separatedBuffer, 0, buf.Length);
            Buffer.BlockCopy(outBuffer, 0, separatedBuffer, buf.Length, (int)destIndex);

            outBuffer = separatedBuffer;

            MPosDebug.WriteLine("getGSv0Cmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getGSv0Cmd : END");

            return outBuffer;
        }

        // ESC I ポスターモード方式 コマンド入力用のデータを作成しリターンするメソッド
        //* 形式 : public static byte[] getEscICmd(byte[] pixelImg, uint width, uint height, int num, uint brightnessLevel, int alignment, bool isDitherng = true, int threshold = 128)
        //*      : pixelImg ・・・・・・・・ コマンドデータ生成元となるbyte型の配列(image pixcel)
        //*      : width ・・・・・・・・・・ pixelImgに格納されているイメージデータの幅
        //*      : height ・・・・・・・・・ pixelImgに格納されているイメージデータの高さ
        //*      : brightnessLevel ・・・・・ 明度(ディザリング時の白黒化の閾値に補正値を加算する)
        //*      : alignment ・・・・・・・・ 印字時の左右方向の配置指示値を指定するint変数
        //*      : isDitherng ・・・・・・・・ デフォルトはtrue、ディザリングを行う指定(falseを指定すると行わない)
        //*      : threshold ・・・・・・・・ ディザリング時白黒化の閾値、デフォルト値128
        //* 戻値 : ESC Iのコマンドデータが格納されたbyte型配列が戻る
        public static byte[] getEscICmd(byte[] pixelImg, uint width, uint height, int num, uint brightnessLevel, int alignment, bool isDithering = true, int threshold = 128)
        {
            const uint ESC_I_MAX_LINE = 100;                // 一回に印字する行の最大数
            const int ESC_I_HEADER_SIZE = 12;               // ヘッダーのバイトサイズ

            uint bytesPerRow = 0;
            uint inWidth = width;
            uint inHeight = height;
            uint destIndex = 0;
            uint escIMax = ESC_I_MAX_LINE;               //一回に印刷できる行の最大数
            uint outHeight = inHeight;
            uint escIMax_mod = (uint)((outHeight / escIMax) + (((outHeight % escIMax) == 0) ? 0 : 1));   //escIMax単位の配列は何個存在するか

            MPosDebug.WriteLine("getEscICmd : START");

            MPosDebug.WriteLine("getEscICmd : width = " + width + ", height = " + height);
            MPosDebug.WriteLine("getEscICmd : brightnessLevel = " + brightnessLevel + ", alignment = " + alignment);

            bytesPerRow = (uint)((inWidth / 8) + (((inWidth % 8) == 0) ? 0 : 1));   //1ラインのバイト数

            //生成するCMDの最大量分の配列を生成する
            int outSize = (ESC_I_HEADER_SIZE * (int)escIMax_mod) + (int)(bytesPerRow * outHeight);
            uint inHeightLeft = outHeight;
            uint inLocation = 0;
            byte[] outBuffer = new byte[outSize];

            //高さ情報
            byte[] imageBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering, threshold);

            while (inHeightLeft > 0)
            {
                uint bandHeight = (inHeightLeft > ESC_I_MAX_LINE) ? ESC_I_MAX_LINE : inHeightLeft;
                {
                    //ESC Iコマンドを作成
                    outBuffer[destIndex++] = 0x1b;
                    outBuffer[destIndex++] = 0x49;
                    outBuffer[destIndex++] = 0x00;
                    // num goes straight into the header as one byte, so only its low 8 bits are
                    // sent.
                    outBuffer[destIndex++] = (byte)num;
                    // Bytes per row is sent as a single byte. A width of 2048 pixels gives 256
                    // bytes per row, which is sent as 0.
                    outBuffer[destIndex++] = (byte)((bytesPerRow) % 256);
                    // Band height fits in one byte because bands never exceed 100 rows.
                    outBuffer[destIndex++] = (byte)((bandHeight) % 256);
                }

                //変換後イメージデータのコピー
                uint inCount = bytesPerRow * (inLocation + bandHeight); //ラスタの合計バイト数？
                uint j = inLocation * bytesPerRow;
                for (; j < inCount; j++)
                {
                    outBuffer[destIndex++] = imageBuffer[j];
                }

                inHeightLeft -= bandHeight;
                inLocation += bandHeight;
            }

            // Each band's header is shorter than the room reserved for it, so the unused end is cut off.
            Array.Resize(ref outBuffer, (int)destIndex);
            MPosDebug.WriteLine("getEscICmd : outBuffer length = " + outBuffer.Length);
            MPosDebug.WriteLine("getEscICmd : END");

            return outBuffer;
        }
    }
}
/*◇◇◇◇◇ ここまで エスペジコマンド用 ◇◇◇◇◇*/
