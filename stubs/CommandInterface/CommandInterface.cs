// Stand-in for the remote command interface (a debug console channel): Connect(ip) opens a TCP connection to the
// address typed, on the port the environment variable COMMAND_INTERFACE_PORT gives (3356 when unset or not a port),
// and tells whether it connected. The connection is kept open (one at a time) for the channel.
using System;
using System.Net.Sockets;

public static class CommandInterface
{
	private const string PORT_VARIABLE = "COMMAND_INTERFACE_PORT";
	private const int DEFAULT_PORT = 3356;
	private const int CONNECT_TIMEOUT_MS = 5000;

	private static TcpClient _client;

	public static bool Connect(string __ip)
	{
		if(__ip == null || __ip.Trim().Length == 0)
			return false;

		TcpClient __client = new TcpClient();
		try
		{
			if(!__client.ConnectAsync(__ip.Trim(), GetPort()).Wait(CONNECT_TIMEOUT_MS))
			{
				__client.Dispose();
				return false;
			}
		}
		catch(Exception __exception)
		{
			if(!(__exception is AggregateException || __exception is SocketException || __exception is ArgumentException))
				throw;
			__client.Dispose();
			return false;
		}

		if(_client != null)
			_client.Dispose();
		_client = __client;
		return true;
	}

	private static int GetPort()
	{
		int __port;
		string __setting = Environment.GetEnvironmentVariable(PORT_VARIABLE);
		if(__setting != null && int.TryParse(__setting.Trim(), out __port) && __port > 0 && __port <= 65535)
			return __port;
		return DEFAULT_PORT;
	}
}
