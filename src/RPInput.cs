/*
 * Emulates touch input by running a TCP server on port 3355 that serves one client at a time. It
 * parses touch and screen-resolution messages from that client and streams back downscaled
 * captures of the game screen. Init creates a persistent GameObject whose Awake registers the
 * singleton. Start opens a non-blocking listen socket, then loops forever, running ScreenShot
 * every screenshotInterval while a client is connected. LateUpdate does all socket I/O: it ages
 * the touch list, accepts a waiting connection, parses complete inbound messages and flushes
 * outBuffer, which ScreenShot fills. The static touchCount and GetTouch read the touch list that
 * LateUpdate maintains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System;

// Class that emulates the Input interface. Receives touches from a connected client
// and sends it downscaled screenshots.
public class RPInput : MonoBehaviour
{
	/// <summary>
	/// Type byte that starts every message in either direction. The parser handles 1 to 3 and 5
	/// inbound, and ScreenShot writes 6 and 7 outbound. The parser has no branch for 4, so an
	/// inbound 4 takes the unknown-type path.
	/// </summary>
	private const byte NETMESSAGE_TOUCH_BEGIN   = 0x1;
	private const byte NETMESSAGE_TOUCH_MOVE 	= 0x2;
	private const byte NETMESSAGE_TOUCH_END 	= 0x3;
	private const byte NETMESSAGE_ACCELEROMETER = 0x4;
    private const byte NETMESSAGE_SCREEN_RES    = 0x5;
    private const byte NETMESSAGE_SCREENSHOT    = 0x6;
    private const byte NETMESSAGE_SCREENSHOT_PNG = 0x7;
    /// <summary>
    /// Bound on every IPv4 interface (IPAddress.Any) in Start.
    /// </summary>
    private const int  PORT                     = 3355;

    /// <summary>
    /// When set, raw-mode captures are also PNG-encoded only to log the size difference; the PNG is
    /// not sent.
    /// </summary>
    public bool performPNGCompressionForComparison = false;
	private Socket listenSocket;
	/// <summary>
	/// At most one connected client; it is null while none is connected, which disables parsing,
	/// sending and captures.
	/// </summary>
	private Socket clientSocket;

	/// <summary>
	/// Requested capture size; ScreenShot raises each side to at least 64. In raw mode both sides
	/// go out as 16-bit values.
	/// </summary>
	public int screenshotWidth = 256;
	public int screenshotHeight = 128;

    // Async writer/reader
    private byte[] outBuffer = new byte[1048576];
    /// <summary>
    /// inBuffer takes one Receive call of up to 1024 bytes. processBuffer gathers bytes across
    /// frames, so a message split between receives is parsed once it is whole.
    /// </summary>
    private byte[] inBuffer = new byte[1024];
    /// <summary>
    /// Count of queued outbound bytes. The queued bytes always start at index 0 of outBuffer,
    /// because sent bytes are shifted out.
    /// </summary>
    private int outBufferOffset;
    private byte[] processBuffer = new byte[2048];
    private int processBufferOffset;

    // Multitouch
    private List<RPTouch> _touches = new List<RPTouch>();
    /// <summary>
    /// Both accessors read the singleton, so Init must have run, or an RPInput must have woken,
    /// before they are used.
    /// </summary>
    public static int touchCount { get { return _instance._touches.Count; } }
    public static RPTouch GetTouch(int index) { return _instance._touches[index]; }

    // Emulated screen resolution
    private int _screenResX = 1024;
    /// <summary>
    /// Resolution in which the client reports touch coordinates; SCREEN_RES messages replace it and
    /// touches are rescaled from it.
    /// </summary>
    private int _screenResY = 768;

    // Static singleton instance
    private static RPInput _instance;

    /// <summary>
    /// Must call this function on start
    /// </summary>
    public static void Init()
    {
        // Awake sets _instance, so later calls after the first object exists create nothing.
        if (_instance != null) return;

        GameObject inputGO = new GameObject("_RPInput", typeof(RPInput));
        // Keeps the connection, touch list and capture loop alive across scene loads.
        GameObject.DontDestroyOnLoad(inputGO);
    }

    // Display stuff
	public float screenshotInterval = 1.0f / 30.0f;
	/// <summary>
	/// Mirror of the touch count, refreshed each LateUpdate for inspection in the editor.
	/// </summary>
	public int dbgTouches;

    /// <summary>
    /// The full-screen copy is recreated whenever the screen size changes. The downscaled texture
    /// and RenderTexture follow the capture size, and OnDestroy releases all three.
    /// </summary>
    private Texture2D _backBufferCopy;
    private Texture2D _backBufferDownscaled;
    private RenderTexture _backBufferDownscaleBuffer;
    private Material _grayscaleMaterial;

    public bool disableRGB2Grayscale;
    /// <summary>
    /// Chooses the outbound screenshot format: message 7 with PNG bytes when true, message 6 with
    /// raw bytes when false.
    /// </summary>
    public bool pngEncode = false;
    /// <summary>
    /// Byte counters accumulate for about one second, then LateUpdate copies them into the
    /// per-second fields and resets them.
    /// </summary>
    private int readBytesCounter = 0;
    private int sentBytesCounter = 0;
    public float sentBytesPerSecond = 0;
    public float readBytesPerSecond = 0;
	
	void Awake()
	{
        // The last RPInput to wake becomes the instance the static accessors read.
        _instance = this;
	}
	
	IEnumerator Start()
	{
        // If the shader is missing, captures are still downscaled, just without the grayscale
        // pass.
        Shader __rgb2Grayscale = Shader.Find("MinoLin/RGB2GrayScale");
        if (__rgb2Grayscale == null)
        {
            Debug.LogError("Could not find RGB2Grayscale shader: MinoLin/RGB2GrayScale");
        }
        else
        {
            _grayscaleMaterial = new Material(__rgb2Grayscale);
        }

        Socket s = null;
        try
        {
            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, PORT);

            s.Bind(ep);
            s.Listen(10);
            listenSocket = s;
            // Non-blocking, so the Accept in LateUpdate returns at once with WouldBlock instead of
            // stalling the frame. If setup throws, listenSocket stays null and no client is ever
            // accepted.
            listenSocket.Blocking = false;
            listenSocket.NoDelay = true;

            Debug.Log("Socket running...");
        }
        catch (System.Exception e)
        {
            Debug.Log("Failed to set up socket: " + e);
            if (s != null) s.Close();
        }


        while (true)
        {
            // The next wait starts only after the nested ScreenShot coroutine finishes, so
            // captures are spaced by the interval plus the wait for end of frame.
            yield return new WaitForSeconds(screenshotInterval);
            if (clientSocket != null)
            {
                yield return StartCoroutine(ScreenShot());
            }
        }

	}
	
    void OnDestroy()
    {
        _instance = null;
        if (clientSocket != null)
        {
            clientSocket.Close();
            clientSocket = null;
        }
        if (listenSocket != null)
        {
            listenSocket.Close();
            listenSocket = null;
        }

        if (_backBufferDownscaleBuffer != null)
        {
            Destroy(_backBufferDownscaleBuffer);
            _backBufferDownscaleBuffer = null;
        }
        if (_backBufferCopy != null)
        {
            Destroy(_backBufferCopy);
            _backBufferCopy = null;
        }
        if (_backBufferDownscaled != null)
        {
            Destroy(_backBufferDownscaled);
            _backBufferDownscaled = null;
        }
    }

	void LateUpdate()
	{
        // Turn touches that began last frame into stationary ones and remove finished touches
        // Note: Touches are always terminated with a touchend event.
        for (int i = 0; i < _touches.Count; i++)
        {
            // LateUpdate runs after Update, so game code sees Began for exactly one frame before
            // it becomes Stationary. Ended and Canceled touches are removed here, a frame after
            // the message set them, so Update has seen them.
            if (_touches[i].phase == TouchPhase.Began)
            {
                RPTouch __touch = _touches[i];
                __touch.phase = TouchPhase.Stationary;
                _touches[i] = __touch;
            }
            if (_touches[i].phase == TouchPhase.Ended || _touches[i].phase == TouchPhase.Canceled)
            {
                _touches.RemoveAt(i);
                // RemoveAt shifts the later touches down one slot, so the index is stepped back to
                // avoid skipping one.
                i--;
                continue;
            }
        }

		if (listenSocket != null)
		{
            // Accept incoming connections asynchronously
			if (clientSocket == null)
			{
				try
				{
					// Accept is tried only while no client is connected, so later connections wait
					// in the listen backlog.
					clientSocket = listenSocket.Accept();
					clientSocket.Blocking = false;
					// Clears per-connection state so a new client never sees bytes or touches left
					// by the previous one.
					processBufferOffset = 0;
					outBufferOffset = 0;
					_touches.Clear();
					Debug.Log("Accepted client!");
				}
				catch (SocketException e)
				{
					// WouldBlock from a non-blocking Accept only means no connection was waiting.
					if (e.SocketErrorCode == SocketError.WouldBlock)
					{
						// Successful, but noone was there
					}
					else
					{
						Debug.LogError("Socket recv exception: " + e);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Socket recv general exception: " + e);
				}
			}
		}
		
        // Attempt pending reads
		if (clientSocket != null)
		{
			// Checking Available first keeps Receive from being called on the non-blocking socket
			// when no data has arrived.
			if (clientSocket.Available > 0)
			{
				// Copy data over to processbuffer
				int bytesRead = clientSocket.Receive(inBuffer);
                readBytesCounter += bytesRead;

				// Keeps the copy inside the 2048-byte processBuffer; a chunk that would reach its
				// end is not appended.
				if (bytesRead + processBufferOffset < processBuffer.Length)
				{
					for (int i = 0; i < bytesRead; i++)
					{
						processBuffer[processBufferOffset + i] = inBuffer[i];
					}
					processBufferOffset += bytesRead;
				}

                // Parse & do stuff with events
				int readOffset = 0;
                // Each branch checks that the whole message is buffered before consuming it. On a
                // partial message readOffset stays at its header, and those bytes are kept for the
                // next frame.
                while (readOffset < processBufferOffset)
                {
					byte messageHeader = processBuffer[readOffset];

                    if (messageHeader == NETMESSAGE_SCREEN_RES)
					{
                        // Message: [Header][X Low][X High][Y Low][Y High]
                        if (readOffset + 5 > processBufferOffset)
                        {
                            Debug.LogWarning("Incomplete buffer");
                            break; // Incomplete buffer
                        }
                        readOffset++; // Skip to x
                        int x_low = processBuffer[readOffset];
                        int x_high = processBuffer[readOffset + 1];
                        // Little-endian 16-bit values. Example: 05 00 04 00 03 gives x = 0 + (4 <<
                        // 8) = 1024 and y = 0 + (3 << 8) = 768.
                        int x = x_low + (x_high << 8);
                        readOffset += 2;

                        int y_low = processBuffer[readOffset];
                        int y_high = processBuffer[readOffset + 1];
                        int y = y_low + (y_high << 8);
                        readOffset += 2;

                        Debug.Log("Received screenres update: " + x + "x" + y);
                        _screenResX = x;
                        _screenResY = y;
					}
					else if (messageHeader == NETMESSAGE_TOUCH_BEGIN
					         || messageHeader == NETMESSAGE_TOUCH_MOVE
					         || messageHeader == NETMESSAGE_TOUCH_END)
					{
						// Message: [Header][Finger ID][X Low][X High][Y Low][Y High]
						if (readOffset + 6 > processBufferOffset)
						{
							Debug.LogWarning("Incomplete buffer");
							break; // Incomplete buffer
						}
						// Layout is header, finger id (one byte, 0 to 255), then x and y as
						// little-endian 16-bit values in client resolution.
						readOffset++; // Skip to finger ID
						int fingerId = processBuffer[readOffset];
						readOffset++; // Skip to x
						int x_low = processBuffer[readOffset];
						int x_high = processBuffer[readOffset+1];
						int x        = x_low + (x_high << 8);
						readOffset += 2;

						int y_low = processBuffer[readOffset];
						int y_high = processBuffer[readOffset+1];
						int y        = y_low + (y_high << 8);
						readOffset += 2;

                        float normalX = (float)x / (float)_screenResX;
                        float normalY = (float)y / (float)_screenResY;
                        // Maps client coordinates onto this screen. Example: with a 1024x768
                        // client, x = 512 and y = 384 on a 1920x1080 screen give 0.5 * 1920 = 960
                        // and 0.5 * 1080 = 540.
                        x = Mathf.RoundToInt(normalX * Screen.width);
                        y = Mathf.RoundToInt(normalY * Screen.height);

                        bool foundTouch = false;

                        // Find touch with appropriate ID
                        for (int i = 0; i < _touches.Count; i++)
                        {
                            if (_touches[i].fingerId == fingerId)
                            {
                                // Apply touch update
                                RPTouch __touch = _touches[i];
                                __touch.position = new Vector2(x, y);
                                if (messageHeader == NETMESSAGE_TOUCH_END)
                                {
                                    __touch.phase = TouchPhase.Ended;
                                }
                                else if (messageHeader == NETMESSAGE_TOUCH_MOVE)
                                {
                                    __touch.phase = TouchPhase.Moved;
                                }
                                else if (messageHeader == NETMESSAGE_TOUCH_BEGIN)
                                {
                                    // A BEGIN for an id that is already tracked restarts that
                                    // touch as Began instead of adding a duplicate.
                                    __touch.phase = TouchPhase.Began;
                                }
                                _touches[i] = __touch;

                                foundTouch = true;
                                break;
                            }
                        }

                        // Not found. Add new touch
                        if (!foundTouch)
                        {
                            // Only BEGIN creates a touch. MOVE or END for an untracked id, for
                            // example after a reconnect cleared the list, is logged and dropped.
                            if (messageHeader == NETMESSAGE_TOUCH_BEGIN)
                            {
                                RPTouch __touch = new RPTouch();
                                __touch.fingerId = fingerId;
                                __touch.phase = TouchPhase.Began;
                                __touch.position = new Vector2(x, y);
                                _touches.Add(__touch);
                            }
                            else
                            {
                                Debug.LogError("Failed to find touch with id: " + fingerId);
                            }
                        }
					}
                    else
                    {
                        Debug.LogError("Unknown message type received in RPInput: " + messageHeader);
                        readOffset = processBufferOffset; // Its length is unknown: drop what was received
                        break;
                    }
                }

                // Move back buffer back
                for (int i = readOffset; i < processBufferOffset; i++)
                {
                    // Shifts the unparsed tail to the front so the next receive appends after it.
                    // Example: with 8 bytes buffered and one 6-byte touch parsed, bytes 6 and 7
                    // move to 0 and 1, and the offset becomes 2.
                    processBuffer[i - readOffset] = processBuffer[i];
                }
                processBufferOffset -= readOffset;
            }

			// A non-blocking Send may accept only part of the queue; the unsent rest is shifted to
			// the front and retried next frame.
			if (outBufferOffset > 0)
			{
				try
				{
					int bytesSent = clientSocket.Send(outBuffer, outBufferOffset, SocketFlags.None);
                    sentBytesCounter += bytesSent;
                    // Move back buffer back
                    for (int i = bytesSent; i < outBufferOffset; i++)
                    {
                        outBuffer[i - bytesSent] = outBuffer[i];
                    }
                    outBufferOffset -= bytesSent;
                }
                catch (SocketException e)
                {
                    // WouldBlock leaves the whole queue in place for the next frame. Any other
                    // error drops the client, and the next Accept resets the buffers.
                    if (e.SocketErrorCode == SocketError.WouldBlock)
                    {
                        // continue
                    }
                    else
                    {
                        Debug.LogError("Socket send exception: " + e);
                        clientSocket.Close();
                        clientSocket = null;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Socket send general exception: " + e);
                    clientSocket.Close();
                    clientSocket = null;
                }
			}
		}

        dbgTouches = _touches.Count;

        // Bandwidth measurements
        timer -= Time.deltaTime;
        // Counts down one second of Time.deltaTime, so the published rates are bytes per roughly
        // one second.
        if (timer < 0.0f)
        {
            sentBytesPerSecond = sentBytesCounter;
            readBytesPerSecond = readBytesCounter;
            sentBytesCounter = 0;
            readBytesCounter = 0;
            timer = 1.0f;
        }
	}

	float timer = 1.0f;
	
	IEnumerator ScreenShot()
	{
		// The copy always matches the current screen size, because ReadPixels below copies the
		// whole screen into it.
		if (_backBufferCopy == null || _backBufferCopy.width != Screen.width || _backBufferCopy.height != Screen.height)
		{
			if (_backBufferCopy != null)
			{
				Destroy(_backBufferCopy);
			}
			_backBufferCopy = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		}

        screenshotWidth = Mathf.Max(screenshotWidth, 64);
        screenshotHeight = Mathf.Max(screenshotHeight, 64);

        // The texture and the RenderTexture are recreated together, so the ReadPixels from the
        // buffer always fits the texture.
        if (_backBufferDownscaled == null
            || screenshotWidth != _backBufferDownscaled.width
            || screenshotHeight != _backBufferDownscaled.height)
        {
            if (_backBufferDownscaled != null)
            {
                Destroy(_backBufferDownscaled);
			}
			if (_backBufferDownscaleBuffer)
			{
				Destroy(_backBufferDownscaleBuffer);
			}
            _backBufferDownscaled = new Texture2D(screenshotWidth, screenshotHeight, TextureFormat.RGB24, false);
			_backBufferDownscaleBuffer = new RenderTexture(_backBufferDownscaled.width, _backBufferDownscaled.height,0);
        }

		// ReadPixels reads the current render target, so waiting for end of frame captures the
		// finished frame.
		yield return new WaitForEndOfFrame();	// Wait until frame is done before screenshotting

        _backBufferCopy.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
        // Uploads the CPU-side pixels so that Blit can sample the copy on the GPU.
        _backBufferCopy.Apply(false);

        // Downscale
		if (_grayscaleMaterial != null && !disableRGB2Grayscale)
        {
            // The GPU scales the full-screen copy down into the smaller RenderTexture, optionally
            // through the grayscale material.
            Graphics.Blit(_backBufferCopy, _backBufferDownscaleBuffer, _grayscaleMaterial);
        }
        else
        {
            Graphics.Blit(_backBufferCopy, _backBufferDownscaleBuffer);
        }
        // ReadPixels reads from the active render target, so the buffer is made active here and
        // reset afterwards so later rendering targets the screen.
        RenderTexture.active = _backBufferDownscaleBuffer;
        _backBufferDownscaled.ReadPixels(new Rect(0, 0, _backBufferDownscaleBuffer.width, _backBufferDownscaleBuffer.height), 0, 0,
                                         false);
        _backBufferDownscaled.Apply(false);
        
        RenderTexture.active = null;

        // Read once here; only the raw path uses these pixels.
        Color32[] pixels = _backBufferDownscaled.GetPixels32();

        // Send (append to the out buffer), if the client is here still.
        if (clientSocket != null)
        {
            // The client may have dropped during the yield, so the socket is checked again before
            // anything is queued.
            if (pngEncode)
            {
                byte[] __pngBytes = _backBufferDownscaled.EncodeToPNG();

                // PNG message: type 7, a 4-byte little-endian length, then the PNG bytes.
                int bytesNeeded = 1 + 4 + __pngBytes.Length;
                
                // If the client does not drain the queue fast enough, the connection is closed
                // instead of dropping or splitting a frame.
                if (outBufferOffset + bytesNeeded >= outBuffer.Length)
                {
                    Debug.LogError("Outbuffer overflow! Needed size: " + (outBufferOffset + bytesNeeded)
                               + " Current size: " + outBuffer.Length
                               + " Currently used: " + outBufferOffset);


                    // Kill client in worst case
                    clientSocket.Close();
                    clientSocket = null;
                }
                else
                {
                    // Write image size in bytes.
                    int dataLen = __pngBytes.Length;

                    // Append data
                    outBuffer[outBufferOffset++] = NETMESSAGE_SCREENSHOT_PNG;

                    // Example: dataLen 70000 (0x00011170) is written as 70 11 01 00.
                    outBuffer[outBufferOffset++] = (byte)(dataLen >> 0);
                    outBuffer[outBufferOffset++] = (byte)(dataLen >> 8);
                    outBuffer[outBufferOffset++] = (byte)(dataLen >> 16);
                    outBuffer[outBufferOffset++] = (byte)(dataLen >> 24);

                    for (int i = 0; i < dataLen; i++)
                    {
                        outBuffer[outBufferOffset++] = __pngBytes[i];
                    }
                }
            }
            else
            { 
                // Raw, uncompressed data
                int bytesNeeded = 1 + 4 + _backBufferDownscaleBuffer.width * _backBufferDownscaleBuffer.height;

                // Raw message: 5 header bytes plus one byte per pixel. Example: 256x128 needs 5 +
                // 32768 = 32773 bytes.
                if (outBufferOffset + bytesNeeded >= outBuffer.Length)
                {
                    Debug.LogError("Outbuffer overflow! Needed size: " + (outBufferOffset + bytesNeeded)
                               + " Current size: " + outBuffer.Length
                               + " Currently used: " + outBufferOffset);


                    // Kill client in worst case
                    clientSocket.Close();
                    clientSocket = null;
                }
                else
                {
                    // Append data
                    outBuffer[outBufferOffset++] = NETMESSAGE_SCREENSHOT;
                    // Width, then height, each low byte first.
                    outBuffer[outBufferOffset++] = (byte)(_backBufferDownscaled.width);
                    outBuffer[outBufferOffset++] = (byte)(_backBufferDownscaled.width >> 8);
                    outBuffer[outBufferOffset++] = (byte)(_backBufferDownscaled.height);
                    outBuffer[outBufferOffset++] = (byte)(_backBufferDownscaled.height >> 8);
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // Only the blue channel is sent, one byte per pixel, in GetPixels32 order,
                        // which starts at the bottom row.
                        outBuffer[outBufferOffset++] = pixels[i].b;
                    }

                    // Find compression difference
                    if (performPNGCompressionForComparison)
                    {
                        // The logged raw figure, pixels * 3, is the RGB size; the sent figure is
                        // the one-channel message size.
                        byte[] __pngBytes = _backBufferDownscaled.EncodeToPNG();
                        Debug.Log("Image PNG compressed: " + __pngBytes.Length + " Raw: " + pixels.Length * 3 + " Sent: "
                              + bytesNeeded);
                    }
                }
            }
        }
    }
}
