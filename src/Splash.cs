/*
 * Runs a splash sequence on an object that survives scene loads. Each logo fades in, is held and
 * fades out; then the MainMenu scene loads while a spinner shows. Finally the black backdrop fades
 * away and the object destroys itself. Start drives all timing by changing _alpha and _backAlpha,
 * and OnGUI only reads them to draw. A static instance lets other code check IsActive, hand over a
 * replay loading operation to wait for, or remove the component early.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour
{
	public string[] logos;
	
	Texture2D _currentLogo;
	Texture2D _blackBack;
	Texture2D _progress;
	float _alpha = 1.0f;
	float _backAlpha = 1.0f;
	
	AsyncOperation _menuLoading;
	AsyncOperation _replayLoading;
	public static bool IsActive()
	{ return _instance != null; }
	
	public static void SetReplayLoading(AsyncOperation __loadingOperation)
	{
		if(_instance == null) return;
		_instance._replayLoading = __loadingOperation;
	}
	
	/// <summary>
	/// Destroys only the Splash component, not its GameObject; OnDestroy then clears _instance.
	/// </summary>
	public static void Remove()
	{
		if(_instance != null) Destroy(_instance);
	}
	
	//-----------------------------
		
	const float FADE_SPEED = 2.0f;
	const float DISPLAY_TIME = 1.0f;
	
	static Splash _instance;
	
	Texture2D _white;
	
	float _scaleMultiplier = 1.0f;
	
	void Awake()
	{
		_instance = this;
		
		// Screens taller than 1280 pixels draw the high-resolution logo at double size.
		if(Screen.height > 1280)
			_scaleMultiplier = 2f;
	}
	
	IEnumerator Start ()
	{
		Application.targetFrameRate = 60;

		_blackBack = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		_blackBack.SetPixel(0, 0, Color.black);
		_blackBack.Apply();

		_white = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		_white.SetPixel(0, 0, Color.white);
		_white.Apply();
		
		// Keeping the object alive across the level load lets the overlay cover the scene switch.
		Object.DontDestroyOnLoad(gameObject);
		useGUILayout = false;
		
		string __progressTexture = string.Empty;
		if(Screen.height > 512)
		{
			__progressTexture = "Progress_High";
		}
		else
		{	
			__progressTexture = "Progress_Low";
		}

		_progress = Resources.Load("Splash/" + __progressTexture, typeof(Texture2D)) as Texture2D;
		
		for(int i = 0; i < logos.Length; ++i)
		{
			var __resourceName = logos[i];
			if(Screen.height > 512)
			{
				__resourceName += "_High";
			}
			else
			{	
				__resourceName += "_Low";
			}

			_currentLogo = Resources.Load("Splash/"+__resourceName, typeof(Texture2D)) as Texture2D;
			
			yield return null; yield return null; yield return null;
			
			// The first logo appears at full alpha because _alpha starts at 1; later logos start
			// from 0 after the previous fade-out.
			while(_alpha < 1.0f)
			{
				// With FADE_SPEED 2, a fade takes about half a second, for example 30 frames at 60
				// fps.
				_alpha += Time.deltaTime * FADE_SPEED;
				yield return null;
			}
			_alpha = 1.0f;
			
			// The last logo is held for only one frame here, then stays on screen through the
			// scene load instead of fading.
			if(i < logos.Length-1)
			{
				yield return new WaitForSeconds(DISPLAY_TIME);
			}
			else
			{
				yield return null;
			}
			
			if(i + 1 < logos.Length)
			{
				while(_alpha > 0f)
				{
					_alpha -= Time.deltaTime * FADE_SPEED;
					yield return null;
				}
				_alpha = 0f;
				
				_currentLogo = null;
				// Clearing the reference first lets the unload free the previous logo texture.
				yield return Resources.UnloadUnusedAssets();
			}
		}
		
		// OnGUI shows the spinner while this operation or a replay operation is non-null.
		_menuLoading = Application.LoadLevelAsync("MainMenu");

		while(!_menuLoading.isDone)
		{
			yield return null;
		}

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		// A replay operation handed in through SetReplayLoading is also waited on; with none set,
		// this loop is skipped.
		while(_replayLoading != null && !_replayLoading.isDone)
		{
			yield return null;
		}

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		_menuLoading = null;
		_replayLoading = null;
		
		// The logo and the backdrop fade out together, revealing the loaded scene.
		while(_alpha > 0f)
		{
			_alpha -= Time.deltaTime * FADE_SPEED;
			_backAlpha = _alpha;
			yield return null;
		}
		_alpha = 0f;
		_backAlpha = _alpha;
		
		_currentLogo = null;
		yield return Resources.UnloadUnusedAssets();
		
		EventDispatcher.SendEvent("PlayIntroVocalEvent", null);
		
		Destroy (gameObject);
	}
	
	void OnDestroy()
	{ _instance = null; }
				
	void OnGUI()
	{
		GUI.color = new Color(1f, 1f, 1f, _backAlpha);
		GUI.DrawTexture( new Rect(0f, 0f, Screen.width, Screen.height), _blackBack );
		
		if(_currentLogo != null)
		{
			GUI.color = new Color(1f, 1f, 1f, _alpha);

			// Tall screens centre a 1024x512 rect, doubled to 2048x1024 above 1280 pixels; smaller
			// screens centre a 512x256 rect.
			if(Screen.height > 512)
			{
				GUI.DrawTexture(new Rect((Screen.width - (1024f*_scaleMultiplier))/2f, (Screen.height - (512f*_scaleMultiplier))/2f, 1024f*_scaleMultiplier, 512f*_scaleMultiplier), _currentLogo );
			}
			else
			{
				GUI.DrawTexture(new Rect((Screen.width - 512)/2, (Screen.height - 256)/2, 512f, 256f), _currentLogo );				
			}
		}

		if(_menuLoading != null || _replayLoading != null)
		{
			float partSize = 16f;
			float partSizeY = 16f;
			float placing = 25f;

			if(Screen.width > 512)
			{
				partSize *= 2;
				partSizeY *= 2;
				placing *= 2;
			}

			GUI.color = new Color(1f, 1f, 1f, 1f);
			// Moves the origin to bottom-centre, placing pixels above the bottom edge, and spins
			// it one full turn per second; the rect is centred on that origin. Screens wider than
			// 512 double the size to 32 and the offset to 50.
			GUI.matrix = Matrix4x4.TRS(new Vector3(Screen.width/2, Screen.height - placing, 0), Quaternion.Euler(0, 0, Time.time*360.0f), Vector3.one);
			GUI.DrawTexture(new Rect(-partSize/2f, -partSizeY/2f, partSize, partSizeY), _progress );
		}
	}
}
