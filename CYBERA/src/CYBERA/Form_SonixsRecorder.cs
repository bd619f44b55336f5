/*
 * Reads a PD32 device's recorder as a series of requests and replies, checked every 20 ms by a
 * timer. The constructor connects the port with RxHandler, which queues only recorder messages for
 * this bus address. Timer_Tick takes them through GetRxMsg into SxRec_ParseResponse, and each
 * accepted reply sends the next request through Send. recData collects everything until the last
 * data block, after which the CSV is written. Closing the form stops the timer and releases the
 * port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using App;

namespace CYBERA
{
    /// <summary>
    /// Reads the recorder of a PD32 device and saves its recording as CSV.
    /// </summary>
    public class Form_SonixsRecorder : Form
    {
        private readonly string comPort;
        private readonly byte busAdr;
        private readonly PD32Protocol pd32 = new PD32Protocol();
        /// <summary>
        /// The lock guards the queue between RxHandler, which fills it, and GetRxMsg, which empties
        /// it.
        /// </summary>
        private readonly Queue<MsgData> rxQueue = new Queue<MsgData>();
        private readonly Timer timer = new Timer { Interval = 20 };
        /// <summary>
        /// Restarted at 1000 ms by each Send, so the time limit applies to each request, not to the
        /// whole read.
        /// </summary>
        private readonly TimeoutClass replyTimeout = new TimeoutClass();
        private readonly Button btnRead = new Button { Text = "Read recorder", Dock = DockStyle.Top };
        private readonly Label lblState = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private PD32Protocol.SxRecData recData;
        private PD32Protocol.RecorderCmd request;
        private int block;

        public Form_SonixsRecorder(string comPort, byte busAdr, string devName, Action<int, bool> callback = null, PROTOCOL protocol = PROTOCOL.PD16)
        {
            this.comPort = comPort;
            this.busAdr = busAdr;
            Text = "Recorder " + comPort + " " + busAdr + " " + devName;
            ClientSize = new Size(400, 120);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(lblState);
            Controls.Add(btnRead);
            // A fresh SxRecData for each read keeps earlier descriptions and blocks out of the new
            // recording.
            btnRead.Click += (s, e) => { btnRead.Enabled = false; recData = new PD32Protocol.SxRecData(); Send(PD32Protocol.RecorderCmd.REC_GET_INFO, 0); timer.Start(); };
            timer.Tick += Timer_Tick;
            FormClosed += (s, e) => { timer.Stop(); ComManager.Instance.ReleasePort(comPort, RxHandler); };
            ComManager.Instance.ConnectPort(comPort, PROTOCOL.PD32, RxHandler);
        }

        private void Send(PD32Protocol.RecorderCmd cmd, int blockNo)
        {
            // The command and block are kept, so only a reply to this command is accepted and the
            // next block number can be counted from them.
            request = cmd;
            block = blockNo;
            lblState.Text = cmd + " " + blockNo;
            switch (cmd)
            {
                case PD32Protocol.RecorderCmd.REC_GET_INFO: pd32.SxRec_GetInfo(comPort, busAdr); break;
                case PD32Protocol.RecorderCmd.REC_GET_PARAM: pd32.SxRec_GetParam(comPort, busAdr, blockNo); break;
                case PD32Protocol.RecorderCmd.REC_GET_SETUP: pd32.SxRec_GetSetup(comPort, busAdr, blockNo); break;
                case PD32Protocol.RecorderCmd.REC_GET_DATA: pd32.SxRec_GetData(comPort, busAdr, blockNo); break;
            }
            replyTimeout.Set(1000);
        }

        /// <summary>
        /// Info, then the channel descriptions block by block until all are read, the setup, and
        /// the data blocks until the recording is complete; then the CSV is written.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            int result = pd32.SxRec_ParseResponse(comPort, busAdr, ref recData, GetRxMsg);
            // A parsed reply for a different command is ignored; the timer keeps waiting until the
            // timeout.
            if ((result == 1) && (recData.cmd == request))
            {
                switch (request)
                {
                    case PD32Protocol.RecorderCmd.REC_GET_INFO:
                        Send(PD32Protocol.RecorderCmd.REC_GET_PARAM, 0);
                        break;
                    case PD32Protocol.RecorderCmd.REC_GET_PARAM:
                        // Example: 10 descriptions are expected and block 0 brought 4, so block 1
                        // is requested next.
                        if (recData.paramDesc.Count < recData.info.noOfParamDesc)
                            Send(PD32Protocol.RecorderCmd.REC_GET_PARAM, block + 1);
                        else
                            Send(PD32Protocol.RecorderCmd.REC_GET_SETUP, 0);
                        break;
                    case PD32Protocol.RecorderCmd.REC_GET_SETUP:
                        Send(PD32Protocol.RecorderCmd.REC_GET_DATA, 0);
                        break;
                    case PD32Protocol.RecorderCmd.REC_GET_DATA:
                        if (recData.data.actDataBlockCount < recData.data.totalNoOfDataBlocks)
                        {
                            Send(PD32Protocol.RecorderCmd.REC_GET_DATA, block + 1);
                            break;
                        }
                        timer.Stop();
                        // All data blocks are in. The data is parsed, and the label then shows
                        // what SxRec_CSV returns.
                        pd32.SxRec_ParseData(ref recData);
                        lblState.Text = pd32.SxRec_CSV(ref recData, Settings.ScopeCsvPath);
                        Logger2.Info(lblState.Text);
                        btnRead.Enabled = true;
                        break;
                }
            }
            else if ((result == -1) || replyTimeout.TimeOver(false))
            {
                timer.Stop();
                lblState.Text = request + " " + block + ((result == -1) ? ": invalid reply" : ": no reply");
                btnRead.Enabled = true;
            }
        }

        private void RxHandler(string port, MsgData msg)
        {
            // The service field is masked to its type bits, so only recorder-service messages from
            // this address on this port are queued.
            if ((port == comPort) && (msg.pd32.busAdr == busAdr) && ((msg.pd32.service & PD32Protocol.SERVICE_TYPE_MSK) == PD32Protocol.SERVICE.SERVICE_RECORDER))
            {
                lock (rxQueue)
                {
                    rxQueue.Enqueue(msg);
                }
            }
        }

        private MsgData GetRxMsg(string port)
        {
            lock (rxQueue)
            {
                return (rxQueue.Count > 0) ? rxQueue.Dequeue() : null;
            }
        }
    }
}
