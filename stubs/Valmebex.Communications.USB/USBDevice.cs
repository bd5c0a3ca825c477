// Stand-in for the maker's communications library (Valmebex.Communications.USB): the serial line to a logger on USB.
using System;
using System.Threading.Tasks;

namespace Valmebex.Communications.USB
{
    /// <summary>
    /// What a line of communications activity was.
    /// </summary>
    public enum OutputType
    {
        Send,
        Receive,
        Warning,
    }

    /// <summary>
    /// A line sent to or received from a device.
    /// </summary>
    public class InputReceivedEventArgs : EventArgs
    {
        public InputReceivedEventArgs(OutputType outputType, string data)
        {
            OutputType = outputType;
            Data = data;
            TimeStamp = DateTime.Now;
        }

        public OutputType OutputType { get; private set; }

        public string Data { get; private set; }

        public DateTime TimeStamp { get; private set; }
    }

    /// <summary>
    /// Handles a line of communications activity.
    /// </summary>
    public delegate void USBActivityDelegate(USBDevice sender, InputReceivedEventArgs e);

    /// <summary>
    /// A device on USB that answers each line sent to it with a line.
    /// </summary>
    public class USBDevice
    {
        private readonly Func<string, string> m_Port;
        private readonly object m_Lock = new object();

        /// <summary>
        /// Opens the line to a device; <paramref name="port"/> carries a line to the device and back its answer.
        /// </summary>
        public USBDevice(string serialNumber, Func<string, string> port)
        {
            SerialNumber = serialNumber;
            m_Port = port;
            IsConnected = true;
        }

        /// <summary>
        /// Raised for each line sent and received.
        /// </summary>
        public event USBActivityDelegate Activity;

        /// <summary>
        /// Raised when the device is disconnected.
        /// </summary>
        public event EventHandler Disconnected;

        public string SerialNumber { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Sends a line and waits for the answer; null when the device is not connected.
        /// </summary>
        public string Send(string line)
        {
            lock (m_Lock)
            {
                if (!IsConnected)
                {
                    Activity?.Invoke(this, new InputReceivedEventArgs(OutputType.Warning, "Not connected: " + line));
                    return null;
                }
                Activity?.Invoke(this, new InputReceivedEventArgs(OutputType.Send, line));
                string answer = m_Port(line);
                Activity?.Invoke(this, new InputReceivedEventArgs(OutputType.Receive, answer));
                return answer;
            }
        }

        /// <summary>
        /// Sends a line without waiting; the answer comes as activity.
        /// </summary>
        public Task SendAsync(string line)
        {
            return Task.Run(() => Send(line));
        }

        /// <summary>
        /// Closes the line to the device.
        /// </summary>
        public void DisconnectDevice()
        {
            lock (m_Lock)
            {
                if (!IsConnected)
                {
                    return;
                }
                IsConnected = false;
            }
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
