public class PopupButton
{
	/// <summary>
	/// Текст кнопки
	/// </summary>
	public string text;
	
	/// <summary>
	///  параметры укоторые наполняют текст action_text (необходимо для кастомизации текста в зависимости от контекста)
	/// </summary>
	public string[] text_params;

	/// <summary>
	/// Внутренний хендлер экшена
	/// </summary>
	public string action;
	
	/// <summary>
	/// If true, restart popup can be ignored
	/// </summary>
	public bool restart_can_be_ignored;
	
	/// <summary>
	/// Ссылка куда будет перенаправлять кнопка
	/// </summary>
	public string url;
	
	/// <summary>
	/// Параметр который позволяет отключить/включить блюр "заднего" экрана
	/// </summary>
	public bool disable_blurscreen = false;
	
	/// <summary>
	/// Цвет кнопки
	/// </summary>
	public string color;
	
	
	public string GetButtonText()
	{
		// Null or empty text yields an empty string; text_params are only substituted when at
		// least one is given, so a button with no params keeps any literal braces in its text.
		return PopupParameters.GetLocalizedTextWithParametersSupport(this.text, this.text_params);
	}
}
