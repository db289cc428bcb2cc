/*
 * Shows one squad war attack slot: its number, then either an Unused placeholder or the defender's
 * name, damage percent and earned stars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISquadWarAttackInfo : UIBase
{
    /// <summary>
    /// Star images in display order; the first attack.stars of them are shown.
    /// </summary>
    public List<Image> stars;
    public FxText attackText;
    public FxText resultText;
    public FxText playerNameText;
    public FxFontStyle normalTextStyle;
    public FxFontStyle unusedTextStyle;
    public GameObject starsGroup;

    public void Refresh(SyncData.SquadWarAttack attack, int attack_number)
    {
        attackText.text = string.Format(GlobalConstants.FormSelectedMemberInfoConstants.Attack, attack_number);

        // A null attack is shown as an unused slot, with no stars and the unused text style.
        if (attack == null)
        {
            starsGroup.SetActive(false);
            HideStars();
            resultText.text = string.Empty;
            playerNameText.text = GlobalConstants.FormSelectedMemberInfoConstants.Unused;
            playerNameText.FxFontStyle = unusedTextStyle;
        }
        else
        {
            starsGroup.SetActive(true);
            playerNameText.text = attack.defender_name;
            playerNameText.FxFontStyle = normalTextStyle;
            resultText.text = string.Format("{0}%", attack.damage_percent);
            // Every star is hidden first, so stars from a previous attack don't stay visible.
            HideStars();

            // A result below the maximum draws its stars at 0.65 alpha and a full result at full
            // alpha; for example, 2 of 3 shows two dimmed stars.
            var notMaxStars = attack.stars < attack.max_stars;
            var transparency = notMaxStars ? 0.65f : 1f;

            //Заворачивал список в цикл, чтобы можно было добавить больше звезд
            for (var i = 0; i < attack.stars; i++)
            {
                stars[i].gameObject.SetActive(true);
                stars[i].color = new Color(stars[i].color.r, stars[i].color.g, stars[i].color.b, transparency);
            }
        }
    }

    private void HideStars()
    {
        foreach (var star in stars)
            star.gameObject.SetActive(false);
    }
}
