/*
 * Splits a byte stream into frames that each begin with a three-byte marker and passes each
 * frame's payload to the base parser. Incoming bytes are appended to a stream kept between calls,
 * so a frame split across reads is finished on a later call. Each frame holds a device id at byte
 * 3 and a big-endian payload length at bytes 4–5, and the payload starts at byte 6. The id decides
 * whether the base class treats the payload as plain data or scans it for status bytes.
 */
using System;
using System.IO;
using System.Linq;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
	internal class MPosBgateDataParser : MPosDataParser
	{
		/// <summary>
		/// Carries unconsumed bytes from one call to the next; it is replaced by a new stream on
		/// every call that finds a marker.
		/// </summary>
		MemoryStream _MemStream;

		public MPosBgateDataParser(Action<int> statusDataEvent = null, Action<int> normalDataEvent = null) : base(statusDataEvent, normalDataEvent)
		{
			MPosDebug.WriteLine("MPosDataParser MPosBgateDataParser : constructor");
			_MemStream = new MemoryStream();
		}

		public override void dataEnqueue(byte[] readByteArray, bool isNormalData = false)
		{
			int n;

			MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : START");

			if (readByteArray != null) _MemStream.Write(readByteArray, 0, readByteArray.Length);

			if (_MemStream.Length == 0)
			{
				MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : ZERO LENGTH");
				MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : END");
			}

			byte[] buffer = _MemStream.ToArray();
			// CYROVIA = 0x42 0x58 0x4C

			var positions = MPosByteArrayHelper.searchBytePattern(new byte[] { 0x42, 0x58, 0x4C }, buffer);
			MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : positions.Count = {positions.Count}");
			if (positions.Count == 0)
			{
				MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : no patterns matched");
				MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : END");
				return;
			}

			MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : _MemStream.Position = {_MemStream.Position}");
			// The buffer is rebuilt from scratch; only an incomplete final frame, or the bytes after
			// a complete one, are written back below.
			_MemStream.Dispose();
			_MemStream = new MemoryStream();

			for (n = 0; n<positions.Count; n++)
			{
				byte[] subArray = null;
				// A frame that is not the last runs up to the next marker's offset.
				if (n + 1 < positions.Count)
				{
					subArray = MPosByteArrayHelper.getSubDataArray(buffer, positions[n], positions[n+1] - positions[n]);	

					// Fewer than six bytes cannot hold the header, so this chunk is dropped and
					// not kept for later.
					if (subArray.Length < 6)
					{
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : incomplete frame, subArray.Length = {subArray.Length}");
						continue;
					}
				}
				else
				{
					subArray = MPosByteArrayHelper.getSubDataArray(buffer, positions[n], buffer.Length);

					if (subArray.Length < 6)
					{
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : NEED MORE DATA-1");
						_MemStream.Write(subArray, 0, subArray.Length);
						break;
					}
					else if (subArray.Length < subArray[4] * 256 + subArray[5] + 6)
					{
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : subArray.Length = {subArray.Length}, size needed = {subArray[4] * 256 + subArray[5]+6}");
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : NEED MORE DATA-2");
						_MemStream.Write(subArray, 0, subArray.Length);
						break;
					}
					else
					{
						// Bytes after the last complete frame may begin the next frame's marker.
						int frameLen = subArray[4] * 256 + subArray[5] + 6;
						_MemStream.Write(subArray, frameLen, subArray.Length - frameLen);
					}
				}


				// Stored in the shared field so the base class reports this id in the events it
				// raises.
				int deviceId = _DeviceId = subArray[3];
				int dataLen  = subArray[4] * 256 + subArray[5];

				MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : deviceId = {deviceId}, dataLength = {dataLen}");
				switch (deviceId)
				{
					case (int)BgateDeviceId.COMMAND:   //BGATE_SERVICEID_COMMAND = 0
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : Command");
						base.dataEnqueue(subArray.Skip(6).Take(dataLen).ToArray(), true);
						break;

					case (int)BgateDeviceId.PNP_COMMAND: //BGATE_SERVICEID_PNP = 0xFF
						MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : PnP");
						base.dataEnqueue(subArray.Skip(6).Take(dataLen).ToArray(), true);
						break;

					// Ids 10 to 19 go through the base class's status-byte scan; any other id is
					// queued as plain data.
					default:
						base.dataEnqueue(subArray.Skip(6).Take(dataLen).ToArray(), deviceId >= 10 && deviceId < 20 ? false : true);
						break;
				}
			} // for
			MPosDebug.WriteLine($"MPosBgateDataParser dataEnqueue : END");
		} // public override void dataEnqueue(byte[] readByteArray, bool isNormalData = false)

	} // internal class MPosBgateDataParser : MPosDataParser
}
