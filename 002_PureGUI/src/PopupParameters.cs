using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// total_time and current_time are kept separately so the progress bar can be drawn from their
/// ratio.
/// </summary>
public class PopupWarningParam
{
    public int total_time;
    public int current_time;
    public string action;
    public string url;
    public bool timer_up;
}

/// <summary>
/// Nullable size and position fields left null mean no value was given, which differs from zero.
/// </summary>
public class PopupParameters
{
	/// <summary>
	/// Тип окна
	/// </summary>
	/*********************/
	/* Manadatory params */
	/*********************/
	public string popup_type;
	
	/// <summary>
	/// Заголовок окна
	/// </summary>
	public string title;
	
	/// <summary>
	/// Описание окна
	/// </summary>
	public string description;
	
	/// <summary>
	/// Если локализовано, то все тексты из title, description задаются по значению
	/// </summary>
	public bool localized;
	
	/// <summary>
	/// Если true - добавить артефакт "Ошибка"
	/// </summary>
	public bool error;
	
	
	/**********************/
	/* Additional params  */
	/**********************/
	/// <summary>
	///  параметры укоторые наполняют текст description (необходимо для кастомизации текста в зависимости от контекста)
	/// </summary>
	public string[] description_params;
	
	/// <summary>
	///  параметры укоторые наполняют текст title (необходимо для кастомизации текста в зависимости от контекста)
	/// </summary>
	public string[] title_params;
	
	/// <summary>
	/// Выравнивание label_description в окне
	/// </summary>
	public TextAnchor? description_alignment;
	
	/// <summary>
	/// Ширина поля описания 
	/// </summary>
	public int? description_label_width;
	
	/// <summary>
	/// Высота поля описания
	/// </summary>
	public int? description_label_height;
	
	/// <summary>
	/// Адаптировать поле описания под его содержимое
	/// </summary>
	public bool adjust_description_label_size = false;
	
	/// <summary>
	/// Конфигурация прогрессбара
	/// </summary>
	public PopupWarningParam warning_param;
	
	/// <summary>
	/// Ссылка на картинку
	/// </summary>
	public string pic_url;
	
	/// <summary>
	/// Позиция картинки per x
	/// </summary>
	public int? pic_x;
	
	/// <summary>
	/// Позиция картинки per y
	/// </summary>
	public int? pic_y;
	
	/// <summary>
	/// Ширина картинки (scaling картинки)
	/// </summary>
	public int? pic_width;
	
	/// <summary>
	/// Высота картинки (scaling картинки)
	/// </summary>
	public int? pic_height;
	
	/// <summary>
	/// Если true - спрятать кнопку закрытия
	/// </summary>
	public bool no_close;
	
	/// <summary>
	/// Если true - показать preloader после нажатия кнопки
	/// </summary>
	public bool show_preloader;
	
	/// <summary>
	/// Ширина окна (scaling окна)
	/// </summary>
	public int? window_width;
	
	/// <summary>
	/// Высота окна (scaling окна)
	/// </summary>
	public int? window_height;
	
	/// <summary>
	/// Список кнопок
	/// </summary>
	public PopupButton[] buttons;

	/// <summary>
	/// Автоматическая обработка первой кнопки через заданный интервал
	/// </summary>
	public int auto_handler_in = 0;

    /// <summary>
    /// SyncErrors
    /// </summary>
    public List<SyncData.SystemResponse.Errors> errors = null;



	/// <summary>
	/// Same rules as GetLocalizedTextWithParametersSupport: empty title gives an empty string.
	/// </summary>
	public string GetTitle()
	{
		return GetLocalizedTextWithParametersSupport(this.title, this.title_params);
	}
	
	public string GetDescription()
	{
		return GetLocalizedTextWithParametersSupport(this.description, this.description_params);
	}
	
	/// <summary>
	/// Null or empty key returns String.Empty without touching L10N. With one or more parameters
	/// the localized text is a String.Format pattern, so a placeholder index beyond the array, or a
	/// stray brace, throws FormatException; with none, the text is returned unformatted.
	/// </summary>
	public static string GetLocalizedTextWithParametersSupport(string localizationKey, string[] parameters)
	{
		// The key is resolved by L10N before formatting, so placeholders must exist in the
		// localized value, e.g. "Wait {0} s" with ["5"] gives "Wait 5 s".
		return !String.IsNullOrEmpty(localizationKey)
				? parameters != null && parameters.Length > 0
					? String.Format(L10N.GetLocalizedOrInputValue(localizationKey), parameters)
					: L10N.GetLocalizedOrInputValue(localizationKey)
				: String.Empty;
	}
	
	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	/// <filterpriority>2</filterpriority>
	public override string ToString()
	{
		// Prints the raw title and description keys, not their localized or formatted text.
		return string.Format("[PopupParameters popup_type={0}, title={1}, description={2}]", this.popup_type, this.title, this.description);
	}
}
