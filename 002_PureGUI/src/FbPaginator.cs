/*
 * Runs a Graph API GET and follows each response's paging.next link, collecting every page
 * dictionary into one list. On canvas builds the call goes through FB.API and the raw JSON is
 * deserialized here; on other platforms it goes through Prime31's graphRequest. The request method
 * steps the private fetch coroutine, yielding once per frame, then hands the error and collected
 * pages to the callback. Pages and error live in instance fields that are never reset, so a second
 * request on the same instance appends to the earlier pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;
using Prime31;
using UnityEngine;

class FbPaginator
{
	string _request;
	Dictionary<string,string> _request_params;
	List<IDictionary> _response = new List<IDictionary>();
	string _error = string.Empty;

	public FbPaginator(string request, Dictionary<string,string> request_params)
	{
		_request = request;
		_request_params = request_params;
	}

	public FbPaginator(string request) : this (request, new Dictionary<string,string>())
	{}
	
	/// <summary>
	/// Must be run as a coroutine; the callback fires only after the whole page chain ends, and it
	/// may receive a non-empty error together with the pages fetched before the failure.
	/// </summary>
	public IEnumerator request(Action<string, List<IDictionary>> cb = null)
	{
	    IEnumerator en = fetch(_request, _request_params);

        while (en.MoveNext()) 
        {
            yield return null;
        }
	    if(cb != null)
	        cb(_error, _response);
	}

	public List<IDictionary> response
    {
	    get {return _response;}
	}
	public string Error {get {return _error;}}
	public bool Success {get {return string.IsNullOrEmpty(_error);}}
	
	IEnumerator fetch(string request, Dictionary<string,string> param)
	{
	    // Cleared by whichever callback runs; the wait loop below polls it once per frame.
	    bool fetching = true;
		Dictionary<string, object> result = null;

		if(PlatformHelper.currentPlatform() == Platforms.canvas)
	    {
            FB.API(request, Facebook.Unity.HttpMethod.GET, delegate(IGraphResult res){
	        if (string.IsNullOrEmpty(res.Error))
	        {
				result = JsonReader.Deserialize<Dictionary<string, object>>(res.RawResult);
	        } else {
	            _error = res.Error;
	            zalleZo.Error("FbPaginator", res.Error);
	        }
            fetching = false;
	    }, param);
	        
	    } else
	    {

	        // Prime31 expects object-valued parameters, so each string value is boxed into a new
	        // dictionary.
	        Dictionary<string, object> obj_dict = param.ToDictionary(item => item.Key, item => (object) item.Value);
            Prime31.Facebook.instance.graphRequest(request, HTTPVerb.GET, obj_dict ,(error, fb_result) => {
            
	        if (string.IsNullOrEmpty(error)) 
	        {
	            result = fb_result as Dictionary<string, object>;

	        } else {
	            _error = error;
	            zalleZo.Error("FbPaginator", error);
	        }
	        
	        fetching = false;
	    });
	        

	    }
	    
        while (fetching) 
        {
            yield return null;
        }
        
        // A failed call leaves result null, which ends the chain with only the pages already
        // collected.
        if (result != null)
        {
			_response.Add(result);

            if ((result as Dictionary<string,object>).ContainsKey("paging"))
            {
                Dictionary<string,object> paging = result["paging"] as Dictionary<string,object>;
                if(paging.ContainsKey("next"))
                {
                    string next = paging["next"].ToString().Replace("https://graph.facebook.com", string.Empty);
                    IEnumerator en = fetch(next, new Dictionary<string, string>());

                    while(en.MoveNext())
                    {
                        yield return null;
                    }
                }
            }
        }
    }

}
