/*
 * Listens for UDP datagrams on port 11000 and turns each text message into an accelerometer
 * vector, exposed through a lazily created singleton. Update drains every waiting datagram without
 * blocking, keeps the values of the last one, and feeds the result into a ten-frame block average.
 */
using UnityEngine;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Globalization;

public class iOSRemoteAccelerometer : MonoBehaviour
{
    private Vector3[] _avgBuffer = new Vector3[10]; // 60 = one second
    private int _avgEntry = 0;
    private Vector3 _avg;

    private Vector3 _acc = Vector3.down;

    public Vector3 accelerometer
    {
        get
        {
            return _acc;
        }
    }

    private byte[] _inputBuffer = new byte[1024];

    private Socket _socket;

    private static iOSRemoteAccelerometer _instance;
    public static iOSRemoteAccelerometer Instance
    {
        get
        {
            if (_instance == null)
            {
                // Relies on the new component's Awake having set _instance.
                Support.CreateObject<iOSRemoteAccelerometer>("_iOSRemoteAccelerometer");
            }

            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Non-blocking, so Update can poll Available without stalling the frame.
        _socket.Blocking = false;

        IPAddress ipAdress = IPAddress.Any;
        IPEndPoint epLocal = new IPEndPoint(ipAdress, 11000);

        try
        {
            _socket.Bind(epLocal);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to set up socket: " + e);
        }
    }

    void OnDestroy()
    {
        _socket.Close();
    }

    void Update()
    {
        // Each datagram overwrites _acc, so only the newest one in a frame counts. With none
        // waiting, the previous value, initially Vector3.down, is kept.
        while (_socket.Available > 0)
        {
            int bytesRead = _socket.Receive(_inputBuffer);

            string input = Encoding.UTF8.GetString(_inputBuffer, 0, bytesRead);

            //{'1':'accelerometer','2':'242.516','3':'-0.152','4':'-0.893','5':'-0.422'}
            //			{'1':'accelerometer','2':'75.400024','3':'0.999','4':'0.084','5':'-0.020'} // 1

            string[] parts = input.Split(","[0]);
            // Comma parts 2 to 4 carry keys '3', '4' and '5'; key '2' is skipped.
            _acc.x = float.Parse(PartValue(parts[2]), CultureInfo.InvariantCulture);
            _acc.y = float.Parse(PartValue(parts[3]), CultureInfo.InvariantCulture);
            _acc.z = float.Parse(PartValue(parts[4]), CultureInfo.InvariantCulture);
        }

        UpdateAverage(_acc);
    }

    // A part is 'key':'value' (the last one ends with '}'); the number is the value without its quotes.
    private static string PartValue(string __part)
    {
        // Example: "'5':'-0.422'}" gives "-0.422".
        return __part.Substring(__part.IndexOf(':') + 1).Trim(' ', '\'', '"', '}');
    }

    private void UpdateAverage(Vector3 __newest)
    {
        _avgBuffer[_avgEntry++] = __newest;

        // The average is recomputed only when all ten slots are filled, and then the index
        // restarts. It therefore changes once every ten calls instead of sliding.
        if (_avgEntry < _avgBuffer.Length)
        {
            return;
        }

        _avg = Vector3.zero;

        for (int i = 0; i < _avgBuffer.Length; ++i)
        {
            _avg += _avgBuffer[i];
        }

        _avg /= (float)_avgBuffer.Length;

        _avgEntry = 0;
    }
}
