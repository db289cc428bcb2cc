/*
 * Variant of the chat row that moves the share-replay summary into a dedicated label and adapts
 * the message layout to right-to-left locales. Before the base refresh, SetParamsForRtl resizes
 * the message text's LayoutElement. After it, an extra expander object is shown only for
 * right-to-left locales with visible message text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChatMessageWidgetFS : UIChatMessageWidget
{
    public FxText AttackInfoLabelFullChat;
    public GameObject SliderContainer;
    public GameObject RtlLayoutExpander;

    private float? _initMessageTextPrefferedWidth;
    private float? _initMessageTextFlexibleWidth;

    protected override void ResetContent()
    {
        base.ResetContent();
        // The attack label sits outside the base reset, so it is blanked here for recycled rows.
        AttackInfoLabelFullChat.text = string.Empty;
    }

    protected override void RefreshMessage_ShareReplayMessage(SyncData.ChatMessage message)
    {
        AttackInfoLabelFullChat.text = RefreshMessage_ShareReplayMessageAndGetAttackInfoText(message);
    }

    protected override void Refresh(IScrollItemData data)
    {
        // Widths are set before the base refresh fills the text; the expander is decided
        // afterwards, once MessageTextSprite's active state is known.
        SetParamsForRtl();
        base.Refresh(data);
        RtlLayoutExpander.SetActive(MonoSingleton<Config>.get.IsRtlLocale && MessageTextSprite.IsActive());
    }

    private void SetParamsForRtl()
    {
        var layout = MessageTextSprite.gameObject.GetComponent<LayoutElement>();
        // Nothing changes when the text has no LayoutElement or its minWidth is -1, Unity's value
        // for an unset size.
        if (layout == null || layout.minWidth == -1f) return;

        // Original widths are captured once, on the first refresh that gets here, so left-to-right
        // rows can be put back.
        if (_initMessageTextPrefferedWidth == null)
        {
            _initMessageTextPrefferedWidth = layout.preferredWidth;
        }

        if (_initMessageTextFlexibleWidth == null)
        {
            _initMessageTextFlexibleWidth = layout.flexibleWidth;
        }

        if (MonoSingleton<Config>.get.IsRtlLocale)
        {
            // Right-to-left drops flexible width and sizes the text to its minimum; minWidth 240
            // gives preferredWidth 240.
            layout.flexibleWidth = -1f;
            layout.preferredWidth = layout.minWidth;
        }
        else
        {
            layout.preferredWidth = _initMessageTextPrefferedWidth.Value;
            layout.flexibleWidth = _initMessageTextFlexibleWidth.Value;
        }
    }
}
