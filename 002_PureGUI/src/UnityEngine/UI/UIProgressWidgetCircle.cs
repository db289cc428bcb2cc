/*
 * Shows progress as an Image fill of MaxValue times the value; for example, MaxValue 0.75 and
 * value 0.5 give 0.375. An unchanged value is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/UIProgressWidgetCircle", 30)]
    public class UIProgressWidgetCircle : UIProgressWidgetBase
    {
        [SerializeField] public Image ProgressImage;
        [SerializeField] public float MaxValue;

        public override void SetValueInstantly(float in_newValue)
        {
            if (CurrentValue != in_newValue)
            {
                ProgressImage.fillAmount = MaxValue*in_newValue;
                CurrentValue = in_newValue;
            }
        }
    }
}
