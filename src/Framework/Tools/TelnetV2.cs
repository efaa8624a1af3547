using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace LORREVEX.Framework.Tools
{
	/// <summary>
	/// A telnet client over TCP. It answers the server's option negotiation (RFC 854/855): it
	/// accepts the server's echo and suppress-go-ahead and refuses every other option, so the
	/// server goes on to its login prompt. Text goes both ways as UTF-8.
	/// </summary>
	public class TelnetV2
	{
		private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
		private const byte ECHO = 1, SUPPRESS_GO_AHEAD = 3;

		private TcpClient client;
		private NetworkStream stream;
		private bool closedByServer;
		private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
		// Negotiation can be split between two reads, so the parser keeps its state.
		private byte command;
		private bool afterIac, inSubnegotiation;

		public string CRLF = "\r\n";
		public string CR = "\r";
		public string LF = "\n";

		public string Hostname { get; set; }
		public string Port { get; set; }
		private const int ConnectTimeout = 3000;

		public bool Connected => client != null && client.Client != null && client.Connected && !closedByServer;

		/// <summary>
		/// Connects within ConnectTimeout milliseconds; afterwards Connected tells whether it
		/// worked.
		/// </summary>
		public void Connect()
		{
			Close();
			client = new TcpClient();
			closedByServer = false;
			try
			{
				IAsyncResult result = client.BeginConnect(Hostname, Convert.ToInt32(Port), null, null);
				if (result.AsyncWaitHandle.WaitOne(ConnectTimeout))
				{
					client.EndConnect(result);
					stream = client.GetStream();
					return;
				}
			}
			catch (SocketException)
			{
			}
			Close();
		}

		public void Disconnect()
		{
			Close();
		}

		public void Close()
		{
			if (client != null) client.Close();
			client = null;
			stream = null;
		}

		public void Send(string text)
		{
			List<byte> bytes = new List<byte>();
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				// A data byte 255 is doubled so that it isn't taken as a command.
				if (b == IAC) bytes.Add(IAC);
				bytes.Add(b);
			}
			stream.Write(bytes.ToArray(), 0, bytes.Count);
		}

		/// <summary>
		/// Returns the text that has arrived, without the negotiation, which is answered here;
		/// null when nothing is waiting. A connection the server closed reads as not Connected.
		/// </summary>
		public string Receive()
		{
			if (!Connected) return null;
			Socket socket = client.Client;
			if (socket.Available == 0)
			{
				if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0) closedByServer = true;
				return null;
			}
			byte[] buffer = new byte[socket.Available];
			int count = stream.Read(buffer, 0, buffer.Length);
			if (count == 0)
			{
				closedByServer = true;
				return null;
			}
			List<byte> data = new List<byte>();
			List<byte> answer = new List<byte>();
			for (int i = 0; i < count; i++)
			{
				byte b = buffer[i];
				if (command != 0)
				{
					Answer(command, b, answer);
					command = 0;
				}
				else if (afterIac)
				{
					afterIac = false;
					if (b == IAC && !inSubnegotiation) data.Add(b);
					else if (b == SB) inSubnegotiation = true;
					else if (b == SE) inSubnegotiation = false;
					else if (b >= WILL && b <= DONT) command = b;
				}
				else if (b == IAC) afterIac = true;
				else if (!inSubnegotiation) data.Add(b);
			}
			if (answer.Count > 0) stream.Write(answer.ToArray(), 0, answer.Count);
			char[] chars = new char[decoder.GetCharCount(data.ToArray(), 0, data.Count)];
			decoder.GetChars(data.ToArray(), 0, data.Count, chars, 0);
			return new string(chars);
		}

		private static void Answer(byte command, byte option, List<byte> answer)
		{
			bool accepted = option == ECHO || option == SUPPRESS_GO_AHEAD;
			switch (command)
			{
				case WILL:
					answer.AddRange(new[] { IAC, accepted ? DO : DONT, option });
					break;
				case DO:
					answer.AddRange(new[] { IAC, option == SUPPRESS_GO_AHEAD ? WILL : WONT, option });
					break;
			}
		}
	}
}
