/*
 * Owns the serial port and a background reader. Open opens the port, drops stale bytes and asks
 * the robot for its configuration, and Write sends frames built by RobotAPI. The reader polls
 * every 5 ms, appends bytes to received, and Cut_frames splits them into frames made of 0xAA, a
 * length byte counting the whole frame, the payload and a checksum. Valid frames reach
 * robot_api.Packet_received on the reader thread, so reply handling runs there and not on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// The serial link to a robot. While Robot_connection_thread_pause_event is set, the connection
    /// thread hands each frame that arrives with a right checksum to the robot API.
    /// </summary>
    public class CommunicationDevice
    {
        /// <summary>
        /// Passed to Robot_get_configuration on each Open: the longest time in ms that Open waits
        /// for the configuration reply.
        /// </summary>
        public int Robot_get_configuration_wait_time = SHORT_TIME_FOR_ROBOT_RESPONSE;
        public bool Software_programmer_mode;

        readonly RobotAPI robot_api;
        readonly SerialPort serial_port = new SerialPort();
        /// <summary>
        /// Bytes read but not yet cut into frames; the connection thread appends to it and Open
        /// clears it.
        /// </summary>
        readonly List<byte> received = new List<byte>();

        public CommunicationDevice(RobotAPI robot_api)
        {
            this.robot_api = robot_api;
            // The reader starts with the object and loops for the process's life; as a background
            // thread it does not keep the process alive.
            new Thread(Connection_thread) { IsBackground = true }.Start();
        }

        public void Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type)
        {
            Update_port_name(port_name);
            serial_port.BaudRate = 115200;
        }
        public void Update_port_name(string port_name)
        {
            // SerialPort refuses a new PortName while open, so the port is closed first; it is not
            // reopened here.
            if (serial_port.IsOpen)
                Close("Update_port_name");
            serial_port.PortName = port_name;
        }
        // Throws when the port cannot be opened; then the robot's configuration fills Robot_info.
        public void Open()
        {
            serial_port.Open();
            // Bytes left from an earlier session are dropped before the configuration request, so
            // the reply is not cut behind them.
            received.Clear();
            // Blocks up to Robot_get_configuration_wait_time ms; if the robot stays silent Open
            // still returns normally and Robot_info is unchanged.
            robot_api.Robot_get_configuration(Robot_get_configuration_wait_time);
        }
        public bool Try_open()
        {
            // Exceptions from opening the port or from the configuration request are logged and
            // turned into false.
            try
            {
                Open();
                return true;
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "Try_open");
                return false;
            }
        }
        public bool Is_open()
        {
            return serial_port.IsOpen;
        }
        public void Close(string caller)
        {
            serial_port.Close();
        }
        public void Write(byte[] packet)
        {
            serial_port.Write(packet, 0, packet.Length);
        }

        void Connection_thread()
        {
            byte[] buffer = new byte[256];
            while (true)
            {
                // Blocks while the event is reset, so Robot_enable_periodic_communication(false)
                // stops reading; incoming bytes wait in the port's receive buffer meanwhile.
                Robot_connection_thread_pause_event.WaitOne();
                try
                {
                    // A closed port counts as no data, so the loop just sleeps 5 ms until the port
                    // is opened.
                    int count = serial_port.IsOpen ? serial_port.BytesToRead : 0;
                    if (count == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    // At most 256 bytes per pass; Read returns how many it actually copied, which
                    // can be fewer than asked.
                    count = serial_port.Read(buffer, 0, Math.Min(count, buffer.Length));
                    for (int i = 0; i < count; i++)
                        received.Add(buffer[i]);
                    Cut_frames();
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop goes on, so the thread never ends.
                    Manager.Catch_exception(e, "Connection_thread");
                    Thread.Sleep(5);
                }
            }
        }
        void Cut_frames()
        {
            // Needs at least the start byte and the length byte.
            while (received.Count > 1)
            {
                // The second byte is the frame's full length, header and checksum included.
                int length = received[1];
                // Resynchronises one byte at a time: data not starting with 0xAA, or with a length
                // under 7 (six header bytes plus the checksum), is dropped. Example: 05 AA 07
                // loses 05 and then matches at AA.
                if (received[0] != 0xAA || length < 7)
                {
                    received.RemoveAt(0);
                    continue;
                }
                // A partial frame stays in received until the next read completes it.
                if (received.Count < length)
                    return;
                byte[] packet = received.GetRange(0, length).ToArray();
                received.RemoveRange(0, length);
                // The checksum is the frame's last byte; a frame that fails it is already removed,
                // so only that frame is lost.
                if (GlobalFunctions.Check_sum(packet, (byte)length) == packet[length - 1])
                    robot_api.Packet_received(packet);
            }
        }
    }
}
