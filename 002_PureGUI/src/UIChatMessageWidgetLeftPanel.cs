/*
 * Chat row subclass that adds nothing to the base UIChatMessageWidget behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChatMessageWidgetLeftPanel : UIChatMessageWidget
{
}
