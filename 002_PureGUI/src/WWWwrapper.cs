  using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using object_t = System.Collections.Generic.Dictionary<string, object>;

public class WWWwrapper : IDisposable
{
    private WWW _www;
    private bool _isDone;
    private bool _waiting;
    public string manual_error;

    /// <summary>
    /// Header keys and values are turned into strings with ToString; two keys with the same string
    /// form make Dictionary.Add throw, and null headers throws.
    /// </summary>
    public WWWwrapper(string url, byte[] postData, Hashtable headers)
    {
        var temp = new Dictionary<string, string>();

        foreach (var key in headers.Keys)
            temp.Add(key.ToString(), headers[key].ToString());
        _url = url;
        _www = new WWW(url, postData, temp);
    }
    private string _url;

    public WWWwrapper(string url)
    {
        _url = url;
        _www = new WWW(url);
    }

    public string Url
    {
        get { return _url; }
    }
    

    /// <summary>
    /// The request's own error wins; manual_error is returned only when WWW reports none.
    /// </summary>
    public virtual string error
    {
        get { return _www.error ?? manual_error ; }
    }

    public virtual string text
    {
        get { return _www.text; }
    }

    public virtual byte[] bytes
    {
        get { return _www.bytes; }
    }

    public virtual bool IsDone
    {
        get { return _isDone; }
    }

    public virtual bool Waiting
    {
        get { return _waiting; }
    }

    public virtual void SetWaiting(bool waiting)
    {
        this._waiting = waiting;
    }

    public virtual void SetIsDone(bool done)
    {
        this._isDone = done;
    }

    public virtual WWW GetWaitObj()
    {
        return _www;
    }

    public void Dispose()
    {
        _www.Dispose();
    }
}
