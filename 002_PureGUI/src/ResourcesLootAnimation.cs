using UnityEngine;

/// <summary>
/// The loot animation of a battle resources form: the Animation on the same object plays when the
/// loot starts.
/// </summary>
public class ResourcesLootAnimation : MonoBehaviour
{
    private bool _lootAnimationIsStarts;

    public bool LootAnimationIsStarts
    {
        get { return _lootAnimationIsStarts; }
        set
        {
            if (value && !_lootAnimationIsStarts)
            {
                Animation lootAnimation = GetComponent<Animation>();
                if (lootAnimation != null)
                {
                    lootAnimation.Play();
                }
            }
            _lootAnimationIsStarts = value;
        }
    }
}
