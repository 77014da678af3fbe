// Stand-in for the firmware download target of the BLE optical probe (TI OAD over GATT, as ElneLio.ForAndroid
// drives it): extended control commands (block size, start, image status, enable), image identify with the image
// header (an image larger than its image slot is refused), and numbered image blocks, each answered by a
// notification on the characteristic written. An image received whole and enabled becomes the one the probe runs
// (AndroidStandIn.BleProbes.Image tells which).
using System;
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
    internal sealed class GattOad
    {
        private const byte GetBlockSize = 1;
        private const byte StartProcess = 3;
        private const byte EnableImage = 4;
        private const byte GetImageStatus = 8;
        private const byte ImageBlockWrite = 0x12;

        private const byte Success = 0;
        private const byte NotStarted = 5;
        private const byte ImageTooBig = 8;
        private const byte DownloadNotComplete = 6;
        private const byte InvalidFile = 10;
        private const byte DownloadComplete = 14;

        /// <summary>Block size the target offers: 4 bytes of block number and 240 of image.</summary>
        private const ushort BlockSize = 244;

        /// <summary>Flash the probe keeps for a downloaded image.</summary>
        private const uint ImageSlotSize = 56 * 1024;

        private readonly GattProbe _probe;
        private readonly object _sync = new object();
        private readonly List<byte> _image = new List<byte>();
        private uint _imageLength;
        private bool _identified;
        private bool _started;
        private uint _nextBlock;
        /// <summary>The image just enabled, for Write to hand to the probe.</summary>
        private byte[] _enabled;

        public GattOad(GattProbe probe)
        {
            _probe = probe;
        }

        public GattStatus Write(UUID uuid, byte[] value, out Action notify)
        {
            notify = null;
            byte[] answer;
            byte[] enabled;
            lock (_sync)
            {
                if (uuid.Equals(GattProbe.OadStartOrReset))
                {
                    // The target restarts into its download mode: a download in progress is dropped.
                    Reset();
                    answer = null;
                }
                else if (value.Length == 0)
                {
                    return GattStatus.Failure;
                }
                else if (uuid.Equals(GattProbe.OadImageIdentify))
                {
                    answer = Identify(value);
                }
                else if (uuid.Equals(GattProbe.OadImageBlock))
                {
                    answer = Block(value);
                }
                else
                {
                    answer = Control(value[0]);
                }
                enabled = _enabled;
                _enabled = null;
            }
            if (answer == null)
            {
                _probe.RestartWhenDisconnected(true);
                return GattStatus.Success;
            }
            if (enabled != null)
            {
                // The target restarts into the new image once the link is down.
                _probe.RestartWhenDisconnected(false, enabled);
            }
            notify = () => _probe.Notify(uuid, answer);
            return GattStatus.Success;
        }

        /// <summary>The link went down: a download not enabled yet is dropped.</summary>
        public void Abort()
        {
            lock (_sync)
            {
                Reset();
            }
        }

        private void Reset()
        {
            _image.Clear();
            _imageLength = 0;
            _identified = false;
            _started = false;
            _nextBlock = 0;
        }

        private byte[] Identify(byte[] header)
        {
            Reset();
            if (header.Length != 32)
            {
                return new[] { InvalidFile };
            }
            _imageLength = BitConverter.ToUInt32(header, 12);
            if (_imageLength < 32)
            {
                return new[] { InvalidFile };
            }
            if (_imageLength > ImageSlotSize)
            {
                return new[] { ImageTooBig };
            }
            _identified = true;
            return new[] { Success };
        }

        private byte[] Control(byte command)
        {
            switch (command)
            {
                case GetBlockSize:
                    return new[] { command, (byte)(BlockSize & 0xff), (byte)(BlockSize >> 8) };
                case StartProcess:
                    if (!_identified)
                    {
                        return new[] { ImageBlockWrite, NotStarted };
                    }
                    _started = true;
                    _nextBlock = 0;
                    _image.Clear();
                    return BlockAnswer(Success, 0);
                case GetImageStatus:
                    return new[] { command, Complete ? Success : DownloadNotComplete };
                case EnableImage:
                    if (!Complete)
                    {
                        return new[] { command, DownloadNotComplete };
                    }
                    _enabled = _image.ToArray();
                    return new[] { command, Success };
                default:
                    // OAD_EXT_NOT_SUPPORTED
                    return new[] { command, (byte)13 };
            }
        }

        private bool Complete => _started && _image.Count >= _imageLength;

        private byte[] Block(byte[] block)
        {
            if (!_started)
            {
                return BlockAnswer(NotStarted, 0);
            }
            if (block.Length < 5)
            {
                return BlockAnswer(InvalidFile, _nextBlock);
            }
            uint number = BitConverter.ToUInt32(block, 0);
            if (number != _nextBlock)
            {
                // Asks for the block it expects.
                return BlockAnswer(Success, _nextBlock);
            }
            for (int i = 4; i < block.Length && _image.Count < _imageLength; i++)
            {
                _image.Add(block[i]);
            }
            _nextBlock++;
            return BlockAnswer(Complete ? DownloadComplete : Success, number);
        }

        private static byte[] BlockAnswer(byte status, uint block)
        {
            var answer = new List<byte> { ImageBlockWrite, status };
            answer.AddRange(BitConverter.GetBytes(block));
            return answer.ToArray();
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>What tests can ask the stand-in's BLE optical probes.</summary>
    public static class BleProbes
    {
        /// <summary>The firmware image the probe at that address runs since its last download (null if none).</summary>
        public static byte[] Image(string address) => Android.Bluetooth.GattProbe.For(address)?.Image;
    }
}
