/*
 * Labels a row of level buttons from a list of scene names. While enabled, it turns "BTNAction"
 * events into scene loads: named buttons go to fixed scenes and numbered BTN_ buttons load the
 * scene at that index.
 */
using UnityEngine;
using System;

public class MenuLogic : MonoBehaviour 
{
	public string[] scenes;
	public BitmapText[] labels;

    void Start()
    {
        // labels must be at least as long as scenes. "Scenes/level_3" shows as "3" because 6 is
        // the length of "level_", and names without that part are shown whole.
        for(int i=0;i< scenes.Length; i++)
        {
            int indexof = scenes[i].LastIndexOf("level_");
            if(indexof > -1)
            {
                labels[i].text = scenes[i].Substring(indexof + 6);
            } else
            {
                labels[i].text = scenes[i];
            }


        }
    }

    void OnEnable()
	{
		EventDispatcher.AddHandler( "BTNAction", OnBTNAction );			
	}
	
	void OnDisable()
	{
		EventDispatcher.RemoveHandler( "BTNAction", OnBTNAction );			
	}

	void OnBTNAction( string __eventName, object __params )
	{
		switch( (__params as InputButton).gameObject.name )
		{
			case "BTN_GotoMenu":
			{
				Application.LoadLevel( "MainMenu" );
				break;
			}
			
			case "BTN_Start":
			{
				Application.LoadLevel( "Choose_Level" );
				break;
			}
	
			
			
			case "BTN_0":
			case "BTN_1":
			case "BTN_2":
			case "BTN_3":
			case "BTN_4":
			case "BTN_5":
			case "BTN_6":
            case "BTN_7":
            case "BTN_8":
            {
                // For "BTN_4" the last underscore is at 3, so index 4 picks scenes[4]; an empty
                // entry loads nothing.
                string name = (__params as InputButton).gameObject.name;

                int indexof = name.LastIndexOf('_')+1;
                int index = int.Parse(name.Substring(indexof));
                if (scenes[index] != string.Empty) {
                    Application.LoadLevel(scenes[index]);

                }
				break;
			}

		}
	}

}
