/*
 * Pulses the alpha of a set of sprites along AlphaCurve, looping the curve for PulseTime real
 * seconds. It keeps each sprite's own RGB and replaces only alpha. When the pulse ends or is
 * stopped, every sprite gets the curve's final alpha. Pulsing reports whether the job is still
 * running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpritePulse : MonoBehaviour
{
    public exSprite[] Sprites;
    public AnimationCurve AlphaCurve = new AnimationCurve();
    public float PulseTime = 10f;
    public bool FinalizeAnimation = true;

    Job update;

    public bool Pulsing
    {
        get { return update != null && update.running; }
    }

    void OnDisable()
    {
        StopPulse();
    }

    public void StartPulse()
    {
        if (update == null || update.running)
        {
            StopPulse();
        }

        update = new Job(UpdateCurve());
    }

    public void StopPulse()
    {
        if (update == null || !update.running)
        {
            return;
        }
        
        RestoreAlpha();

        if(update != null)
        {
            update.kill();
            update = null;
        }
    }

    void RestoreAlpha()
    {
        // The curve's last key time is its length, so the curve needs at least one key.
        float length = AlphaCurve[AlphaCurve.length - 1].time;

        foreach(exSprite sp in Sprites)
        {
            Color color = sp.color;
            color.a = AlphaCurve.Evaluate(length);
            sp.color = color;
        }
    }

    IEnumerator UpdateCurve()
    {
        float length = AlphaCurve[AlphaCurve.length - 1].time;
        // Saved colors let each frame rewrite only alpha while leaving the sprite's RGB as it was.
        Dictionary<exSprite, Color> colors = new Dictionary<exSprite, Color>();
        foreach (exSprite sp in Sprites)
        {           
            colors.Add(sp, sp.color);
        }

        bool complete = false;
        float t = 0;
        float rt = Time.realtimeSinceStartup;

        while (!complete)
        {
            t += PureGUI.PureTimer.DeltaTime;

            // After PulseTime, a pulse with FinalizeAnimation off ends at once. Otherwise it waits
            // for the cycle in progress to reach the curve end.
            if (rt + PulseTime < Time.realtimeSinceStartup)
            {
                if(!FinalizeAnimation || t >= length)
                {
                    t = length;
                    complete = true;
                }
            }
            
            // t is wrapped only after the end check, so t >= length catches the frame a cycle
            // finishes. For example, with length 2, 1.9 plus 0.2 gives 2.1.
            t %= length;
		    float alpha = AlphaCurve.Evaluate(t);
            
            foreach(exSprite sp in Sprites)
            {
                Color color = colors[sp];
                color.a = alpha;
                sp.color = color;
            }
		
            yield return null;
        }

        RestoreAlpha();
    }
}
