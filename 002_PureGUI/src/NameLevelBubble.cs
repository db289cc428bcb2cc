/*
 * Sets a name label and a level label, formatting the level with a shared format string or leaving
 * it empty when showLevel is false.
 */
using UnityEngine;

public class NameLevelBubble : MonoBehaviour
{
    public FxText Name;
    public FxText Level;

    public void UpdateNameLevel(string name, int level, bool showLevel = true)
    {
        Name.text = name;
        Level.text = showLevel ? string.Format(GlobalConstants.ShopStrings.LevelFormat, level) : string.Empty;
    }
}
