// Stands in for SharpDX.DirectInput's Joystick: the wheel's buffered button presses are the lines
// added to the CODRIVER_WHEEL file, one button number (0 to 14) a line, each a press of value 128.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharpDX.DirectInput
{
    /// <summary>
    /// Device properties
    /// </summary>
    public class JoystickProperties
    {
        /// <summary>
        /// Most presses kept between two reads; the rest are lost
        /// </summary>
        public int BufferSize;
    }

    /// <summary>
    /// One buffered change of a button
    /// </summary>
    public class JoystickUpdate
    {
        public JoystickOffset Offset;
        public int Value;
    }

    /// <summary>
    /// The wheel
    /// </summary>
    public class Joystick
    {
        public JoystickProperties Properties = new JoystickProperties();

        private readonly string _file;
        /// <summary>
        /// Bytes of the file already read
        /// </summary>
        private long _position;
        private readonly List<JoystickUpdate> _buffer = new List<JoystickUpdate>();

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            _file = DirectInput.WheelFile();
        }

        /// <summary>
        /// Presses count from here: lines already in the file are skipped
        /// </summary>
        public void Acquire()
        {
            _position = new FileInfo(_file).Length;
        }

        /// <summary>
        /// Presses are no longer read; the file is only opened by Poll, so nothing is held
        /// </summary>
        public void Unacquire()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads the whole lines added since the last poll into the buffer
        /// </summary>
        public void Poll()
        {
            byte[] added;
            using (var stream = new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.Position = _position;
                added = new byte[stream.Length - _position];
                stream.Read(added, 0, added.Length);
            }
            // A line still being written is left for the next poll.
            int end = Array.LastIndexOf(added, (byte)'\n') + 1;
            _position += end;
            foreach (var line in Encoding.ASCII.GetString(added, 0, end).Split('\n'))
            {
                int button;
                if (int.TryParse(line.Trim(), out button) && button >= 0 && button <= 14 && _buffer.Count < Properties.BufferSize)
                    _buffer.Add(new JoystickUpdate { Offset = (JoystickOffset)button, Value = 128 });
            }
        }

        /// <summary>
        /// The presses read by the polls since the last call
        /// </summary>
        public JoystickUpdate[] GetBufferedData()
        {
            var datas = _buffer.ToArray();
            _buffer.Clear();
            return datas;
        }
    }
}
