/*
 * Drives one WWW request to completion for the transports that derive from this class.
 * send_request marks the wrapper as waiting and waits in a way chosen by the request options. It
 * then marks the wrapper done, hands it to the callback and disposes it.
 */
using System.Collections;


public class BaseHttpTransport
{

    protected IEnumerator send_request(HttpRequest request, System.Action<WWWwrapper> cb)
    {
        WWWwrapper www = request.make_www();
        www.SetIsDone(false);
        www.SetWaiting(true);
        
            // Async mode yields either to the WWW itself or to wrappedDownloader. syncWait spins
            // on this thread until progress reaches 1 or an error appears. skipWait does not wait
            // at all.
            if (!request.options.syncWait && !request.options.skipWait)
            {
                if (request.options.wrapped_downloader)
                {
                    yield return MonoSingleton<JobManager>.get.StartCoroutine(wrappedDownloader(www, request.options.wrapped_downloader_wait_time));
                }
                else
                {
                    yield return www.GetWaitObj();
                }
            }
            else if (!request.options.skipWait)
            {
                // busy wait
                UnityEngine.WWW wait_job = www.GetWaitObj();
                while (wait_job.progress < 1 && string.IsNullOrEmpty(wait_job.error))
                {
                    // intentionally left blank
                }
            }
            www.SetIsDone(true);
            www.SetWaiting(false);

        
            if (request.options.doResponseCallback)
            {
                cb(www);
                www.Dispose();
            }
        
    }

    IEnumerator wrappedDownloader(WWWwrapper wrapper, float wait_time)
    {
        float wait_period = 0.01f;
        float _time_start = UnityEngine.Time.realtimeSinceStartup;
        float _time_should_end = _time_start + wait_time;
        UnityEngine.WWW wait_job = wrapper.GetWaitObj();
        while (!wait_job.isDone && UnityEngine.Time.realtimeSinceStartup < _time_should_end)
        {
            yield return null;
        }
        float _time_end = UnityEngine.Time.realtimeSinceStartup;
        
        // With wait_time 10 and a start at 100 seconds, polling stops at 110. If the WWW is still
        // not done then, manual_error is set so callers see a client-side timeout instead of a
        // result.
        if (!wait_job.isDone)
        {
            zalleZo.Warn(this, string.Format("FAILED to end download job {2} started at {0} that should have ended in {1} secs.", _time_start, wait_time, wrapper.Url));
            wrapper.manual_error = "500_error_from_client_timeout";
        }
        else
        {
            zalleZo.Debug(this, "Wrapper done in " + (_time_end - _time_start) + " for url " + wrapper.Url);
        }
    }
}
