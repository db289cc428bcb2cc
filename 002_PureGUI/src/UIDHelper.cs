/*
 * Collects device identifiers into static properties and picks one of them as the device ID.
 * initialize fills ODIN, VENDOR_ID, IDFA and ANDROID_ADV_ID, skipping empty values and values
 * equal to the IOS7_ODIN or IOS_FAKE_IDFA constants. ODIN2 then returns the first set value in a
 * platform order, falling back to SystemInfo.deviceUniqueIdentifier.
 */
using System;

using UnityEngine;

public class UIDHelper : MonoSingleton<UIDHelper>
{
  public static readonly string IOS7_ODIN = "2f5672cb76691b989bbd2022a5349939a2d7b952";
  public static readonly string IOS_FAKE_IDFA = "00000000-0000-0000-0000-000000000000";

  public static string ODIN { get; private set; }
  public static string IDFA { get; private set; }
  public static string VENDOR_ID { get; private set; }
  public static string ANDROID_ADV_ID { get; private set; }

  /// <summary>
  /// On iPhone the order is VENDOR_ID, ODIN, device ID; elsewhere ODIN, device ID. Before
  /// initialize runs, both properties are unset, so the device ID is returned.
  /// </summary>
  public string ODIN2()
  {
    switch (Application.platform)
    {
      case RuntimePlatform.IPhonePlayer:
      {
        if (!string.IsNullOrEmpty(VENDOR_ID))
        {
          return VENDOR_ID;
        }
        if (!string.IsNullOrEmpty(ODIN))
        {
          return ODIN;
        }
        return SystemInfo.deviceUniqueIdentifier;
      }

      default:
      {
        if (!string.IsNullOrEmpty(ODIN))
        {
          return ODIN;
        }
        return SystemInfo.deviceUniqueIdentifier;
      }
    }
  }

  public void initialize()
  {
    string odin = getOdin();
    // getVendorID and getIDFA return the current property values, so these checks only re-log what
    // is already stored.
    string vendor_id= getVendorID();
    string idfa = getIDFA();
    string advertisingIDAndroid = GA.SettingsGA.GetAdvertisingIDAndroid();

    if (!string.IsNullOrEmpty(odin) && odin != IOS7_ODIN)
    {
      ODIN = odin;
      zalleZo.Debug(this, "Got ODIN: " + ODIN);
    }

    if (!string.IsNullOrEmpty(vendor_id))
    {
      VENDOR_ID = vendor_id;
      zalleZo.Debug(this, "Got VendorID: " + VENDOR_ID);
    }

    if (!string.IsNullOrEmpty(idfa))
    {
      // A value equal to IOS_FAKE_IDFA is logged and discarded, leaving IDFA unchanged.
      if (idfa != IOS_FAKE_IDFA)
      {
        IDFA = idfa;
        zalleZo.Debug(this, "Got IDFA: " + IDFA);
      }
      else
      {
        zalleZo.Debug(this, "Got FAKE IDFA. Ignoring");
      }
    }

    if (!string.IsNullOrEmpty(advertisingIDAndroid))
    {
      ANDROID_ADV_ID = advertisingIDAndroid;
      zalleZo.Debug(this, "Got android_adv_id: " + ANDROID_ADV_ID);
    }
  }

  private string getOdin()
  {
    // Queries the native fxSupport instance only on Android and only while ODIN is empty; its
    // answer is cached in ODIN directly.
    if (string.IsNullOrEmpty(ODIN))
    {
      switch (Application.platform)
      {
        case RuntimePlatform.Android:
        {
          using (var klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
          {
            if (klass != null)
            {
              using (var instance = klass.CallStatic<AndroidJavaObject>("instance"))
              {
                if (instance != null)
                {
                  ODIN = instance.Call<string>("getOdin");
                }
                else
                {
                  zalleZo.Error(new Exception("instance is null!"));
                }
              }
            }
            else
            {
              zalleZo.Error(new Exception("klass is null!"));
            }
          }
        }
          break;
      }
    }

    return ODIN;
  }

  private string getIDFA()
  {
    return IDFA;
  }

  private string getVendorID()
  {
    return VENDOR_ID;
  }
}
