/*
 * Shows a squad war FAQ form with three pages, chosen by three buttons, and a close action. Each
 * click handler assigns FaqContentType. Its setter then rebuilds the body text from paired
 * constant paragraphs and sets the title to the chosen button's caption. It also disables the
 * button of the page on screen. OnEnable only sets the button captions, so the body stays as last
 * set until a page is picked. Closing raises CloseEvent through InvokeUIAction with no payload.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class UIFormSquadWarFAQ : UIForm
{
    public FX_Btn WhatIsWarButton;
    public FX_Btn StageOfPreparationButton;
    public FX_Btn StageOfWarButton;
    public FxText TitleText;
    public FxText FaqText;
    public UIAction CloseEvent = new UIAction();

    public enum ContentType
    {
        WhatIsWar,
        StageOfPreparation,
        StageOfWar,
        None,
    }

    /// <summary>
    /// Starts at None, but the initializer does not run the setter, so the texts and buttons are
    /// untouched until a handler assigns a page.
    /// </summary>
    private ContentType _faqContentType = ContentType.None;
    public ContentType FaqContentType
    {
        get
        {
            return _faqContentType;
        }
        set
        {
            _faqContentType = value;
            // All three buttons are re-enabled before the switch so that only the newly chosen
            // page's button ends up disabled; without this, a previously chosen button would stay
            // disabled.
            WhatIsWarButton.interactable = true;
            StageOfPreparationButton.interactable = true;
            StageOfWarButton.interactable = true;
            switch (_faqContentType)
            {
                case ContentType.WhatIsWar:
                    FaqText.text = GetWhatIsWarFAQContent();
                    WhatIsWarButton.interactable = false;
                    TitleText.text = GlobalConstants.FormSquadWarFAQConstants.WhatIsWarButtonText;
                    break;
                case ContentType.StageOfPreparation:
                    FaqText.text = GetStageOfPreparationFAQContent();
                    StageOfPreparationButton.interactable = false;
                    TitleText.text = GlobalConstants.FormSquadWarFAQConstants.StageOfPreparationButtonText;
                    break;
                case ContentType.StageOfWar:
                    FaqText.text = GetStageOfWarFAQContent();
                    StageOfWarButton.interactable = false;
                    TitleText.text = GlobalConstants.FormSquadWarFAQConstants.StageOfWarButtonText;
                    break;
                // None, and any value outside the enum, clears only the body: the title keeps its
                // last text and every button stays interactable.
                case ContentType.None:
                default:
                    FaqText.text = string.Empty;
                    break;
            }
        }
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        WhatIsWarButton.FxTextProp.text = GlobalConstants.FormSquadWarFAQConstants.WhatIsWarButtonText;
        StageOfPreparationButton.FxTextProp.text = GlobalConstants.FormSquadWarFAQConstants.StageOfPreparationButtonText;
        StageOfWarButton.FxTextProp.text = GlobalConstants.FormSquadWarFAQConstants.StageOfWarButtonText;
    }

    public void OnCloseButtonClickedHandler()
    {
        InvokeUIAction(CloseEvent, null);
    }

    public void WhatIsWarButtonClickedHandler()
    {
        FaqContentType = ContentType.WhatIsWar;
    }

    public void StageOfPreparationButtonClickedHandler()
    {
        FaqContentType = ContentType.StageOfPreparation;
    }

    public void StageOfWarButtonClickedHandler()
    {
        FaqContentType = ContentType.StageOfWar;
    }

    private string GetWhatIsWarFAQContent()
    {
        return GetContent(GlobalConstants.FormSquadWarFAQConstants.WhatIsWarFAQ1, GlobalConstants.FormSquadWarFAQConstants.WhatIsWarFAQ2);
    }

    private string GetStageOfPreparationFAQContent()
    {
        return GetContent(GlobalConstants.FormSquadWarFAQConstants.StageOfPreparationFAQ1, GlobalConstants.FormSquadWarFAQConstants.StageOfPreparationFAQ2);
    }

    private string GetStageOfWarFAQContent()
    {
        return GetContent(GlobalConstants.FormSquadWarFAQConstants.StageOfWarFAQ1, GlobalConstants.FormSquadWarFAQConstants.StageOfWarFAQ2, 
            GlobalConstants.FormSquadWarFAQConstants.StageOfWarFAQ3, GlobalConstants.FormSquadWarFAQConstants.StageOfWarFAQ4);
    }

    /// <summary>
    /// Each string is followed by a line break and then a blank line, so ("A", "B") gives "A",
    /// newline, newline, "B", newline, newline; with no arguments the result is an empty string.
    /// </summary>
    public string GetContent(params string[] content)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (string contentText in content)
        {
            stringBuilder.AppendLine(contentText);
            stringBuilder.AppendLine();
        }

        return stringBuilder.ToString();
    }
	
}
