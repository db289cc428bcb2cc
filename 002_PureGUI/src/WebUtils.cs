/*
 * Helpers for query strings and external images. parseSrcValue and parseURL take the part after
 * '?' and hand it to parse_query, and toQueryString builds a query string from a dictionary.
 * fetchImageAtUrl is a coroutine that checks the URL with check_supported_external_image,
 * downloads it, and passes a texture or null to its callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class WebUtils: MonoBehaviour {

	public static Dictionary<string, string> parse_query(string queryString)
	{
		var result = new Dictionary<string, string>();
    	var pathSegments = queryString.Split('&');
	    foreach (var kvp in pathSegments)
	    {
	        var segments = kvp.Split('=');
	        // Segments without exactly one '=' are skipped, so "flag" and "a=b=c" are dropped, and
	        // a repeated key makes Dictionary.Add throw.
	        if (segments.Length == 2)
	        {
	            var key = segments[0].Trim('?', ' ');
	            var val = segments[1].Trim();
	            result.Add(key, WWW.UnEscapeURL(val));
	        }
	    }
		return result;
	}

	public static Dictionary<string, string> parseSrcValue(){
        if(!string.IsNullOrEmpty(Application.srcValue)){
        	zalleZo.Debug("WebUtils -> parseSrcValue", "Application.srcValue: " + Application.srcValue);
			return parseURL(Application.srcValue);
		}

		return new Dictionary<string, string>();
	}

	public static Dictionary<string, string> parseURL(string url){
		var split = url.Split('?');
        if(split.Length == 2){
        	return parse_query(split[1]);
        }

        return new Dictionary<string, string>();
	}

	public static string toQueryString(Dictionary<string, string> query){
		var queryList = new List<string> ();
    	foreach (var kp in query){		        
	        // Keys and values are both escaped, so parse_query can unescape the values when
	        // reading the string back.
	        queryList.Add(WWW.EscapeURL(kp.Key) + "=" + WWW.EscapeURL(kp.Value));
	    }

		return string.Join("&", queryList.ToArray());
	}

	public static bool check_supported_external_image(string url) {
		if(string.IsNullOrEmpty(url)) {
			return false;
		}

        // The match is case-sensitive and needs the extension at the end or before '&' or '?', so
        // "x.jpg?v=2" passes and "x.PNG" fails.
        return Regex.Match(url, @"(\.png|\.jpg|\.jpeg)($|&|\?)").Success; 
	}

	public static IEnumerator fetchImageAtUrl(string url ,System.Action<Texture2D> completionHandler) {
		if(!check_supported_external_image(url)) {
			zalleZo.Error("WebUtils -> fetchImageAtUrl", "External image must be png or jpeg!");
			completionHandler(null);
			yield break;
		}

		zalleZo.Debug("WebUtils -> fetchImageAtUrl", "Downloading image for url: " + url);
		
		WWW www = new WWW(url);
		yield return www;
		
		Texture2D texture = null;
		if (www.error != null) {
			zalleZo.Debug("WebUtils -> fetchImageAtUrl", "Error attempting to load profile image: " + www.error);
		}else {
			zalleZo.Debug("WebUtils -> fetchImageAtUrl", "Done loading image for url: " + url);
			
			// The 1x1 size is only a starting size, because LoadImageIntoTexture resizes the
			// texture to the downloaded image.
			texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			www.LoadImageIntoTexture(texture);
		}

		www.Dispose();
		// The handler gets null after a download error, as it does for an unsupported URL.
		completionHandler(texture);
	}

}
