/*
 * Shows the battle button with its label and an optional attack counter. Awake records the
 * starting Y of the label and the counter group. Each visual state change of the button passes
 * those values and the new state to a shared helper that repositions them. SetBattleButtonColor
 * switches between the default and grey looks, building a grey font style from the label's current
 * one on first use.
 */
using PureGUI;
using UnityEngine;

public class FormBattleButton : PureForm
{
   public Callback BattleCallback;

   public PureButton BattleButton;

   public PureLORLEBEXLabelWidget ButtonText;
   public PureWidget CounterAttacksGroup;
   public PureLORLEBEXLabelWidget CounterAttacks;
#region Private fields

   /// <summary>
   /// Captured in Awake, before any state change moves the widgets, so repositioning always works
   /// from the original layout.
   /// </summary>
   private float _buttonTextInitialY;
   private float _counterGroupInitialY;
   
   private exSpriteFontStyle m_defaultFontStyle;
   private exSpriteFontStyle m_greyFontStyle;

   private MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM m_currentState;
   private bool m_stateIsInited = false;

#endregion

   public FormBattleButton()
   	: base()
   {
   }

   private void Awake() {
      _buttonTextInitialY = ButtonText.Transform.Y;
      _counterGroupInitialY = CounterAttacksGroup.Transform.Y;
   }

   protected override void OnEnable() {
      base.OnEnable();
      ButtonText.Text = GlobalConstants.GuiButtons.BattleText;
      // Subscribed here and removed in OnDisable so a disabled form receives no state changes.
      BattleButton.PureWidgetStateChange += OnButtonStateChange;
   }

   protected override void OnDisable() {
      base.OnDisable();
      BattleButton.PureWidgetStateChange -= OnButtonStateChange;
   }

   private void OnButtonStateChange(PureWidget in_targetWidget,
                                    WIDGET_VISUAL_STATE_ENUM in_fromState,
                                    WIDGET_VISUAL_STATE_ENUM in_toState)
   {
      GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText,
                                                                         _buttonTextInitialY,
                                                                         CounterAttacksGroup,
                                                                         _counterGroupInitialY,
                                                                         in_toState);
   }

	public void SetAttacksCounter(int number) {
		CounterAttacks.Text = number.ToString();
	}
	
	private void Battle_PureMessage(object sender) {
		if(BattleCallback != null) {
			BattleCallback();
		}
	}
	
	/// <summary>
	/// Makes the counter group visible before writing the number.
	/// </summary>
	public void EnableCounterAttacks(int newCount) {
		CounterAttacksGroup.Active = true;
		SetAttacksCounter(newCount);
	}

	public void SetBattleButtonColor( MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM in_state )
    {
        // m_currentState starts at the enum's default value, so a first call passing that value
        // returns here without touching the button.
        if( m_currentState == in_state )
        {
            return;
        }
        
        m_currentState = in_state;

        TryInitState();

        // Any other value is stored as the current state but changes no visuals.
        switch( in_state )
        {
            case MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE:
            BattleButton.SetGrayscalesValueForStates( false );
            ButtonText.FontStyle = m_defaultFontStyle;
            break;

            case MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE:
            BattleButton.SetGrayscalesValueForStates( true );
            ButtonText.FontStyle = m_greyFontStyle;
            break;
        }
    }

    /// <summary>
    /// Runs once; it captures the label's style before any grey change so m_defaultFontStyle holds
    /// the original.
    /// </summary>
    private void TryInitState()
    {
        if( m_stateIsInited )
            return;

        m_stateIsInited = true;

        m_defaultFontStyle = ButtonText.FontStyle;
        m_greyFontStyle = exSpriteFontStyle.CreateClone( m_defaultFontStyle );
        // Both gradient colors are set so the grey label is a flat light grey.
        m_greyFontStyle.BotColor = m_greyFontStyle.TopColor = new Color( 0.8f, 0.8f, 0.8f );
    }
}
