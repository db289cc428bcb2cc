/*
 * Resolves localized text for the current language and post-processes it. GetLocalizedL10NInfo
 * reads a per-key dictionary of language codes from the Config "l10n" locale section and falls
 * back to the preloader messages. It runs Clean on every hit, and RTL brace repair on l10n hits.
 * GetPluralized and its wrappers expand plural constructions of the form {index: one, few, many,
 * other}, then apply string.Format, then turn digit-plus-tilde markers into English ordinals.
 * Reflection helpers write localized strings into static fields or rebuild name-to-text
 * dictionaries from attributes, and FormatActionErrorMessage maps server error dictionaries
 * carrying a "code" entry to templates in GlobalConstants.ActionsErrorsCodes. Localization is the
 * class's only settable field and steers every lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

public static class L10N
{
    /// <summary>
    /// Current language code: GetLocalizedL10NInfo uses it as the key inside each entry's
    /// dictionary, and ControlEnglishNumbersSuffix runs only when it equals "en" ignoring case.
    /// Changing it affects later lookups only, not strings already written into fields or
    /// dictionaries by the reflection helpers.
    /// </summary>
    public static string Localization = "EN";
	/// <summary>
	/// Appended to a key to request a genitive variant; GetLocalizedL10NInfo falls back to the
	/// plain key when the suffixed entry is missing, but the enum plural helpers below do not.
	/// </summary>
	public const string GenetiveLocalizationKeyPostfix = "_genetive";

	/// <summary>
	/// Matches a left-to-right plural construction: brace, digit index, colon, then up to four
	/// forms separated by ASCII or Arabic commas in one, few, many, other order. Leading spaces of
	/// each form are skipped, trailing ones kept. Example: "{0: apple, apples}" gives par_index 0,
	/// one "apple", few "apples", and empty many and other. A plain "{0}" has no colon and is not
	/// matched.
	/// </summary>
	private const string PluralRegexMask = @"\{\s*(?<par_index>(\d+))\s*[:]\s*(?<one>([^,،]*?))([,،]\s*(?<few>([^,،]*?)))?([,،]\s*(?<many>([^,،]*?)))?([,،]\s*(?<other>([^,،]*?)))?\}";
	/// <summary>
	/// Mirror form for right-to-left text: the forms come first and the colon and index sit just
	/// before the closing brace, with the one form being the last before the colon. Used with
	/// RegexOptions.RightToLeft, and only when the left-to-right mask found nothing in an RTL
	/// locale.
	/// </summary>
	private const string PluralRegexMaskRtl = @"\{((?<other>([^,]*?))\s*[,،])?((?<many>([^,،]*?))\s*[,،])?((?<few>([^,،]*?))\s*[,،])?(?<one>([^,،]*?))\s*[:]\s*(?<par_index>(\d+))}";
	
    /// <summary>
    /// Cheap pre-check: text without a colon cannot hold a plural construction, so the regex work
    /// is skipped.
    /// </summary>
    private const string SeparatorDoublePoints = ":";

	//везде указали (?<par_index>(\d+)), вместо (.+?), не позволяя внутерннеи фраза содержать подобные конструкции (:)
	private const string FormatRtlBracketsRegexMask = @"(([\{](?<d>(\d))[\{])|([\}](?<d>(\d))[\}]))";
	/// <summary>
	/// Together with the mask above, this turns a single-digit placeholder whose braces came out
	/// mirrored, "{0{" or "}0}", back into "{0}". Placeholders with two or more digits are not
	/// touched. ControlRtlParmBrackets applies it in RTL locales only.
	/// </summary>
	private const string FormatRtlBracketsRegexReplacement = @"{${d}}";
	
	/// <summary>
	/// Value returned for any missing or empty translation. On stage builds it is "!!!!" so
	/// untranslated text shows up; comparisons with L10N.Empty detect a miss on both builds, while
	/// string.IsNullOrEmpty checks on lookup results detect it only outside stage.
	/// </summary>
	public static string Empty {
		get {
			if (Feature.IsItStage()) {
				return "!!!!";
			} else {
				return string.Empty;
			}
		}
	}	

	/// <summary>
	/// Expands plural constructions using pars as counts, then fills ordinary {n} placeholders with
	/// the same pars, then adds English ordinal suffixes. Example: "{0: apple, apples}" with "5"
	/// becomes the digit text of 5, a space and "apples". The ordinal pass runs after string.Format
	/// so a "{0}~" marker, which cleaning keeps, gets its suffix once the number is in place.
	/// </summary>
	public static string GetPluralized(string input, params string[] pars){
		try{
			input = ControlPluralInOneFewManyOtherFormat(input, false, pars);
			var res = string.Format(input, pars);
			res = ControlEnglishNumbersSuffix(res);
			return res;
		}catch(Exception ex){
			// Errors from the plural step are caught inside it, so an exception here comes from
			// string.Format or the suffix pass, and the input returned already has its plural
			// constructions expanded.
			zalleZo.Error(ex);
			return input;
		}
	}	

	/// <summary>
	/// Same pipeline as GetPluralized, but each construction becomes the chosen word alone with no
	/// number in front: "{0: apple, apples}" with "5" gives "apples".
	/// </summary>
	public static string GetPluralizedWithoutDigitalValue(string input, params string[] pars){
		try{
			input = ControlPluralInOneFewManyOtherFormat(input, true, pars);
			var res = string.Format(input, pars);
			res = ControlEnglishNumbersSuffix(res);
			return res;
		}catch(Exception ex){
			zalleZo.Error(ex);
			return input;
		}
	}	
	
	//Целочисленны кол-во
	//Кол-во удовлетворяет выражению n mod 10 = 1 и n mod 100 ≠ 11 {1: Числительное-в- единственном-числе, }, 
	//Кол-во удовлетворяет выражению n mod 10 = 2..4 и n mod 100 ≠ 12..14 {1: , 2: Числительное-в-форме-для-счёта, },   
	//Кол-во удовлетворяет выражению n mod 10 = 0 или n mod 10 = 5..9 или n mod 100 = 11..14 {3: Числительное-во-множественном-числе, 2: , 1: , },
	//Все остальные кол-ва {3: , 2: , 1: , 4: Числительное-в-дробной-форме, }
    private static string ControlPluralInOneFewManyOtherFormat(string target, bool withoutDigitalValue=false, params string[] pars) {
		// Rewrites every plural construction in target into its chosen form, with the number
		// prepended unless withoutDigitalValue is set. Null or empty input gives string.Empty;
		// text without a colon is returned untouched. Errors are logged and the target as
		// rewritten so far is returned.
		try{
            if(string.IsNullOrEmpty(target)){
                return string.Empty;
            }
            if (target.IndexOf(SeparatorDoublePoints) == -1) { //оптимизация выхода, если вообще нет неблагоприятных символов
                return target;
            }
            MatchCollection pluralConstructions = Regex.Matches(target, PluralRegexMask);
            bool rightToLeft = false;
            // The RTL mask is tried only if no left-to-right construction exists and Config is
            // instantiated with an RTL locale, so one string is never parsed with both masks.
            if (pluralConstructions.Count == 0 && MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.get.IsRtlLocale) {
				pluralConstructions = Regex.Matches(target, PluralRegexMaskRtl, RegexOptions.RightToLeft);
				rightToLeft = true;
            }
            if (pluralConstructions.Count > 0) { //Если в строке присутствуют конструкции, 
				int parIndex = -1;
                string one = string.Empty;
                string few = string.Empty;
                string many = string.Empty;
                string other = string.Empty;
                int parNumber = -1;
				Match match;
                // Matches are handled from the rightmost to the leftmost so that replacing one
                // construction, which changes the string length, does not shift the Index of
                // matches still waiting.
                for (int i = pluralConstructions.Count - 1; i >= 0; i--) { //для кадого вхождения проводим замену
					// A RightToLeft regex returns its matches in right-to-left order, so the index
					// is flipped here; in both modes the first match handled is the rightmost one.
					match = pluralConstructions[rightToLeft ? pluralConstructions.Count - 1 - i : i];
					parIndex = int.Parse(match.Groups["par_index"].Value);
					one = match.Groups["one"].Value;
					few = match.Groups["few"].Value;
					many = match.Groups["many"].Value;
					other = match.Groups["other"].Value;

					// Removal and insertion both use match.Index, so the replacement lands exactly
					// where the construction stood.
					target = target.Remove(match.Index, match.Length); //Удаляем из target исходную значение конструкции
					parNumber = GetPluralParamNumber(parIndex, pars);
					// With a numeric parameter the text becomes TextHelper.ToDigitNumber of the
					// count, a space and the chosen word, or the word alone in without-digit mode.
					// When the index is out of range or its parameter is not a plain digit string,
					// only the one form is inserted, with no number.
					if (parNumber != -1) {
						target = target.Insert(match.Index, withoutDigitalValue ? ControlPluralWord(parNumber, one, few, many, other) : TextHelper.ToDigitNumber(parNumber) + " " + ControlPluralWord(parNumber, one, few, many, other));
					} else {
						target = target.Insert(match.Index, one); //Вставляет в target новую обработанную конструкцию
					}
                }
            }
            return target;
        }catch(Exception ex){
            zalleZo.Error(ex);
            return target;
        }
	}

	//Если входной параметр является числом, то вернется его числовое значение, иначе вренется -1
	private static int GetPluralParamNumber(int parIndex, params string[] pars){
		// Converts pars[parIndex] to a count. Indices outside pars, null or empty values, and
		// anything not made only of digits, such as "-3", "1.5" or "1 000", give -1, read by the
		// caller as no count. A digit string too large for int makes int.Parse throw, and
		// ControlPluralInOneFewManyOtherFormat then logs it and returns its text as rewritten so
		// far.
		if (parIndex < 0 || parIndex > pars.Length - 1) {
			return -1;
		}
		string param = pars[parIndex];
		if(string.IsNullOrEmpty(param)){
			return -1;
		}
		var check = System.Text.RegularExpressions.Regex.IsMatch(param, @"^\d+$");
		if(check == false){
			return -1;
		}
		var val = int.Parse(param);
		
		return val;
	}
	
	/// <summary>
	/// Picks a form from the last digit and the last two digits of the count, tested in order, with
	/// an empty later form pulling the choice back to an earlier one. Examples: 1, 21 and 101 give
	/// one; 2, 23 and 104 give few; 0, 5, 11, 12 and 25 give many. With only one and few given, as
	/// in English text, every count except those ending in 1 but not 11 gives few, because an empty
	/// many makes the second test true.
	/// </summary>
	private static string ControlPluralWord(int pluralNumber, string one, string few, string many, string other) {
		int from_1_to_19 = pluralNumber % 10;
		int numbers_from_10_to_19 = pluralNumber % 100;
		//Кол-во удовлетворяет выражению n mod 10 = 1 и n mod 100 ≠ 11 {1: Числительное-в- единственном-числе, }, 
		if (from_1_to_19 == 1 && numbers_from_10_to_19 != 11 || string.IsNullOrEmpty(few)) {
			return one;
		}
		//Кол-во удовлетворяет выражению n mod 10 = 2..4 и n mod 100 ≠ 12..14 {1: , 2: Числительное-в-форме-для-счёта, }, 
		if (InInterval(from_1_to_19, 2, 4) && !InInterval(numbers_from_10_to_19, 12, 14) || string.IsNullOrEmpty(many)) {
			return few;
		}
		//Кол-во удовлетворяет выражению n mod 10 = 0 или n mod 10 = 5..9 или n mod 100 = 11..14 {3: Числительное-во- множественном-числе, 2: , 1: , }, 
		if (from_1_to_19 == 0 || InInterval(from_1_to_19, 5, 9) || InInterval(numbers_from_10_to_19, 11, 14) || string.IsNullOrEmpty(other)) {
			// Covers counts ending in 0 or 5 to 9 and those whose last two digits are 11 to 14,
			// for example 12 and 113; an empty other form also lands here.
			return many;
		}
		//Все остальные кол-ва {3: , 2: , 1: , 4: Числительное-в-дробной-форме, }
		return other;
	}

	/// <summary>
	/// Inclusive at both ends.
	/// </summary>
	private static bool InInterval(int value, int startIntervalValue, int endIntervalValue) {
		return value >= startIntervalValue && value <= endIntervalValue;
	}
	
	/// <summary>
	/// Builds a count phrase for a resource type. It finds the enum member's field by name, reads
	/// the LocalizationKey of its LocalizablePluralEnum attribute, optionally adds the genitive
	/// suffix, and expands the localized plural template with count as parameter 0. A miss at any
	/// step returns the member name, except that on stage builds a missing translation yields
	/// "!!!!". No string.Format or ordinal pass runs, and a negative count fails the digit check,
	/// so only the one form is used.
	/// </summary>
	public static string GetPluralOfResorceTypeEnum(int count, ResourceType itemToPluralize, bool withoutDigitalValue=false, bool genetive=false){
		FieldInfo fi = GetResourceTypeEnumFieldInfo(itemToPluralize);
        if (fi == null) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        object[] attributes = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attributes == null || attributes.Length == 0) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        string localizationKey = ((LocalizablePluralEnum)attributes[0]).LocalizationKey;
		// The genitive variant is looked up without falling back to the plain key.
		string input = GetLocalizedL10NInfo(genetive ? (localizationKey + GenetiveLocalizationKeyPostfix) : localizationKey);
        if (string.IsNullOrEmpty(input)) {
            return itemToPluralize.ToString();
        }
        return ControlPluralInOneFewManyOtherFormat(input, withoutDigitalValue, count.ToString());
	}
	
	/// <summary>
	/// Matches fields by member name; an undefined numeric value prints as digits that no field is
	/// named after, so null results.
	/// </summary>
	private static FieldInfo GetResourceTypeEnumFieldInfo(ResourceType item) {
        FieldInfo[] fields = item.GetType().GetFieldsWsa();
        foreach(var mi in fields){
            if (mi.Name == item.ToString()) {
                return mi;
            }
        }
        return null;
    }
	/// <summary>
	/// Same lookup chain as GetPluralOfResorceTypeEnum, applied to CrystalType.
	/// </summary>
	public static string GetPluralOfCrystalTypeEnum(int count, CrystalType itemToPluralize, bool withoutDigitalValue=false, bool genetive=false){
		FieldInfo fi = GetCrystalTypeEnumFieldInfo(itemToPluralize);
        if (fi == null) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        object[] attributes = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attributes == null || attributes.Length == 0) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        string localizationKey = ((LocalizablePluralEnum)attributes[0]).LocalizationKey;
        string input = GetLocalizedL10NInfo(genetive ? (localizationKey + GenetiveLocalizationKeyPostfix) : localizationKey);
        if (string.IsNullOrEmpty(input)) {
            return itemToPluralize.ToString();
        }
        return ControlPluralInOneFewManyOtherFormat(input, withoutDigitalValue, count.ToString());
	}
	private static FieldInfo GetCrystalTypeEnumFieldInfo(CrystalType item) {
        FieldInfo[] fields = item.GetType().GetFieldsWsa();
        foreach(var mi in fields){
            if (mi.Name == item.ToString()) {
                return mi;
            }
        }
        return null;
    }
	/// <summary>
	/// Same chain for TimeMemberType without the genitive or without-digit options, so a
	/// non-negative count is shown with its number in front of the word.
	/// </summary>
	public static string GetPluralOfTimeMemberTypeEnum(int count, TimeMemberType itemToPluralize){
		FieldInfo fi = GetTimeMemberTypeEnumFieldInfo(itemToPluralize);
        if (fi == null) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        object[] attributes = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attributes == null || attributes.Length == 0) { //если Attribute LocalizablePluralEnum не нашелся, возвращаем значение 
            return itemToPluralize.ToString();
        }
        string localizationKey = ((LocalizablePluralEnum)attributes[0]).LocalizationKey;
        string input = GetLocalizedL10NInfo(localizationKey);
        if (string.IsNullOrEmpty(input)) {
            return itemToPluralize.ToString();
        }
        return ControlPluralInOneFewManyOtherFormat(input, false, count.ToString());
	}
	private static FieldInfo GetTimeMemberTypeEnumFieldInfo(TimeMemberType item) {
        FieldInfo[] fields = item.GetType().GetFieldsWsa();
        foreach(var mi in fields){
            if (mi.Name == item.ToString()) {
                return mi;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the cleaned text of key for the current Localization. It returns L10N.Empty when the
    /// key is null or empty, missing from both sources, has no value for the language, cleans to an
    /// empty string, or the lookup throws. With returnGenetiveIfExists the suffixed key is tried
    /// before the plain one.
    /// </summary>
    public static string GetLocalizedL10NInfo(string key, bool returnGenetiveIfExists=false)
	{
		try {
            if (string.IsNullOrEmpty(key)) {
                return L10N.Empty;
            }
            
			//Переменная addGenetive указывает, что перед тем как забираем из словаря значение по ключу key надо добавить genetive постфикс к ключу
			var l10nItem = GetL10NItem(returnGenetiveIfExists ? (key + GenetiveLocalizationKeyPostfix) : key);
			//Если опция returnGenetiveIfExists указывает, что надо сначала попробовать записи в словаре по ключу key + GenetiveLocalizationKeyPostfix, а если такого в словаре нету,
			//то возьми значение по ключу key, поэтому в случае, когда ключ по genetive ключу не нашелся, надо взять по простому ключу(без генетива постфикса)
			if(returnGenetiveIfExists && l10nItem == null){
				l10nItem = GetL10NItem(key);
			}
			
            if (l10nItem == null) {
				//если в l10n нету значения по ключу key, то сначала проверим GlobalConstants.HintsStrings.PreloaderMessages словарь на наличие такого ключа
				var preloaderMessagesKeyVal = GlobalConstants.HintsStrings.GetPreloaderMessages(); 
				//если записи в GlobalConstants.HintsStrings.PreloaderMessages по ключу key существуют, то берем их, если нет, то возвращаем пустую строку.
				if(preloaderMessagesKeyVal != null && preloaderMessagesKeyVal.ContainsKey(key)){
					// Preloader messages are cleaned but skip the RTL brace repair that l10n
					// entries get.
					return Clean(preloaderMessagesKeyVal[key]);
				}	
				return L10N.Empty;
            }
            // An entry that lacks the current language returns Empty even if other languages have
            // text.
            if (l10nItem.ContainsKey(Localization)) {
				var res = Clean(l10nItem[Localization].ToString());
				// The value goes through ToString, so non-string values are accepted; brace repair
				// runs after cleaning.
				return string.IsNullOrEmpty(res) ? L10N.Empty : ControlRtlParmBrackets(res);
            }
            return L10N.Empty;
        } catch (Exception ex) {
            zalleZo.Error(ex);
            return L10N.Empty;
        }
	}

	/// <summary>
	/// Replaces the control character U+0092 with an apostrophe, applies English ordinal suffixes,
	/// and turns the two-character sequence \n into a real newline. Example on an English locale:
	/// "Rank 3~\nTop" becomes "Rank 3rd", a newline and "Top".
	/// </summary>
	private static string Clean(string val) {
        val = ControlEnglishNumbersSuffix((val.Replace('\u0092', '\'')));
        val = val.Replace(@"\n", "\n");
        return val;
    }
    
    /// <summary>
    /// Reads the entry for key from the "l10n" locale section of Config and treats an empty
    /// dictionary like a missing one, so callers need only a null check.
    /// </summary>
    private static Dictionary<string, object> GetL10NItem(string key) {
        Dictionary<string, object> l10NItem = MonoSingleton<Config>.get.Locale<Dictionary<string, object>>("l10n", key);
        if (l10NItem == null || l10NItem.Count == 0) {
            return null;
        }
        return l10NItem;
    }
    
	/// <summary>
	/// Ordinal endings appended by AddEnglishSuffixToNumberedString.
	/// </summary>
	public static class EnglishNumbersSuffixesAtTheEnd {
		public const string st = "st";
		public const string nd = "nd";
		public const string rd = "rd";
		public const string th = "th";
	}

    /// <summary>
    /// In an English locale, rewrites each run of digits followed by ~ into the number plus its
    /// ordinal ending, so "1~ and 22~" becomes "1st and 22nd". It then removes each ~ that follows
    /// a character other than a digit or a closing brace. A ~ right after } is kept so a pass after
    /// string.Format can still suffix the substituted number; a ~ at the very start also stays, as
    /// the lookbehind needs a preceding character.
    /// </summary>
    public static string ControlEnglishNumbersSuffix(string message) {
        if (string.IsNullOrEmpty(Localization) || Localization.ToLower() != "en") {
            return message;
        }
        if(string.IsNullOrEmpty(message) || message.IndexOf('~')==-1){ //оптимизация, если символов ~ нет, то выходим сразу
            return message;
        }
        string newNumberedString;
		Match match;
        const string regexPattern = @"(?<number>(\d+))[~]";

        MatchCollection engNumbersSufixPlaces = Regex.Matches(message, regexPattern);
        // Processed from last to first so earlier match indices stay valid after each replacement
        // changes the length.
        for (int i = engNumbersSufixPlaces.Count - 1; i >= 0; i--) {
            match = engNumbersSufixPlaces[i];
			newNumberedString = AddEnglishSuffixToNumberedString(match.Groups["number"].Value);

            message = message.Remove(match.Index, match.Length);
            message = message.Insert(match.Index, newNumberedString);
		}
        message = Regex.Replace(message, @"(?<=([^\d\}]))([~])", string.Empty);
        return message;
    }

	/// <summary>
	/// Chooses the ending from the last digits: a tens digit of 1 or a final 0 gives th, so "11",
	/// "112" and "40" get th. Otherwise a final 1, 2 or 3 gives st, nd or rd and other digits th,
	/// so "21" becomes "21st" and "103" becomes "103rd".
	/// </summary>
	private static string AddEnglishSuffixToNumberedString(string numberStr) {
		if (string.IsNullOrEmpty(numberStr)) {
			return numberStr;
		}
		char lastDigitChar = numberStr[numberStr.Length - 1];	
		//если число численная последовательность 10..19, то сразу добавляем суффикс "th"
		if (numberStr.Length > 1 && numberStr[numberStr.Length - 2] == '1' || lastDigitChar == '0') {
			numberStr += EnglishNumbersSuffixesAtTheEnd.th;
			return numberStr;
		}
		if (lastDigitChar == '1') {
			numberStr += EnglishNumbersSuffixesAtTheEnd.st;
		} else if (lastDigitChar == '2') {
			numberStr += EnglishNumbersSuffixesAtTheEnd.nd;
		} else if (lastDigitChar == '3') {
			numberStr += EnglishNumbersSuffixesAtTheEnd.rd;
		} else {
			numberStr += EnglishNumbersSuffixesAtTheEnd.th;
		}

		return numberStr;
	}
	
	//Метод выдает локализованное сообщение по ключу <key> с методом String.Format(<key>, parameters)
	public static string GetLocalizedL10NInfoWithParams(string key, params string[] parameters)
	{
        // An empty key yields string.Empty here, not L10N.Empty; a missing translation returns
        // L10N.Empty, and text with no parameters to apply is returned as found.
        if (string.IsNullOrEmpty(key)) {
            return string.Empty;
        }
        string localizedString = GetLocalizedL10NInfo(key);
		if(localizedString == L10N.Empty){
			return L10N.Empty;
		}
		if (parameters == null || parameters.Length == 0) {
			return localizedString;
		}
		// string.Format runs only when the count of {n} placeholders equals the count of
		// parameters; otherwise the text comes back unformatted. Repeated placeholders count
		// separately, so "{0} of {0}" needs two parameters. Plural constructions are not expanded
		// on this path.
		var regex = new Regex(@"\{\d+\}");
        var matches = regex.Matches(localizedString);
        return parameters.Length == matches.Count ? string.Format(localizedString, parameters) : localizedString;
    }

    /// <summary>
    /// Localizes a value if it is a known key and otherwise passes it through, so literal text can
    /// stand where a key is expected. A key whose translation is missing returns the key itself on
    /// stage builds too, since the comparison is with L10N.Empty.
    /// </summary>
    public static string GetLocalizedOrInputValue(string dictionaryValue) { 
        string localizedString = GetLocalizedL10NInfo(dictionaryValue);
        return localizedString != L10N.Empty ? localizedString : dictionaryValue;
    }		
	
	/// <summary>
	/// Localize-or-pass-through, then GetPluralized with the raw parameters.
	/// </summary>
	public static string GetLocalizedOrInputValueWithParams(string dictionaryValue, params string[] parameters) {
		return GetPluralized(GetLocalizedOrInputValue(dictionaryValue), parameters);
    }	
    
	/// <summary>
	/// Localizes each parameter the same way before formatting, and a parameter with no entry is
	/// kept as given. The loop writes into the parameters array itself, so an array the caller
	/// passes explicitly is changed.
	/// </summary>
	public static string GetLocalizedOrInputValueWithLocalizedParams(string dictionaryValue, params string[] parameters) {
        for (int i = 0; i < parameters.Length; i++) {
            parameters[i] = GetLocalizedOrInputValue(parameters[i]);
        }
		return GetPluralized(GetLocalizedOrInputValue(dictionaryValue), parameters);
    }	

	/// <summary>
	/// Методы типа LocalizeMessagesInTypes(params Type[] constantsContainers) проходятся по всем типам constantsContainers и их стороковым константам,
	/// в которых должен быть Attribute типа Localizable и LocalizableAttribute.LocalizationKey из этого аттрибута подставляется в значение этого поля.
	/// Это нужно для того, чтобы для полей, которые являются константами применяя Атрибуты Localizable и LocalizableAttribute указать ключ локализации
	/// к которому надо обращать при локализации, а в самих константах уже прописывать локализованные значения,
	/// при этом само значение как контанты исчезает. 
	/// Обращение идет по типу MyType.MyMessage, т.е. неважно применяем ли мы это наименование как константу, либо как значение в переменную и пополем
	/// и обязательно в типе определенным в параметрах constantsContainers
	/// </summary>
	/// <param name="constantsContainers">Set of types to localize MyConstants</param>
	public static void LocalizeMessagesInTypes(params Type[] constantsContainers) {
		// Calls SetLocalizedValue on every field of each type; fields without the Localizable
		// attribute are skipped there.
		foreach(var t in constantsContainers){
			var fields = t.GetFieldsWsa();
			foreach(FieldInfo fi in fields){
				SetLocalizedValue(fi);
			}
		}
	}
	
	/// <summary>
	/// Устанавливает для поля с типом string с любым модификатором доступа переопределенное значение на основании локализации значения.
	/// Если у поля устанвлен Attribute LocalizableAttribute и Localizable тогда устанавливается для FieldInfo fi
	/// новое значение, взятое из значения LocalizableAttribute.LocalizationKey с помощью метода для получения локализованного значения взятое по ключу
	/// string key - LocalizableAttribute.LocalizationKey
	/// Если локализованное значение по ключу не нашлось, то присваевается пустая строка
	/// </summary>
	/// <param name="fi">Поле, для которого устанавливаем локализованное значение(присваеваем новое строковое значение из локализации)</param>
	private static void SetLocalizedValue(FieldInfo fi) {
        // On stage builds a missing key yields "!!!!", which is not empty, so the field receives
        // that marker rather than string.Empty. Errors are logged and leave the field unchanged.
        try {
            if (!fi.HasAttribute<Localizable>()) {
                return;
            }
            object[] attributes = fi.GetCustomAttributes(typeof(Localizable), false);
            string key = (attributes[0] as Localizable).LocalizationKey;
            if (string.IsNullOrEmpty(key)) {
                return; 
            }
            var resultString = GetLocalizedL10NInfo(key);
            if (string.IsNullOrEmpty(resultString)) {
                // The first SetValue argument is the target instance, which reflection ignores for
                // static fields.
                fi.SetValue(fi, string.Empty);
				return;
            }
			resultString = Regex.Replace(resultString, @"[\\]n", "\n");
            fi.SetValue(fi, resultString);
        } catch (Exception ex) {
            zalleZo.Error(ex);
        }
	}

    /// <summary>
    /// Применяя атрибуты Localizable и LocalizableAttribute типов полей типа string в типе constantsContainer создает словарь ключей 
    /// в качестве ключей поля с аттрибутами и локализованных значений по ключам в качетсве значений.
    /// </summary>
    /// <param name="constantsContainer">тип содержащий константы для локализации</param>
    /// <returns>словарь для пар ключей и значений равных локализованным значениям по локализованным ключам полей</returns>
    public static Dictionary<string, string> LocalizeMessagesInLocalizeCodesDictionary(Type constantsContainer) {
        // Builds a map from each Localizable field's current value to its localized text. A field
        // whose value repeats an earlier one is skipped, so the first wins. When the attribute's
        // key is empty, or the lookup returns an empty string, the key itself is stored as the
        // value.
        var keyValuesOfLocalizeCodes = new Dictionary<string, string>();
        object[] attributes;
        var fields = constantsContainer.GetFieldsWsa();
        foreach (var fi in fields) {
            if (!fi.HasAttribute<Localizable>()) {
                continue;
            }
			// GetValue(null) reads a static field; its value becomes the dictionary key, so a null
			// field value throws here, and with no catch in this method the exception reaches the
			// caller.
			var fieldKey = fi.GetValue(null).ToString();
			//если словарь уже содержит такой ключ то такие дублирующие поля пропускаются
			if (keyValuesOfLocalizeCodes.ContainsKey(fieldKey)) {
				continue;
			}
            attributes = fi.GetCustomAttributes(typeof(Localizable), false);
            if (attributes == null || attributes.Length == 0) {
                continue;
            }
			
			//в качестве значения локализации локализованное значение по ключу
			//в качестве ключа присвоение значения константы через имя поля 
            string localizationKey = (attributes[0] as Localizable).LocalizationKey;
            if (string.IsNullOrEmpty(localizationKey)) {
                keyValuesOfLocalizeCodes.Add(fieldKey, localizationKey); 
				continue;
            }
			
            // On stage builds a miss returns "!!!!", which is stored as the value instead of the
            // key.
            var localStr = GetLocalizedL10NInfo(localizationKey);
            if (string.IsNullOrEmpty(localStr)) {
                keyValuesOfLocalizeCodes.Add(fieldKey, localizationKey);
				continue;
            }
			
            localStr = Regex.Replace(localStr, @"[\\]n", "\n");
            keyValuesOfLocalizeCodes.Add(fieldKey, localStr); 

        }
        return keyValuesOfLocalizeCodes;
    }
    //Применяя атрибуты LocalizationCodePref типов полей типа string в типе localizationCodesContainer создает словарь ключей 
    //в качестве ключей поля с аттрибутами и локализованных значений по ключам в качетсве значений.
    public static Dictionary<string, string> LocalizeEnumValuesInLocalizeCodesDictionary(Type localizationCodesContainer) {
        // For each static Dictionary<string, string> field carrying LocalizationCodePref, refills
        // it with that attribute's enum members. Each member name maps to the translation of the
        // prefix plus that name, or to the name itself when the lookup returns an empty string.
        // The returned dictionary is the one filled for the last matching field, or a new empty
        // one if none matched.
        var keyValuesOfLocalizeCodes = new Dictionary<string, string>();
        object[] attributes;
        var fields = localizationCodesContainer.GetFieldsWsa();
        string localStr, localizationKey;
        FieldInfo[] enumTypeFields;
		LocalizationCodePref preffix;
		Type enumTypeToLocalize = null;
		string preffixStr = string.Empty;
        foreach (var fi in fields) {
			//получение типа полей константного класса
            if (fi.FieldType != typeof(Dictionary<string, string>)) {
                continue;
            }

            attributes = fi.GetCustomAttributes(typeof(LocalizationCodePref), false);
            if (attributes == null || attributes.Length == 0) {
                continue;
            }
			
			preffix = (attributes[0] as LocalizationCodePref);
			enumTypeToLocalize = preffix.EnumTypeToLocalize;
			preffixStr = preffix.CodePref;
			
			//создается словарь с возможностью пополнения его локализованными значениями
			keyValuesOfLocalizeCodes = (fi.GetValue(null) as Dictionary<string, string>);
			// An existing dictionary is cleared and refilled in place, so code holding the same
			// reference sees the new texts.
			if (keyValuesOfLocalizeCodes == null) {
				keyValuesOfLocalizeCodes = new Dictionary<string, string>();
			} else {
				keyValuesOfLocalizeCodes.Clear();
			}
			//пробегаем типу по  EnumTypeToLocalize во всех его полям, находим значения типов полей, которые совпадают
			//с типом атрибута EnumTypeToLocalize
			enumTypeFields = enumTypeToLocalize.GetFieldsWsa();
			foreach (var mi in enumTypeFields) {
				// An enum's fields include the instance field holding the underlying value;
				// checking FieldType keeps only the named members, whose type is the enum itself.
				if (mi.FieldType != enumTypeToLocalize) {
	                continue;
	            }
				
				//в качестве значения локализации локализованное значение по ключу
				//в качестве ключа присвоение значения константы через имя поля 
				localizationKey = preffixStr + mi.Name;
	            // The key is the attribute's prefix immediately followed by the member name, with
	            // no separator added.
	            localStr = GetLocalizedL10NInfo(localizationKey);
				if (!keyValuesOfLocalizeCodes.ContainsKey(mi.Name)) {
					keyValuesOfLocalizeCodes.Add(mi.Name, string.IsNullOrEmpty(localStr) ? mi.Name : localStr);
				}
			}
        }
        return keyValuesOfLocalizeCodes;
    }


    /// <summary>
    /// Tries keyPref plus classId first, then keyPref plus code, returning the first translation
    /// found, else L10N.Empty. An empty classId goes straight to code.
    /// </summary>
    public static string GetLocalizedL10NInfoClassIdOrCode(string classId, string code, string keyPref = "") {
        try {
            string localizedString = string.Empty;
            if (!string.IsNullOrEmpty(classId)) {
                localizedString = GetLocalizedL10NInfo(keyPref + classId);
                if (localizedString != L10N.Empty) {
                    return localizedString.Replace('\u0092', '\'');
                }
            }
            if (string.IsNullOrEmpty(code)) {
                return L10N.Empty;
            }
            localizedString = GetLocalizedL10NInfo(keyPref + code);
            if (localizedString != L10N.Empty) {
                return localizedString.Replace('\u0092', '\'');
            }
            return L10N.Empty;
        } catch (Exception ex) {
            zalleZo.Error(ex);
            return L10N.Empty;
        }
	}
	
	/// <summary>
	/// Turns every argument into a string with ToString and hands them to
	/// GetLocalizedOrInputValueWithParams, so input may be a key or literal text and may hold
	/// plural constructions. A null args array counts as no arguments.
	/// </summary>
	public static string Format(string input, params object[] args)
	{
        List<string> list = new List<string>();
        if(args != null){ 
            foreach (var param in args) {
                list.Add(param.ToString());
            } 
        }
        string str = L10N.GetLocalizedOrInputValueWithParams(input, list.ToArray());
		return str;
	}

	/// <summary>
	/// Repairs mirrored single-digit placeholders only when Config is instantiated and reports an
	/// RTL locale; otherwise the text is returned unchanged.
	/// </summary>
	private static string ControlRtlParmBrackets(string input){
        if(string.IsNullOrEmpty(input)){
            return input;
        }
		if(MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.get.IsRtlLocale){
			input = Regex.Replace(input, FormatRtlBracketsRegexMask, FormatRtlBracketsRegexReplacement);
		} 
		return input;
	}

	/// <summary>
	/// Reads a prebuilt map keyed by enum member name, the key form
	/// LocalizeEnumValuesInLocalizeCodesDictionary writes, and falls back to the member name when
	/// the map is null or lacks it. The methods below follow the same pattern with their own maps.
	/// </summary>
	public static string GetLocalizedEnumTypeValueResourceType(ResourceType value) {
		if (GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes[value.ToString()];
	}

	public static string GetLocalizedEnumTypeValueMapObjectType(MapObjectType value) {
		if (GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes[value.ToString()];
	}

	public static string GetLocalizedEnumTypeValueSquadType(SquadType value) {
		if (GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes[value.ToString()];
	}

	public static string GetLocalizedEnumTypeValueSquadMemberRole(SquadMemberRole value) {
		if (GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes[value.ToString()];
	}

	public static string GetLocalizedEnumTypeValueShopCategory(ShopCategory value) {
		if (GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes[value.ToString()];
	}

	/// <summary>
	/// String overload of the ShopCategory lookup: the value itself serves as key and as fallback.
	/// </summary>
	public static string GetLocalizedEnumTypeValueShopCategory(string value) {
		if (GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes == null) {
			return value;
		}
		if (!GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes.ContainsKey(value)) {
			return value;
		}
		return GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes[value];
	}

	public static string GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult value) {
		if (GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes == null) {
			return value.ToString();
		}
		if (!GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes.ContainsKey(value.ToString())) {
			return value.ToString();
		}
		return GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes[value.ToString()];
	}

	/// <summary>
	/// Turns a server error dictionary into display text. The "code" entry selects a dedicated
	/// formatter for the listed codes, and other codes are looked up directly in
	/// ActionsErrorsCodes.LocalizationCodes. A null item, a missing or unknown code, or an
	/// exception from a formatter all give null.
	/// </summary>
	public static string FormatActionErrorMessage(Dictionary<string, object> item) {
        try {
            if (item == null) {
                return null;
            }
            if (!item.ContainsKey("code")) {
                return null;
            }
            // Codes are compared exactly, so any difference in case or spacing falls through to
            // the generic lookup.
            string code = item["code"].ToString();
            if (code == "insufficient_resource") {
                return FormatInsufficientResourceMessage(item);
            } else if (code == "limit has been reached" || code == "storage or collector limit reached") {
                return FormatLimitHasBeenReachedMessage(item);
            } else if (code == "too_early_to_finish") {
                return FormatTooEarlyToFinishMessage(item);
            } else if (code == "nodata") {
                return FormatNoDataMessage(item);
            } else if (code == "wrong format") {
                return FormatWrongFormatMessage(item);
            } else if (code == "command_unlike") {
                return FormatCommandUnlikeMessage(item);
            } else if (code == "command center upgrade level mismatch") {
                return FormatCommandCenterUpgradeLevelMismatchMessage(item);
            } else if (code == "building is not available on this level") {
                return FormatUserLevelMismatchMessage(item);
            } else if (code == "no asteroids") {
				return FormatNoAsteroids(item);
			}
            if (GlobalConstants.ActionsErrorsCodes.LocalizationCodes.ContainsKey(code)) {
                return GlobalConstants.ActionsErrorsCodes.LocalizationCodes[code];
            }

            return null;
        } catch (Exception ex) {
            zalleZo.Error(ex);
            return null;
        }
	}

    /// <summary>
    /// Uses "name", "required" and "have". A ResourceType name picks a per-type template filled
    /// with have and required, and ResourceType members not listed give null. A CrystalType name
    /// uses a shared template whose first argument is the pluralized crystal phrase for have. Any
    /// other name uses the generic template with name, have and required.
    /// </summary>
    private static string FormatInsufficientResourceMessage(Dictionary<string, object> item) {
        string resName = item.GetValueOrDefault("name", string.Empty).ToString();

        string required = TextHelper.ToDigitNumber(item.GetValueOrDefault("required", "0").ToString());

        // have must parse as an int; otherwise int.Parse throws and FormatActionErrorMessage
        // returns null.
        int have = int.Parse(item.GetValueOrDefault("have", "0").ToString());
        string strHave = TextHelper.ToDigitNumber(have);

        // Enum.IsDefined with a string compares member names case-sensitively.
        if (Enum.IsDefined(typeof(ResourceType), resName)) {
            var resourceType = (ResourceType)Enum.Parse(typeof(ResourceType), resName);
            switch (resourceType) {
                case ResourceType.builders:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_builders", string.Empty), strHave, required);
                case ResourceType.uranium:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_uranium", string.Empty), strHave, required);
                case ResourceType.minerals:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_minerals", string.Empty), strHave, required);
                case ResourceType.gold_ore:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_gold_ore", string.Empty), strHave, required);
                case ResourceType.spice:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_spice", string.Empty), strHave, required);
                case ResourceType.currency:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_currency", string.Empty), strHave, required);
                default:
                    return null;
            }
        } else if (Enum.IsDefined(typeof(CrystalType), resName)) {
            var crystalType = (CrystalType)Enum.Parse(typeof(CrystalType), resName);
			// have is passed as a number here, so the crystal phrase carries both the count and
			// the plural word.
			return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("err_aec_insufficient_resource_format", string.Empty), L10N.GetPluralOfCrystalTypeEnum(have, crystalType), required);
		}
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource", string.Empty), resName, strHave, required);
    }

	/// <summary>
	/// Reads "res" as a ResourceType name; a name that is no member makes Enum.Parse throw, so the
	/// caller returns null. For the three resources below, the message key depends on whether
	/// LibModel reports no buildings for the id passed; other resources get the generic key.
	/// </summary>
	private static string FormatLimitHasBeenReachedMessage(Dictionary<string, object> item) {
        string resource = item.GetValueOrDefault("res", ResourceType.none).ToString();
        ResourceType resType = ResourceType.none;
        if (!string.IsNullOrEmpty(resource)) {
            resType = (ResourceType)Enum.Parse(typeof(ResourceType), resource);
        }
		if(resType == ResourceType.uranium) {
			string code = ClassSingleton<LibModel>.get.GetBuildingsCount(30200.ToString()) <= 0 ? "Build uranium collector!" : "Upgrade collectors to increase maximum capacity of uraniums";
			return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
		}
		if(resType == ResourceType.minerals) {
			string code = ClassSingleton<LibModel>.get.GetBuildingsCount(30400.ToString()) <= 0 ? "Build mineral storage!" : "Upgrade storages to increase maximum capacity of minerals";
			return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
		}
		if(resType == ResourceType.gold_ore) {
			string code = ClassSingleton<LibModel>.get.GetBuildingsCount(30600.ToString()) <= 0 ? "Build gold ore storage!" : "Upgrade storages to increase maximum capacity of gold ore";
			return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
		}
		return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("limit_has_been_reached_no_format", string.Empty);
	}

    /// <summary>
    /// Fills a template with the localized shop item name as {0} and the resource name as {1}, then
    /// passes the result through GetPluralized with no parameters, so any plural construction left
    /// resolves to its one form. The item keys use the same ids given to GetBuildingsCount above;
    /// resources other than these three give an empty string.
    /// </summary>
    public static string FormatBuildMoreStoragesMessage(Dictionary<string, object> item) {
        string resource = item.GetValueOrDefault("res", ResourceType.none).ToString();
        if (resource == ResourceType.uranium.ToString()) {
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30200"), resource));
        } else if (resource == ResourceType.minerals.ToString()) {
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30400"), resource));
        } else if (resource == ResourceType.gold_ore.ToString()) {
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30600"), resource));
        }
        return string.Empty;
    }

    /// <summary>
    /// Both numbers go through TextHelper.ToDigitNumber before filling {0} and {1}.
    /// </summary>
    private static string FormatTooEarlyToFinishMessage(Dictionary<string, object> item) {
        string expected = TextHelper.ToDigitNumber(item.GetValueOrDefault("expected", "0").ToString());
        string now = TextHelper.ToDigitNumber(item.GetValueOrDefault("now", "0").ToString());
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("too_early_to_finish", string.Empty), expected, now);
    }

    private static string FormatNoDataMessage(Dictionary<string, object> item) {
        string key = item.GetValueOrDefault("key", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("nodata", string.Empty), key);
    }

    private static string FormatWrongFormatMessage(Dictionary<string, object> item) {
        string expected = item.GetValueOrDefault("expected", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("wrong format", string.Empty), expected);
    }

    private static string FormatCommandUnlikeMessage(Dictionary<string, object> item) {
        string key = item.GetValueOrDefault("key", string.Empty).ToString();
        string value = item.GetValueOrDefault("value", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("command_unlike", string.Empty), key, value);
    }

    private static string FormatCommandCenterUpgradeLevelMismatchMessage(Dictionary<string, object> item) {
        string expected = TextHelper.ToDigitNumber(item.GetValueOrDefault("expected", "0").ToString());
        string actual = TextHelper.ToDigitNumber(item.GetValueOrDefault("actual", "0").ToString());
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("command center upgrade level mismatch", string.Empty), expected, actual);
    }
	
    private static string FormatUserLevelMismatchMessage(Dictionary<string, object> item) {
        string expected = TextHelper.ToDigitNumber(item.GetValueOrDefault("expected", "0").ToString());
        string actual = TextHelper.ToDigitNumber(item.GetValueOrDefault("actual", "0").ToString());
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("building is not available on this level", string.Empty), expected, actual);
    }	

    /// <summary>
    /// The asteroid_res value is inserted as its raw string, not localized.
    /// </summary>
    private static string FormatNoAsteroids(Dictionary<string, object> item) {
        string resource = item.GetValueOrDefault("asteroid_res", ResourceType.none).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("no asteroids", string.Empty), resource);
    }

	/// <summary>
	/// Chooses arguments by which fields are present: expected and actual fill {0} and {1};
	/// otherwise name, have and required fill {0} to {2}; without name, have and required fill {0}
	/// and {1}; anything else returns the template as is. A code with no template returns
	/// string.Empty before any field is read.
	/// </summary>
	private static string FormatMessage(Dictionary<string, object> item, string code) {
		string expected = null;
		string actual = null;
		string locCode = GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
		if (string.IsNullOrEmpty(locCode)) {
			return string.Empty;
		}
		if (item.ContainsKey("expected")) {
			expected = TextHelper.ToDigitNumber(item.GetValueOrDefault("expected", "0").ToString());
		}
		if (item.ContainsKey("actual")) {
			actual = TextHelper.ToDigitNumber(item.GetValueOrDefault("actual", "0").ToString());
		}
		if (expected != null && actual != null) {
			return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), expected, actual);
		}
		string name = null;
		string required = null;
		string have = null;
		if (item.ContainsKey("name")) {
			name = item.GetValueOrDefault("name", string.Empty).ToString();
		}
		if (item.ContainsKey("required")) {
			required = TextHelper.ToDigitNumber(item.GetValueOrDefault("required", "0").ToString());
		}
		if (item.ContainsKey("have")) {
			have = TextHelper.ToDigitNumber(item.GetValueOrDefault("have", "0").ToString());
		}
		if (name != null && required != null && have != null) {
			return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), name, have, required);
		}
		if (name == null && required != null && have != null) {
			return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), have, required);
		}
		return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
    }

}
