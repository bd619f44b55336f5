/*
 * Exchanges raw byte frames with one remote host over TCP using two background threads. Connect
 * starts a receive thread, which opens the connection and pushes each chunk it reads into rxQueue.
 * It also starts a send thread, which drains txQueue every 10 ms and writes each frame to the
 * socket. Callers enqueue frames with the public Write and poll with Receive, and each queue is
 * locked on itself because it is shared across threads. A stopwatch, restarted on connect and
 * after each send, makes the send thread queue a fixed two-byte frame whenever nothing has gone
 * out for over 500 ms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Localization;
using App;

namespace CYBERA
{
    //**********************************************************************************************
    public class TalmeroTcpClient
    {
        public const string DEFAULT_PLC_IP_ADDRESS = "10.0.0.10";

        private string remoteHostIPV4;
        private const int port = 27102;
        private const int timeoutInMs = 500;

        /// <summary>
        /// The client is created inside ReceiveLoop rather than in the constructor or Connect, so
        /// it stays null until the receive thread has connected. The private Write returns without
        /// sending while it is null.
        /// </summary>
        private TcpClient client = null;

        private System.Threading.Thread receiveLoopThread;
        private System.Threading.Thread sendLoopThread;

        /// <summary>
        /// The stopwatch is restarted when the receive thread obtains the stream and after every
        /// send. Before its first restart it is not running and reads 0, so no idle frame is queued
        /// before a connection is open.
        /// </summary>
        private Stopwatch ElapsedTime = new Stopwatch();

        /// <summary>
        /// This fixed frame is queued by SendLoop when the link is idle, and the same array
        /// instance is enqueued every time.
        /// </summary>
        private byte[] ekatRequest = { 0x55, 0xAA };

        private Queue<byte[]> rxQueue = new Queue<byte[]>();
        private Queue<byte[]> txQueue = new Queue<byte[]>();

        //------------------------------------------------------------------------------------------

        public TalmeroTcpClient(string _ip)
        {
            remoteHostIPV4 = _ip;
        }

        //------------------------------------------------------------------------------------------

        public void Connect()
        {
            try
            {
                // Connect returns at once because the TCP connection itself is made on the receive
                // thread. A failure to connect therefore appears only in the log written by
                // ReceiveLoop.
                receiveLoopThread = new System.Threading.Thread(ReceiveLoop);
                // Background threads do not keep the process alive once the foreground threads
                // have exited.
                receiveLoopThread.IsBackground = true;
                receiveLoopThread.Start();

                sendLoopThread = new System.Threading.Thread(SendLoop);
                sendLoopThread.IsBackground = true;
                sendLoopThread.Start();
            }
            catch (Exception e)
            {
                Logger2.Debug(StringTable.StringSlot484() + e.ToString());
            }
        }

        //------------------------------------------------------------------------------------------

        public string Name()
        {
            return remoteHostIPV4;
        }

        //------------------------------------------------------------------------------------------

        public bool Connected()
        {
            return true;
        }

        //------------------------------------------------------------------------------------------

        public void Close()
        {
            try
            {
                remoteHostIPV4 = string.Empty;
                // Clearing the host before disconnecting means Name returns an empty string
                // afterwards.
                if (client != null) client.Client.Disconnect(true);

                receiveLoopThread.Abort();
                sendLoopThread.Abort();
            }
            catch (Exception e)
            {
                Logger2.Debug(StringTable.StringSlot483() + e.ToString());
            }
        }

        //------------------------------------------------------------------------------------------

        public void Write(byte[] data, int len)
        {
            lock (txQueue) txQueue.Enqueue(data);
        }

        //------------------------------------------------------------------------------------------

        public bool Receive(out byte[] data)
        {
            data = null;
            lock (rxQueue)
            {
                // Receive does not block: it returns false at once when nothing is waiting. Each
                // true return yields one chunk exactly as it was read from the stream, in arrival
                // order.
                if (rxQueue.Count > 0)
                {
                    data = rxQueue.Dequeue();
                    return true;
                }
                else return false;
            }
        }

        //**********************************************************************************************
        //-----------------------------------------------------------------------------
        // private functions
        //-----------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void ReceiveLoop()
        {
            try
            {
                // The connect call blocks this thread. An unreachable host throws, the catch below
                // logs it, and the thread ends without trying again.
                client = new TcpClient(remoteHostIPV4, port);

                byte[] rxData = new byte[1024];

                while (client.Connected)
                {
                    Logger2.Debug(StringTable.StringSlot485());

                    using (NetworkStream networkStream = client.GetStream())
                    { //get disposed!
                        Logger2.Debug(StringTable.StringSlot486());

                        ElapsedTime.Restart();

                        int bytes;

                        // Read blocks until data arrives and returns 0 only when the remote side
                        // closes. Each read becomes its own array holding exactly the bytes
                        // received, at most 1024. Message boundaries are not kept, so one message
                        // may be split across several queue entries or several messages may share
                        // one.
                        while ((bytes = networkStream.Read(rxData, 0, rxData.Length)) != 0)
                        { //get all the data, while the buffer was too small
                            byte[] tempData = new byte[bytes];
                            Array.Copy(rxData, 0, tempData, 0, bytes);
                            lock (rxQueue) rxQueue.Enqueue(tempData);
                        }
                    }
                }
                Logger2.Debug(StringTable.StringSlot487());
            }
            catch (Exception e)
            {
                Logger2.Debug(StringTable.StringSlot488() + e.ToString());
            }
        }

        //------------------------------------------------------------------------------------------

        private void SendLoop()
        {
            try
            {
                while (true)
                {
                    // At most one frame is sent per 10 ms pass. On an idle link the fixed frame
                    // therefore goes out roughly every 500 to 510 ms, because the restart after
                    // sending it resets the timer.
                    System.Threading.Thread.Sleep(10);

                    if (ElapsedTime.ElapsedMilliseconds > timeoutInMs)
                    {
                        // The idle frame goes to the back of the queue, so frames already waiting
                        // are sent before it.
                        lock (txQueue) txQueue.Enqueue(ekatRequest);
                    }

                    byte[] next = null;
                    lock (txQueue)
                    {
                        if (txQueue.Count > 0) next = txQueue.Dequeue();
                    }
                    if (next != null)
                    {
                        Write(next);
                        ElapsedTime.Restart();
                    }
                }
            }
            catch (Exception e)
            {
                Logger2.Debug(StringTable.StringSlot489() + e.ToString());
            }
        }

        //------------------------------------------------------------------------------------------

        private void Write(byte[] data)
        {
            if (client == null) return;
            try
            {
                // Only SocketException is caught here. An IOException from a broken stream, or an
                // ObjectDisposedException after the stream is disposed, propagates to SendLoop,
                // whose catch logs it and ends the send thread.
                NetworkStream networkStream = client.GetStream();
                if (networkStream.CanWrite)
                    networkStream.Write(data, 0, data.Length);
            }
            catch (SocketException e)
            {
                Logger2.Debug(StringTable.StringSlot488() + e.ToString());
            }
        }
    }
}
