/*
 * Every frame, finds the object named TextField, clears its LORLEBEX text color ranges, then sets
 * and applies one blue-to-red range with arguments 2 and 3.
 */
using UnityEngine;

public class TEST_STANDART_FONT : MonoBehaviour 
{
    void Start()
    {
    }

    void Update()
    {
        GameObject textFieldObject = GameObject.Find("TextField");
        var fxtext = textFieldObject.GetComponent<LORLEBEX_Text>();
        fxtext.ClearColorRanges();
        fxtext.SetColorRange(2, 3, Color.blue, Color.red);
        fxtext.AplayColorRanges();

	}

}
