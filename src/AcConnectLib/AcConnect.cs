using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace AcConnectLib
{
    /// <summary>
    /// Connection to the game-side app: UDP on localhost, one JSON object a datagram
    /// </summary>
    public class AcConnect
    {
        /// <summary>
        /// Raised on the receive thread for each event from the game-side app
        /// </summary>
        public event EventHandler<AcEventRaisedArgs> AcEventRaised;
        /// <summary>
        /// Socket calls are sent from
        /// </summary>
        private UdpClient _sender;
        /// <summary>
        /// Where the game-side app listens
        /// </summary>
        private IPEndPoint _sendEndPoint;
        /// <summary>
        /// Socket events arrive on
        /// </summary>
        private UdpClient _receiver;
        /// <summary>
        /// Receive thread
        /// </summary>
        private Thread _receiveThread;

        /// <summary>
        /// Calls go to host:sendPort, events are received on the loopback at receivePort
        /// </summary>
        public void Open(string host, int sendPort, int receivePort)
        {
            var address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            _sendEndPoint = new IPEndPoint(address, sendPort);
            _sender = new UdpClient();
            _receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, receivePort));
            _receiveThread = new Thread(Receive) { IsBackground = true };
            _receiveThread.Start();
        }

        /// <summary>
        /// Sends one call
        /// </summary>
        public void Send(AcData acData)
        {
            var bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(acData));
            lock (_sender)
            {
                _sender.Send(bytes, bytes.Length, _sendEndPoint);
            }
        }

        /// <summary>
        /// Closes both sockets; the receive thread ends
        /// </summary>
        public void Close()
        {
            _receiver.Close();
            _receiveThread.Join();
            _sender.Close();
        }

        /// <summary>
        /// Raises AcEventRaised for each datagram until the socket is closed
        /// </summary>
        private void Receive()
        {
            var serializer = new JavaScriptSerializer();
            var remote = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    var bytes = _receiver.Receive(ref remote);
                    var acEvent = serializer.Deserialize<AcEvent>(Encoding.UTF8.GetString(bytes));
                    // A handler that throws loses that event only; the next ones are still raised.
                    try
                    {
                        if (AcEventRaised != null) AcEventRaised(this, new AcEventRaisedArgs(acEvent));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
