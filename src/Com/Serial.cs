namespace BRIVETEC.Com
{
    using System;
    using System.IO.Ports;
    using System.Text;

    /// <summary>
    /// USBシリアルポートでセンサとコマンドを送受信するクラス
    /// </summary>
    internal class Serial : ICommandSender
    {
        /// <summary>
        /// 送受信のタイムアウト（ミリ秒）
        /// </summary>
        private readonly int PortTimeout = 1000;

        /// <summary>
        /// 現在のシリアルポート
        /// </summary>
        private SerialPort myPort = new SerialPort();

        /// <summary>
        /// ポートが開いているかどうかを取得する
        /// </summary>
        public bool IsConnected
        {
            get { return this.myPort.IsOpen; }
        }

        /// <summary>
        /// 接続先候補のポート名一覧を取得する
        /// </summary>
        public string[] SearchUsbPortWithURG()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// 指定ポートを開く。開けなかった場合は閉じたままにする。
        /// </summary>
        public void OpenPort(string portName)
        {
            this.ClosePort();
            try
            {
                this.myPort = new SerialPort(portName, 115200) { ReadTimeout = this.PortTimeout, WriteTimeout = this.PortTimeout };
                this.myPort.Open();
            }
            catch (Exception)
            {
                this.ClosePort();
            }
        }

        /// <summary>
        /// ポートを閉じる
        /// </summary>
        public void ClosePort()
        {
            if (this.myPort.IsOpen)
            {
                this.myPort.Close();
            }
        }

        /// <summary>
        /// #コマンドを送信し、終端の"\n"までの返信を返す
        /// </summary>
        public string Transmit(string Cmd)
        {
            return this.Exchange(Encoding.ASCII.GetBytes(Cmd), "\n");
        }

        /// <summary>
        /// STX～ETXの電文を送信し、STXからETXまでの返信を返す
        /// </summary>
        public string Transmit(byte[] Cmd)
        {
            string reply = this.Exchange(Cmd, "\x03");
            int start = reply.IndexOf('\x02');
            return start < 0 ? string.Empty : reply.Substring(start);
        }

        /// <summary>
        /// 送信し、終端文字までを受信する。未接続・タイムアウト時は空文字を返す。
        /// </summary>
        private string Exchange(byte[] message, string end)
        {
            if (!this.IsConnected)
            {
                return string.Empty;
            }

            try
            {
                this.myPort.DiscardInBuffer();
                this.myPort.Write(message, 0, message.Length);
                return this.myPort.ReadTo(end) + end;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
