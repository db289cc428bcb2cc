/*
 * Returns Unity's system language name, or, when Unity reports Unknown, the language code of the
 * default Java Locale, falling back to "Unknown" if that Java call fails.
 */
using System;
using UnityEngine;

public static class SystemLanguageHelper
{
  public static string CurrentLanguage()
  {
    var result = Application.systemLanguage;

    if (result == SystemLanguage.Unknown)
    {
      return SystemDefinedLanguage();
    }
    else
    {
      return result.ToString();
    }
  }

  public static string SystemDefinedLanguage()
  {
    var result = SystemLanguage.Unknown.ToString();

    try
    {
      var klass = new AndroidJavaClass("java.util.Locale");
      var defaultInst = klass.CallStatic<AndroidJavaObject>("getDefault");
      var language = defaultInst.Call<string>("getLanguage");
      
      return language;
    }
    catch (Exception e)
    {
      zalleZo.Error(e);
    }

    // Reached only when the Java call threw, so result still holds "Unknown".
    zalleZo.Warn("SystemLanguage", "System returned language: "+result);

    return result;
  }
}
