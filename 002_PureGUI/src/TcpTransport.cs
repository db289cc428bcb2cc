/*
 * Opens a single TCP connection through a Verso Client, wraps it in a BinaryConnection once the
 * connection succeeds, and re-raises connect, close and incoming byte-array events through static
 * events. Call init first: binaryConnection stays null until tcpClient_OnConnected runs, so
 * sendMessage is only usable after onConnected has fired. Update calls
 * TaskManager.ProcessPendingTasks every frame.
 */
using System;
using Prime31;
using Verso;
using Verso.Protocols;

public class TcpTransport : MonoSingleton<TcpTransport>
{
    private Client tcpClient;
    private BinaryConnection binaryConnection;

    /// <summary>
    /// Becomes true only in the connected callback and false only when the connection reports being
    /// closed.
    /// </summary>
    public bool is_connected { get; private set; }

    public static event Action onConnected;
    public static event Action onDisconected;
    public static event Action<byte[]> onMessage;

    public void init(string server, ushort port)
    {
        zalleZo.Info(this, "Connecting to " + server + ":" + port);
        tcpClient = new Client(null);
        tcpClient.OnConnected += tcpClient_OnConnected;
        tcpClient.OnError += tcpClient_OnError;
        tcpClient.Connect(server, port);
    }
    void tcpClient_OnError(string error)
    {
        zalleZo.Info(this, "Error: " + error);
    }

    /// <summary>
    /// Handlers are attached before StartReading, so the first message read already has a receiver.
    /// </summary>
    void tcpClient_OnConnected(Connection tcpConnection)
    {
        zalleZo.Info(this, "Connection established");
        binaryConnection = new BinaryConnection(tcpConnection);
        binaryConnection.OnBinaryMessageReceived += onBinaryMessageReceived;
        tcpConnection.OnError += tcpConnection_OnError;
        tcpConnection.OnConnectionClosed += tcpConnection_OntcpConnectionClosed;
        tcpConnection.StartReading();
        is_connected = true;
        onConnected.fire();
    }

    void tcpConnection_OntcpConnectionClosed(Connection connection)
    {
        zalleZo.Info(this, "Connection closed");
        is_connected = false;
        onDisconected.fire();
    }

    /// <summary>
    /// Any connection error is treated as fatal and the connection is closed.
    /// </summary>
    void tcpConnection_OnError(Connection connection, string error)
    {
        zalleZo.Info(this, "Error in connection: " + error);
        Close();
    }

    void onBinaryMessageReceived(BinaryConnection binaryConnection, byte[] message)
    {
        zalleZo.Info(this, "Got binary message of size " + message.Length);
        onMessage.fire(message);
    }

    void Update()
    {
        TaskManager.ProcessPendingTasks();
    }

    void OnApplicationQuit()
    {
        Close();
    }

    /// <summary>
    /// Does nothing if no connection has been established yet.
    /// </summary>
    public void Close()
    {
        if (binaryConnection != null
            && binaryConnection.connection != null)
        {
            binaryConnection.connection.Close();
        }
    }

    /// <summary>
    /// binaryConnection is null before the connected callback, so calling this earlier throws.
    /// </summary>
    public void sendMessage(byte[] message)
    {
        zalleZo.Info(this, "Sending message of size: " + message.Length);
        binaryConnection.SendBinary(message, true);
    }
}
