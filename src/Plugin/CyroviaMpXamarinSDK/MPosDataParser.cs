/*
 * Sorts received bytes into a data queue and a status queue and signals each through a callback. A
 * byte array that starts with 0x08 may carry one of three headers; their payloads are queued first
 * and the header bytes are stripped. After that, input marked as normal data is queued whole.
 * Otherwise each byte is tested against a four-position status pattern, with one set of accepted
 * values per position. A full match of four bytes goes to the status queue, and every other byte
 * goes to the data queue in its original order. The matching state sits in fields, so a pattern
 * can span calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
	internal class MPosDataParser
	{
		protected static readonly object _Locker = new object();

		/// <summary>
		/// Filled four bytes at a time and cleared once it holds more than 12, so it never grows
		/// past 16.
		/// </summary>
		public Queue<byte> _statusQueue { get; private set; } = new Queue<byte>();
		public Queue<byte> _dataQueue { get; private set; } = new Queue<byte>();
		/// <summary>
		/// Stages bytes for one loop pass before they move to the data queue, which keeps held
		/// status bytes and ordinary bytes in their order of arrival.
		/// </summary>
		protected Queue<byte> _tempDataQueue { get; set; } = new Queue<byte>();

		/// <summary>
		/// Stays -1 until a subclass assigns it, and is passed to both callbacks.
		/// </summary>
		protected int _DeviceId    = -1;
		/// <summary>
		/// The pattern position the next byte must match, from 0 to 3; it reaches 4 only briefly,
		/// when a match completes.
		/// </summary>
		protected int _statusIdxToCompare = 0;
		protected int _nRepeatCount = 4;
		protected int _tempDataIdx = 0;

		/// <summary>
		/// The matched status bytes in pattern order, copied to the status queue once all four have
		/// matched.
		/// </summary>
		protected byte[] _dbAsBSave = new byte[4];
		/// <summary>
		/// Holds the bytes of a partial match so they can be returned as data if the pattern
		/// breaks.
		/// </summary>
		protected byte[] _dbASBTemp = new byte[8];

		#region Events.CyroviaMposCallbackStatus
		protected event Action<int> _StatusDataEnQueueEvent;
		#endregion
		
		#region Events.CyroviaMposCallbackData
		protected event Action<int> _NormalDataEnQueueEvent;
		#endregion

		public MPosDataParser(Action<int> statusDataEvent = null, Action<int> normalDataEvent = null)
		{
			MPosDebug.WriteLine("MPosDataParser MPosDataParser : constructor");

			if (statusDataEvent != null) _StatusDataEnQueueEvent += statusDataEvent;
			if (normalDataEvent != null) _NormalDataEnQueueEvent += normalDataEvent;
		}

		protected bool is1stASB(byte dbData)
		{
			switch (dbData)
			{
				case 0x14: 
				case 0x5C: 
				case 0x3C: 
				case 0x1C: 
				case 0x10: 
				case 0x58: 
				case 0x38: 
				case 0x18: 
				case 0x30: 
				case 0x34: 
				case 0x54: return true;
				default:   return false;
			}
		}

		protected bool is2stASB(byte dbData)
		{
			switch (dbData)
			{
				case 0x00:
				case 0x20:
				case 0x40:
				case 0x60:
				case 0x02:
				case 0x08:
				case 0x04:
				case 0x01: return true;
				default:   return false;
			}
		}

		protected bool is3stASB(byte dbData)
		{
			switch (dbData)
			{
				case 0x00:
				case 0x03:
				case 0x0C:
				case 0x0F:
				case 0x80: return true;
				default:   return false;
			}
		}

		protected bool is4stASB(byte dbData)
		{
			switch (dbData)
			{
				case 0x00:
				case 0x0F:
				case 0x4F: return true;
				default:   return false;
			}
		}

		/// <summary>
		/// Any position outside 0–3 never matches.
		/// </summary>
		protected bool compareASB(byte dbByte, int np)
		{
			switch(np)
			{
				case 0: return is1stASB(dbByte);
				case 1: return is2stASB(dbByte);
				case 2: return is3stASB(dbByte);
				case 3: return is4stASB(dbByte);
				default: return false;
			}
		}

		public virtual void dataEnqueue(byte[] readByteArray, bool isNormalData = false)
		{
			var ind = 0;

			if (readByteArray != null) {
				MPosDebug.WriteLine($"MPosDataParser dataEnqueue : readByteArray.Length = {readByteArray.Length}");
			}

			// Only the leading bytes of the array are checked for headers, and anything consumed
			// is skipped.
			if (readByteArray.Length > 0 && readByteArray[ind] == 0x08)
			{
				byte[] uid2Header = { 0x08, 0x7E, 0x50 };
				if (readByteArray.Length > 4 && readByteArray.Take(uid2Header.Length).SequenceEqual(uid2Header))
				{
					// The declared length at byte 4 is capped at the bytes actually present after
					// the five-byte header.
					var uid2Len = Math.Min(readByteArray[4], readByteArray.Length - 5);
					for (var uid2Idx = 0; uid2Idx < uid2Len; ++uid2Idx) _dataQueue.Enqueue(readByteArray[5+uid2Idx]);
					_NormalDataEnQueueEvent?.Invoke((int)BgateDeviceId.PNP_COMMAND);
					ind += 5 + uid2Len;
				}

				byte[] uid3Header = { 0x08, 0x7E, 0x44 };
				if (readByteArray.Length > 7 && readByteArray.Take(uid3Header.Length).SequenceEqual(uid3Header))
				{
					int uid3Type = readByteArray[3];
					// A four-byte little-endian length: bytes 4–7 of 0x10 0x00 0x00 0x00 give 16.
					long uid3Declared = readByteArray[4]+(readByteArray[5]*0x100L)+(readByteArray[6]*0x100L*0x100)+(readByteArray[7]*0x100L*0x100*0x100);
					var uid3Len  = (int)Math.Min(uid3Declared, readByteArray.Length - 8);
					for (var uid3Idx = 0; uid3Idx < uid3Len; ++uid3Idx) _dataQueue.Enqueue(readByteArray[8+uid3Idx]);
					// For this header, the callback gets the type byte at index 3 instead of the
					// device id.
					_NormalDataEnQueueEvent?.Invoke(uid3Type);
					ind += 8 + uid3Len;
				}

				byte[] uidWifiHeader = { 0x08, 0x7E, 0x52 };
				if (readByteArray.Take(uidWifiHeader.Length).SequenceEqual(uidWifiHeader))
				{
					// Six bytes are skipped and nothing is queued for this header.
					ind += 6;
				}

				readByteArray = readByteArray.Skip(ind).ToArray();
				ind = 0;
			}

			//-----------------------------------------------------

			if (isNormalData)
			{
				foreach (var b in readByteArray) _dataQueue.Enqueue(b);
				_NormalDataEnQueueEvent?.Invoke(_DeviceId);
				return;
			}

		//-----------------------------------------------------

		while (ind < readByteArray.Length)
			{
				if (compareASB(readByteArray[ind], _statusIdxToCompare))
				{
					_dbAsBSave[_statusIdxToCompare++] = readByteArray[ind];
					_dbASBTemp[_tempDataIdx++] = readByteArray[ind];
					++ind;
					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : (1) _tempDataIdx = {_tempDataIdx}, _statusIdxToCompare = {_statusIdxToCompare}");
				}
				else
				{
					// A mismatch after a partial match turns the held bytes back into data.
					if (_statusIdxToCompare != 0)
					{
						for (var ic = 0; ic < _tempDataIdx; ++ic)
						{
							MPosDebug.WriteLine($"MPosDataParser dataEnqueue : (1) ic = {ic}");
							_tempDataQueue.Enqueue(_dbASBTemp[ic]);
						}

						_statusIdxToCompare = 0;
						_tempDataIdx = 0;
						_nRepeatCount = 4;

						MPosDebug.WriteLine($"MPosDataParser dataEnqueue : continue ");
						// `ind` is not advanced, so the same byte is tested again at position 0.
						// For example, 0x14 then 0x99: 0x14 is held, 0x99 fails position 1, 0x14
						// is released as data, and 0x99 is retested and queued as data.
						continue;
					}

					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _tempDataQueue.Enqueue, readByteArray[{ind}] = {readByteArray[ind].ToString("X2")}");
					_tempDataQueue.Enqueue(readByteArray[ind++]);
				}

				// The two counters advance together, and if they ever differ the held bytes are
				// released as data.
				if (_statusIdxToCompare != 0 && _statusIdxToCompare != _tempDataIdx)
				{
					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : (2) _tempDataIdx = {_tempDataIdx}, _statusIdxToCompare = {_statusIdxToCompare}");
					for (var ic = 0; ic < _tempDataIdx; ++ic)
					{
						MPosDebug.WriteLine($"MPosDataParser dataEnqueue : (2) ic = {ic}");
						_tempDataQueue.Enqueue(_dbASBTemp[ic]);
					}

					_statusIdxToCompare = 0;
					_tempDataIdx = 0;
					_nRepeatCount = 4;
				}

				// A full match such as 0x14 0x00 0x03 0x0F resets the state before the bytes are
				// published.
				if (_statusIdxToCompare == 4)
				{
					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _statusIdxToCompare = 4");

					_tempDataIdx = 0;
					_nRepeatCount = 4;
					_statusIdxToCompare = 0;

				if (_statusQueue.Count > 12)
				{
						MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _statusQueue.clear()");
						_statusQueue.Clear();
					}

					for (var ic = 0; ic < 4; ++ic)
					{
						MPosDebug.WriteLine($"MPosDataParser dataEnqueue : (3) ic = {ic}");
						_statusQueue.Enqueue(_dbAsBSave[ic]);
					}

					var hexaString = _dbAsBSave.Select(d => d.ToString("X2")).Aggregate((current, next) => current + " " + next);
					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _statusQueue Count = {_statusQueue.Count}, hexaString = {hexaString}");

					_StatusDataEnQueueEvent?.Invoke(_DeviceId);
				}

				if (_statusIdxToCompare != 0)
				{
					MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _statusIdxToCompare != 0,  _nRepeatCount = {_nRepeatCount}");
					if (_nRepeatCount == 0)
					{
						_statusIdxToCompare = 0;
						_nRepeatCount = 4;
					}
					else
					{
						_nRepeatCount--;
					}
				}

				// Moves everything staged in this pass to the data queue; bytes of an unfinished
				// match stay held in the temp array.
				while (_tempDataQueue.Count > 0)
				{
					_dataQueue.Enqueue(_tempDataQueue.Dequeue());
				}
				_tempDataQueue.Clear();
			} // while (ind < readByteArray.Length)

			//-----------------------------------------------------
			
			MPosDebug.WriteLine($"MPosDataParser dataEnqueue : _dataQueue.Count = {_dataQueue.Count} _statusQueue.Count = {_statusQueue.Count}");

			// Fires whenever the data queue is not empty, including bytes left from earlier calls.
			if (_dataQueue.Count > 0)
			{
				_NormalDataEnQueueEvent?.Invoke(_DeviceId);
			}

		} // public virtual void dataEnqueue(byte[] readByteArray, bool isNormalData = false)

	} // internal class MPosDataParser
}
