/// <summary>
/// Handler that receives one PureGUI.PureForm and returns nothing.
/// </summary>
public delegate void CallbackForm(PureGUI.PureForm form);
