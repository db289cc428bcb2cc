/*
 * Turns incoming app URLs and web query strings into settings and deferred actions. update and
 * OnQueryString parse a URL into a query map; GetURLParams converts its "data" value from
 * URL-friendly Base64, decrypts it through ProtocolCipher and deserializes it into URLParams.
 * processParams then applies the flags and schedules a ProcessUrlAction that waits for config and
 * world loading. GetUrl fetches and caches the last URI from the native Android activity,
 * generateReplayUrl encodes in the opposite direction, and checkServer restarts the app when the
 * URL names another server or admin uid.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

using Pathfinding.Serialization.JsonFx;


public class URLSchemeManager : MonoSingleton<URLSchemeManager>
{
  public class URLParamsFlags
  {
    public bool dip;
    public bool stage_pay;
    public bool mem_in_logs;
    public bool all_logs_to_console;
    public bool benchmark;
    public bool unitsBenchmark;

    public override string ToString()
    {
      return string.Format("[URLSchemeManager dip={0}, stage_pay={1}]", dip, stage_pay);
    }
  }

  public class URLParams
  {
    public string server;
    public string admin_uid;
    public URLParamsFlags flags;
    public string replay_ident;

    public override string ToString()
    {
      return string.Format("[URLParams server={0}, admin_uid={1}, flags={2}, replay_ident={3}]", server, admin_uid, flags, replay_ident);
    }
  }

  public class ReplayIdentReq
  {
    public string replay_ident;
  }

  public static readonly string APP_URL_SCHEME = "galaxycontrol";

  public static string WsaStartUrl = string.Empty;

  public bool RealPaymentsOnStage;
  public string WebJSAssetsVersion;
  public bool WebParamsParsed;
  public bool BENCHMARK;
  public bool UNITS_BENCHMARK;

  /// <summary>
  /// The last URL accepted by update; the same URL arriving again is ignored.
  /// </summary>
  private string previous_url = string.Empty;
  /// <summary>
  /// At most one pending URL action; a newer URL kills the older job.
  /// </summary>
  private Job tryRunActionJob;
  private string cachedUrl = string.Empty;

  void OnQueryString(string value)
  {
    zalleZo.Internal(this, "Processing query string: " + value);
    // The raw value serves as the url argument, which processQuery only checks for emptiness
    // before handing it on to ProcessUrlAction.
    processQuery(value, WebUtils.parse_query(value));
    WebParamsParsed = true;
  }

  public void tryParseWebData()
  {
  }

  public void applyParsedWebData()
  {
  }

  private Dictionary<string, string> ParseURL(string url)
  {
    Dictionary<string, string> query = new Dictionary<string, string>();
    // Returns an empty map for an empty URL, a parse failure, or a URI with neither a query nor an
    // fb-scheme target_url fragment.
    if (!string.IsNullOrEmpty(url))
    {
      try
      {
        Uri uri = new Uri(url);
        if(!string.IsNullOrEmpty(uri.Query))
        {
          query = WebUtils.parse_query(uri.Query);

        }
        else if((uri.Scheme.StartsWith("fb")) && (uri.Fragment.Contains("target_url=")))
        {
          // The greedy .+ takes the rest of the fragment; it is unescaped and parsed as a full
          // URI, and only that URI's query is used.
          Match match = Regex.Match(uri.Fragment, @"target_url=(?<url>.+)");
          if(match.Success)
          {
            Uri externalURI = new Uri(WWW.UnEscapeURL(match.Groups["url"].Value));
            query = WebUtils.parse_query(externalURI.Query);            
          }
        }
      }
      catch (Exception e)
      {
        zalleZo.Error(this, "Url parsing error: " + e.ToString());
      }
    }

    return query;
  }

  public void update(string url)
  {
    // Cleared first, so the next GetUrl asks the native side again even when this URL is then
    // skipped.
    cachedUrl = string.Empty;

    if (string.IsNullOrEmpty(url) || url == previous_url)
    {
      return;
    }

    previous_url = url;
    Dictionary<string, string> query = ParseURL(url);
    if (query.Count == 0)
    {
      query = WebUtils.parseURL(url);
    }

    // Reset for every new URL, even one whose data later fails to decode.
    ClassSingleton<LibModel>.get.ReplayIdent = string.Empty;

    processQuery(url, query);
  }

  /// <summary>
  /// cb reports success only when data is non-empty, decodes from Base64, decrypts and
  /// deserializes; each failure seen here calls cb with false, the raw data and null.
  /// </summary>
  private void GetURLParams(Dictionary<string, string> query, Action<bool, string, URLParams> cb)
  {
    zalleZo.Debug(this, "Processing query: " + LogUtils.ToPrettyString(query));
    String data = DictionaryUtils.GetValueOrDefault(query, "data", string.Empty);

    if (!string.IsNullOrEmpty(data))
    {
      MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate()
      {
        // URL-friendly Base64 is mapped back to standard Base64 first; a null from
        // ConvertFromBase64Safely is treated as invalid data.
        byte[] base64 = CryptoUtils.ConvertFromBase64Safely(CryptoUtils.ConvertBase64FromUrlFriendly(data));

        if (base64 != null)
        {
          MonoSingleton<ProtocolCipher>.get.Decrypt(base64, jsonString =>
          {
            zalleZo.Debug(this, "Got json: " + jsonString);
            URLParams params_;

            try
            {
              params_ = JsonReader.Deserialize<URLParams>(jsonString);
            }
            catch (Exception ex)
            {
              zalleZo.Debug(this, "URL var inside is invalid!\nReason: " + ex.Message);

              cb(false, data, null);

              return;
            }

            cb(true, data, params_);
          });
        }
        else
        {
          cb(false, data, null);          

          zalleZo.Debug(this, "URL var is invalid");
        }
      });
    }
    else
    {
      cb(false, data, null);

      zalleZo.Debug(this, "URL is invalid");
    }
  }

  private void processQuery(string url, Dictionary<string, string> query)
  {
    if (string.IsNullOrEmpty(url))
    {
      zalleZo.Debug(this, "URL empty");
      return;
    }

    if (query.Count == 0)
    {
      zalleZo.Debug(this, "Query did't parsed");
      return;
    }

    GetURLParams(query, (bool success, string original_data, URLParams url_params) =>
    {
      if (success)
      {
        processParams(url, original_data, url_params);
      }
    });

    // Applied whether or not data decodes, and without waiting for the callback above.
    string js_assets = DictionaryUtils.GetValueOrDefault(query, "js_assets", string.Empty);

    if (!string.IsNullOrEmpty(js_assets))
    {
      zalleZo.Debug(this, "Set js assets_version to " + js_assets);

      WebJSAssetsVersion = js_assets;
    }
  }

  private void processParams(string url, string original_data, URLParams url_params)
  {
    if (url_params == null)
    {
      zalleZo.Debug(this, "Can't process null params");
      return;
    }

    zalleZo.Debug(this, "Processing query params: " + url_params.ToString());

    if (url_params.flags != null)
    {
      zalleZo.Debug(this, "URLScheme flags: " + url_params.flags);
      processFlags(url_params.flags);
    }

    // Flags take effect at once, but only the latest URL's action runs once the game is ready.
    if (tryRunActionJob != null)
    {
      tryRunActionJob.kill();
    }
    tryRunActionJob = Job.make(tryRunAction(url, original_data));
  }

  private System.Collections.IEnumerator tryRunAction(string url, string original_data)
  {
    // Polls once per frame until Config exists and is loaded and LibModel reports OurWorldLoaded.
    while (!MonoSingleton<Config>.isInstantinated || !MonoSingleton<Config>.get.ConfigLoaded || !ClassSingleton<LibModel>.get.OurWorldLoaded())
    {
      yield return null;
    }
    ProcessUrlAction action = new ProcessUrlAction(url, original_data);
    action.Execute(false, true, true, true);

    ClassSingleton<LibProcessor>.get.ProcessRequests(true);
  }

  /// <summary>
  /// Flags only switch features on, except UNITS_BENCHMARK, which is copied as is; e.g. a later URL
  /// with unitsBenchmark false turns it off while BENCHMARK stays on.
  /// </summary>
  public void processFlags(URLParamsFlags flags)
  {
    if (flags.dip)
    {
      zalleZo.Debug(this, "Enabling debug panel");
      MonoSingleton<DebugInfo>.get.Init();
    }

    if (flags.stage_pay)
    {
      zalleZo.Debug(this, "Enabling real payments on stage");
      RealPaymentsOnStage = true;
    }

    if (flags.mem_in_logs)
    {
      zalleZo.Debug(this, "Enabling memory in log");
      zalleZoProvider.SHOW_MEMORY_USAGE = true;
    }

    if (flags.all_logs_to_console)
    {
      zalleZo.Debug(this, "Enabling all logs to console");
      zalleZo.addConsoleLoggers();
    }

    UNITS_BENCHMARK = flags.unitsBenchmark;
    if (flags.benchmark)
    {
      zalleZo.Debug(this, "Enabling benchmark mode");
      BENCHMARK = true;
      MonoSingleton<App>.get.StartBenchmark(true);
    }
  }

  public void generateReplayUrl(string replay_ident, Action<string> cb)
  {
    // An empty or null ident is sent as "unknown".
    if (string.IsNullOrEmpty(replay_ident))
    {
      replay_ident = "unknown";
    }

    ReplayIdentReq req = new ReplayIdentReq();
    req.replay_ident = replay_ident;
    string json = JsonWriter.Serialize(req);

    MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate()
    {
      MonoSingleton<ProtocolCipher>.get.Encrypt(json, ciphertext =>
      {
        // Result is serverUrl + "/go?" + URL-friendly Base64 of the encrypted JSON {replay_ident},
        // the mirror of the decoding in GetURLParams.
        cb(MonoSingleton<App>.get.serverUrl + "/go?" + CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));
      });
    });
  }

  void OnApplicationPause(bool pause)
  {
    zalleZo.Debug(this, string.Format("OnApplicationPause: {0}", pause));

    // Only on resume (pause false) is a saved native URL looked up and applied.
    if (!pause)
    {
      checkSavedInNativeUrl();
    }
    zalleZo.Debug(this, string.Format("OnApplicationPause done here: {0}", pause));
  }

  public void checkSavedInNativeUrl()
  {
    string url = GetUrl();

    if (!string.IsNullOrEmpty(url))
    {
      update(url);
    }
    else
    {
      zalleZo.Warn(this, "Url is empty");
    }   
  }

  /// <summary>
  /// The coroutine ends once GetURLParams calls back; the flag is cleared before any other check,
  /// so a failed decode also ends the wait.
  /// </summary>
  public System.Collections.IEnumerator checkServer(Action need_resync)
  {
    zalleZo.Debug(this, "Check server");
    string url = GetUrl();
    Dictionary<string, string> query = ParseURL(url);

    bool checking = true;

    GetURLParams(query, (bool success, string data, URLParams url_params) =>
    {
      checking = false;

      bool restart = false;

      if (!success)
      {
        return;
      }

      // A non-empty admin_uid that differs from the current uniqueIdentifier becomes admin_id and
      // forces a restart.
      if (!string.IsNullOrEmpty(url_params.admin_uid))
      {
        if (MonoSingleton<UserInfo>.get.uniqueIdentifier != url_params.admin_uid)
        {
          restart = true;

          zalleZo.Debug(this, "URLScheme uid: " + url_params.admin_uid);
          MonoSingleton<UserInfo>.get.admin_id = url_params.admin_uid;
        }
      }
      if (!string.IsNullOrEmpty(url_params.server))
      {
        // Compared after unescaping; a new server resets Config's loaded flags before it is
        // stored.
        if (WWW.UnEscapeURL(url_params.server) != App.customServerUrlFromURLSCHEME)
        {
          MonoSingleton<Config>.get.ResetLoadedFlags();
          App.customServerUrlFromURLSCHEME = WWW.UnEscapeURL(url_params.server);

          zalleZo.Debug(this, "URLScheme server: " + App.customServerUrlFromURLSCHEME);
          restart = true;
        }
      }

      if (restart)
      {
        DeviceFeatures.resetDeviceStatReceived();

        MonoSingleton<App>.get.StopConfigJobs();
        MonoSingleton<App>.get.RestartApp(true);

        // Runs only after RestartApp returns, and only when the uid or the server changed.
        need_resync();
      }
    });

    while (checking)
    {
      yield return null;
    }
  }

  public string GetUrl()
  {
    zalleZo.Info(this, "Checking saved url");

    string url = string.Empty;

    if (!string.IsNullOrEmpty(cachedUrl))
    {
      zalleZo.Debug(this, "Return cached url: " + cachedUrl);
      return cachedUrl;
    }
    
    // Non-Android platforms get an empty string, and nothing is cached.
    if (Application.platform != RuntimePlatform.Android)
    {
      return url;
    }

    try
    {
      using (var klass = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
      {
        if (klass != null)
        {
          // An exception here is reported and leaves url empty.
          url = klass.CallStatic<string>("getLastUriAndClean");
        }
        else
        {
          zalleZo.Error(new Exception("klass is null!"));
        }
      }
    }
    catch (Exception ex)
    {
      zalleZo.Error(ex);
    }

    zalleZo.Debug(this, "Return url: " + url);

    // An empty result is stored too, but the emptiness check above makes the next call query
    // again.
    cachedUrl = url;

    return url;
  }
}
