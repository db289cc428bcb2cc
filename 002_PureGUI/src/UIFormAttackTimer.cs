/*
 * Form that passes countdown updates unchanged to its UIAttackTimer.
 */
using UnityEngine;

public class UIFormAttackTimer : UIForm
{
    public UIAttackTimer timer;
    
    public void ShowTime(float timeLeft, bool battleStarted, bool retreat)
    {
        timer.ShowTime(timeLeft, battleStarted, retreat);
    }
}
