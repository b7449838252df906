/*
 * Draws an on-screen form where an IP address is typed, saved to PlayerPrefs under "CIIP", and
 * passed to CommandInterface.Connect; other buttons log a test message and load scene 1.
 */
using UnityEngine;

public class CommandInterfaceMenu : MonoBehaviour {
    bool _didConnect;
    string _ip = string.Empty;
    void Start() {
        _ip = PlayerPrefs.GetString("CIIP", string.Empty);
    }
    void OnGUI() {
        // Above 200 dpi the matrix doubles every drawn rect so the controls stay readable.
        if (Screen.dpi > 200f) {
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * 2f);
        }
        GUI.Label(new Rect(20f, 20f, 30f, 20f), "IP");
        _ip = GUI.TextArea(new Rect(50f, 20f, 200f, 20f), _ip);
        // The Connect button hides only after Connect returns true, so a failed attempt can be
        // retried.
        if (!_didConnect && GUI.Button(new Rect(20f, 50f, 100f, 20f), "Connect")) {
            PlayerPrefs.SetString("CIIP", _ip);
            if (CommandInterface.Connect(_ip)) {
                _didConnect = true;
            }
        }
        if (GUI.Button(new Rect(140f, 50f, 100f, 20f), "Log test")) {
            Debug.Log("Logging message from CommandInterfaceMenu");
        }
        if (GUI.Button(new Rect(100f, 100f, 300f, 100f), "Start game")) {
            Application.LoadLevel(1);
        }
    }
}
