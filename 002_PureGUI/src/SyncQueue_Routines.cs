/*
 * Sends a batched request and handles its outcome, plus queue control, side-route posting and
 * inactivity checks for the same class. Send stamps request numbers, serializes, posts through the
 * chosen transport and polls each frame until the callback fires. A good response with a matching
 * request_num updates server time, handles server errors, drops sent entries, resets the failure
 * count and re-checks the queue. A mismatched number, a parse failure or a transport error calls
 * Retry, which starts SendRequestsRoutine again with the Fibonacci backoff. StopAll kills the
 * shared jobs and timer and can clear the queue and its saved file. requestRoute posts arbitrary
 * JSON to another route without any queue logic, and CheckLastSync watches for long gaps without
 * requests.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pathfinding.Serialization.JsonFx;



public partial class SyncQueue
{
    /// <summary>
    /// Sends all requests
    /// </summary>
    /// <returns></returns>
    private IEnumerator Send(SendParams params_)
    {
        // This test switch drops every batch, stopping and clearing the queue and its saved file,
        // until a batch with need_world == 1 arrives; that batch turns the switch off and is sent.
        if (DontSendActionsTestOnly)
        {
            if (params_.request.need_world == 1)
                DontSendActionsTestOnly = false;
            else
            {
                StopAll(true, true);
                yield break;
            }
        }

	    string reqData = "";
	    QueueStatus status = QueueStatus.Executing;
	    SyncData response = null;
	    
	    // опираемся на адрес сервера в rest запросе
	    //

		string target_server = MonoSingleton<App>.instance.serverUrl;
		// Only the most recent batch decides this flag.
		_waitingForWorld = params_.request.need_world == 1;
		
		// set that so server can detect lost responses
		params_.request.request_num = _requestNumber;
		// After StopAll sets the counter to -1, the next request carries -1 and later ones carry
		// 0, 1 and so on; the response must echo this number, or the batch is retried.
		_requestNumber++;

		params_.request.lifetime_request_num = _lifetimeRequestNumber;
		_lifetimeRequestNumber ++;

		params_.request.target_server = target_server;

		// gets specific class for transport
		IHttpTransport	transport = this.fetchHttpTransport(try_tcp_transport:true);
		
		try
		{
            reqData = JsonWriter.Serialize(params_.request);
			if (App.instance.AppState == AppState.Replay && params_.request.actions.Count > 0)
			{
				zalleZo.Internal(this, "ATTENTION: action sent during replay. " + reqData);
			}
			string formatted_data = FormatJson(reqData);
			zalleZo.Internal(this, "WWW Request (" + transport.GetType().Name + ") (" + target_server + "):\n" + formatted_data);
		}
		catch (Exception e)
		{
			status = QueueStatus.Failed;
			OnServerResponse(null, status);
			zalleZo.Error(e);
	        yield break;
		}

        //LOCK _waiting_routes[route]
        RequestOptions opt = new RequestOptions();
        // skipResponse turns off both waiting and the response callback, and a caller that does
        // not wait for the response gets a synchronous wait.
        opt.skipWait = params_.skipResponse;
        opt.doResponseCallback = !params_.skipResponse;
        opt.syncWait = !params_.waitForResponse;

        string route = protocolRoute();
        // Marks the route busy for HasWaitingRoutes until the callback arrives.
        _waiting_routes[route] = true;

        HttpRequest request = new HttpRequest( RequestType.POST, new Uri( MonoSingleton<App>.instance.serverUrl + route ), opt );
        request.setContentType( HttpRequest.MIME_JSON );
        request.post_data = new UTF8Encoding().GetBytes( reqData );

        bool got_response 	= false;
        string response_error 	= string.Empty;
        string response_text 	= string.Empty;

        _lastRequestTime 		= Time.realtimeSinceStartup;
        _requestWaitForResponse = params_.waitForResponse && !params_.skipResponse;

        // The callback may fire on any later frame; it only sets captured locals, which the loop
        // below polls every frame.
        transport.sendRest(request, (string err, string resp) => {
            response_error 	= err;
            response_text 	= resp;
            got_response 	= true;
        });

        while(!got_response)
        {
            yield return null; // wait until go or fail
        }

        //UNLOCK _waiting_routes[route]
        _waiting_routes[route] = false;
        // LastResponseWaitingTime and ShouldResyncAfterPause read this time.
        _lastResponseTime = Time.realtimeSinceStartup;
		zalleZo.Debug(this, "Got response at: " + _lastResponseTime);

        // An empty body raises the fail event even without an error string, and the text is
        // replaced with a placeholder message.
        if (string.IsNullOrEmpty(response_text))
        {
            response_text = "(client error resolution) Response is empty";
            LastResponseSize = 0;
            RaiseOnFailServerResponseEvent();
        }
        else
        {
            LastResponseSize = response_text.Length;
        }

        // Fire-and-forget sends, such as onQuit, skip all of the handling below and leave the
        // queue untouched.
        if(params_.waitForResponse && !params_.skipResponse)
        {
            if (string.IsNullOrEmpty(response_error))
            {
                RaiseOnSuccessServerResponseEvent();
                SendMaintenanceStats();
                IsOffline = false;
                ResetRestartAppFormShown();

                var formatted_text = FormatJson(response_text);

                bool restart_queue = false;

                zalleZo.Internal(this, "WWW Response (" + transport.GetType().Name + ") (" + target_server + "):\n" + formatted_text);
                try
                {
                    // If serverUrl changed while waiting, the response is only logged; the finally
                    // block still runs with restart_queue false, so sent entries are dropped and
                    // OnServerResponse gets null data.
                    if( target_server == MonoSingleton<App>.instance.serverUrl) 
                    {
                        response = JsonReader.Deserialize<SyncData>(response_text);

						List<SyncData.SystemResponse.Errors> errors = response.system.errors;
						if (response.opponent != null)
						{
							LibModel.instance.ResponseTextWithOpponent = response_text;
						}

                        // On a mismatch, restart_queue makes the finally block skip cleanup, so
                        // the Sent entries stay and are re-batched; FailedAttempts is not
                        // increased, so the backoff is unchanged.
                        if( response.system.request_num != params_.request.request_num ) 
                        {
                            zalleZo.Warn(this, "Response request_num does't equal to sent request num. Retrying. In request: "+params_.request.request_num+". In response: "+response.system.request_num);
                            Retry(params_);

                            restart_queue = true;

                            yield break;
                        }

						// Server time is taken only in builder state or from responses that carry
						// a world or an opponent, or answer a world request.
						if (App.instance.AppState == AppState.Builder || response.world != null || _waitingForWorld || response.opponent != null)
                        {
                            UpdateServerTime(response.system.download_time);
                        }
                        
                        status = QueueStatus.Completed;

                        // проверяем что id сессии у нас и сервера совпадает
	                    if (LibModel.instance.SessionId != LibModel.NEW_SESSION_ID)
	                    {
	                        if (LibModel.instance.SessionId != response.system.session_id)
	                        {
	                            StatUtils.instance.sendSessionInvalid();
	                        }
							// проверяем что требуемая версия сессии у нас и сервера совпадает
	                        else if (LibModel.instance.SessionId == LibModel.BATTLE_SESSION_ID)
	                        {
	                            StatUtils.instance.sendInBattle();
	                        }
	                    }

						if (errors != null && errors.Count > 0)
						{
							// Any server error drops the whole queue, including unsent entries,
							// and rewrites the saved file from the empty queue.
							_actionsQueue.Clear();
							FlushActions();

							var sb = new StringBuilder();
							var hasNotifyOnlyErrors = true;
							var onlyWithDefaultIgnoreBehaviour = true;

							// The error UI runs only for non-world requests when the info form is
							// allowed; when it is skipped, hasNotifyOnlyErrors stays true, so no
							// restart follows.
							if(params_.request.need_world != 1  && !DoNotShowInfoForm)
							{
							    foreach (var error in errors)
							    {
							        if (!error.notify_only)
							        {
							            hasNotifyOnlyErrors = false;
							        }

							        if (!error.ignore)
							        {
							            onlyWithDefaultIgnoreBehaviour = false;
							        }

							        if (error.show_message && App.isInstantinated)
							        {
							            App.instance.ShowMessage(L10N.GetLocalizedL10NInfo(error.message_code), MessageDetailsType.Critical);
							        }

                                    if (error.code != null && error.code == "changes_does_not_match")
                                    {
                                        sb.Append("You are out of synchronization with server");
                                    }
                                    else
                                    {
                                        sb.Append(error.code);
                                    }

								    sb.Append(Environment.NewLine);
								    zalleZo.Warn(this, "Error, code: "+error.code);
							    }

							    // When every error is notify_only, the callback fires, and Houston
							    // is shown with the list only if some error is not ignored;
							    // otherwise Houston is shown with null.
							    if (hasNotifyOnlyErrors)
							    {
							        OnNotifyOnlyError();
							        if (!onlyWithDefaultIgnoreBehaviour)
							        {
							            App.instance.ShowHouston(errors);
							            App.instance.DisableBlurScreen3DRenderer();
							        }
							    }
							    else
							    {
							        App.instance.ShowHouston(null);
							        App.instance.DisableBlurScreen3DRenderer();
							    }
                            }

							// The app restarts when the response has no world and at least one
							// error was not notify-only.
							if ((response.world == null) && (!DoNotSendRestartApp) && !hasNotifyOnlyErrors)
							{
								App.instance.RestartApp(false);
                            }

						}
                    }
					else
					{
						zalleZo.Error(this, string.Format("current url is not equals to url in request. current = {0}; in request = {1}", target_server, App.instance.serverUrl));
					}
					yield break;
                }
                catch (Exception e)
                {
                    // On a parse failure TCP is dropped so the retry path uses HTTP, and the same
                    // queue is resent.
                    restart_queue = status != QueueStatus.Completed;
                    status = QueueStatus.Failed;

                    if(TcpTransport.isInstantinated && TcpTransport.instance.is_connected)
                    {
                        zalleZo.Error(this,"Queue has failed - disabling TCP");
                        UsingTcpTransport = false;
                        TcpTransport.instance.Close();
                    }

                    if (restart_queue)
                    {
                        // Parse failures increase the backoff used by the next
                        // SendRequestsRoutine.
                        FailedAttempts += 1;
                        Retry(params_);
                    }

                    zalleZo.Error(e);
                    yield break;
                }
                finally
                {
                    // Runs on every exit from the try, including the yield breaks; it is skipped
                    // when a retry was scheduled, so the Sent entries stay for resending.
                    if (!restart_queue)
                    {
                        RemoveSentActionsFromQueue();

                        FailedAttempts = 0;
                        _syncIsInProgress = false;

                        // In-progress is cleared first, so actions queued during the request are
                        // now sent or get a timer.
                        CheckAndSend();

                        SuccessfulRequests++;
                        OnServerResponse(response, status);
                    }
                }
            }
            else
            {
                // Transport error path: the routine marks the client offline, raises the backoff,
                // kills the job in _sendRequestsJob and ends with Retry.
                status = QueueStatus.Failed;
                FailedAttempts += 1;
                IsOffline = true;
                zalleZo.Info(this, "Error: " + response_error);
                if (_sendRequestsJob != null)
                {
                    _sendRequestsJob.killWithDebug();
                }

                // An error containing "503", or the exact header marker, counts as maintenance;
                // its timestamp is stored instead of raising the fail event.
                bool maintenance = (response_error.IndexOf("503") != -1 || response_error == "503_error_from_www_headers");
				zalleZo.Debug(this, String.Format("Maintenance?: {0}, Failed Attempts: {1}", maintenance, FailedAttempts));

                if(maintenance)
                {
                    AddMaintenanceStats();
                }
                else
                {
                    RaiseOnFailServerResponseEvent();
                }

				if(!DoNotShowInfoForm && (App.instance.AppState == AppState.Builder || _waitingForWorld))
                {
					// The form is shown only in builder state or while waiting for a world, for
					// maintenance or from the 6th consecutive failure, and once until
					// ResetRestartAppFormShown.
					if(maintenance || FailedAttempts > MaxAttemptsBeforePromptToRestart)
                    {
                        if (!_restartAppShown)
                        {
                            ShowConnectionProblemsForm(maintenance);
                        }
                    }
                }

                if (ResponseFailed != null)
                {
                    ResponseFailed();
                }

                // _syncIsInProgress stays true across the retry, so CheckAndSend keeps waiting.
                Retry(params_);
            }
        }
    }

    void RaiseOnSuccessServerResponseEvent()
    {
        if (OnSuccessServerResponse != null)
        {
            OnSuccessServerResponse();
        }
    }

    void RaiseOnFailServerResponseEvent()
    {
        if (OnFailServerResponse != null)
        {
            OnFailServerResponse();
        }
    }

    public void ShowConnectionProblemsFormDetailed(string message, string title, string button, bool noButtons = false)
    {
        // Suppressed while the tutorial is incomplete, unless a world request is pending.
        if (LibModel.isInstantinated && !LibModel.instance.TutorialCompleted() && !_waitingForWorld)
        {
            return;
        }

        // Setting the flag stops Send from showing the form again after later failures.
        App.instance.ShowRestartAppForm(message, title, button, noButtons);
        _restartAppShown = true;
    }

    public void ShowConnectionProblemsForm(bool maintenance, bool noButtons = false)
    {
        Dictionary<string, string> message = GlobalConstants.HintsStrings.GetPreloaderMessages();
        if (maintenance)
        {
            ShowConnectionProblemsFormDetailed(message["maintenance_message"], message["maintenance_title"], message["try_again"]);
        }
        else
        {
            ShowConnectionProblemsFormDetailed(message["network_error_message"], message["network_error_title"], message["restart"]);
        }
    }

    public void AddMaintenanceStats()
    {
        // Appends the current UNIX timestamp to a JSON int array in PlayerPrefs;
        // SendMaintenanceStats reports each stored value after the next good response and then
        // deletes the key.
        int[] stat = PlayerPrefsManager.HasKey("maintanatnce_stats") ? JsonReader.Deserialize<int[]>(PlayerPrefsManager.GetString("maintanatnce_stats")) : new int[0];
        List<int> statList = new List<int>();
        statList.AddRange(stat);
        statList.Add(DateTimeUtils.GetCurrentUNIXTimestamp());
        PlayerPrefsManager.SetString("maintanatnce_stats", JsonWriter.Serialize(statList.ToArray()));
    }

    private void SendMaintenanceStats()
    {
        if (!StatUtils.isInstantinated)
        {
            return;
        }

        if (!PlayerPrefsManager.HasKey("maintanatnce_stats"))
        {
            return;
        }

        int[] stats = JsonReader.Deserialize<int[]>(PlayerPrefsManager.GetString("maintanatnce_stats"));
        foreach (var stat in stats)
        {
            StatUtils.instance.sendMaintenanceTime(stat);
        }

        PlayerPrefsManager.DeleteKey("maintanatnce_stats");
    }

    public void ResetRestartAppFormShown()
    {
        _restartAppShown = false;
    }

    public Callback NotifyOnlyErrorsCallback;

    private void OnNotifyOnlyError()
    {
        if (NotifyOnlyErrorsCallback != null)
        {
            NotifyOnlyErrorsCallback();
        }
    }

    //retry sending actions
    void Retry(SendParams params_)
    {
        Job.debugCheckRunning(_sendRequestsJob, "sendRequests");
        _sendRequestsJob = new Job(SendRequestsRoutine(params_.waitForResponse));
    }

    private bool _missingDialogAppeared = false;

    void RestartHandler()
    {
        ResetMissingDialog();
        // Saves the queue before StopAll so that the file holds it across the restart.
        FlushActions();
        StopAll();
        if (App.isInstantinated && !DoNotSendRestartApp)
        {
            App.instance.RestartApp();
        }
    }

    public void ResetMissingDialog()
    {
        _missingDialogAppeared = false;
    }

    // normal hard stop - same as restart
    public void StopAll(bool clearQueue = false, bool drop_flushed_actions = false)
    {
        zalleZo.Debug(this, "===STOP ALL=== clearQueue: " + clearQueue + " drop_flushed_actions: " + drop_flushed_actions);
        _requestNumber = -1;
        FailedAttempts = 0;
        if (ActionsQueueTimer.isInstantinated)
        {
            ActionsQueueTimer.instance.KillTimer();
        }
        JobHelper.kill_job(_serverResponseJob);
        JobHelper.kill_job(_sendRequestsJob);
        JobHelper.kill_job(_sendJob);
        _syncIsInProgress = false;
        _isOffline = false;
        
        if (clearQueue)
        {
            FlushActions(); // guarantee that the queue is in limbo
            _actionsQueue.Clear();
            if(drop_flushed_actions)
				FlushActions(); // drop actions from limbo
        }
    }

    public void SendAllRequestsImmediately(bool waitForResponse = true, bool sendEmpty = false)
    {
        //if previous sync is in progress, wait for response to this actions queue, then repeat
        if (_syncIsInProgress)
        {
            return;
        }

        // StopAll resets FailedAttempts, so the routine this starts waits no backoff.
        StopAll();
        FlushActions();

        // An empty queue is sent only when sendEmpty is set.
        if (_actionsQueue.Count > 0 || sendEmpty)
        {
            SendRequests(waitForResponse);
        }
	}
    
    public bool HasActionWithNameInQueue(string name)
    {
        for (int i = 0; i < _actionsQueue.Count; i++)
        {
            if (_actionsQueue[i].Data != null && _actionsQueue[i].Data.actions != null && 
				_actionsQueue[i].Data.actions.Find(a => DictionaryUtils.GetValueOrDefault(a, "cmd", string.Empty).ToString() == name) != null)
            {
                return true;
            }
        }
        return false;
    }

    public void onQuit()
    {
		//если юзер зашел в игру, но не сделал ничего, то SetDaysInRowCounterAction не будет отправлен автоматически
        //а если мы его все равно отправим, то в нем будет только removing_prices а все остальные поля null
        //поэто в удаленку отправляем в BatchActions только SetDaysInRowCounterAction с новой датой после успешного ответа на всё
        UpdateUserActivity();

		StopAll();
		FlushActions();
         
        // The final batch is built after the queue has been saved, with last_command set.
        var syncReq = BatchActions();
        // GWARS-785: Try send all stats every request.
        if (!DeviceFeatures.ShouldNotSendCollectStats)
        {
            addCollectedStats(syncReq);
        }
        
        syncReq.last_command = true;

        StatUtils.instance.sendIAPPredict("fail");

		// In Battle state with an empty queue nothing is sent; otherwise the batch is sent with
		// skipResponse, so the response is not processed and the queue is left as it is.
		if(_actionsQueue.Count > 0 || App.instance.AppState != AppState.Battle)
		{
            Job.debugCheckRunning(_sendJob, "send");
            _sendJob = new Job(Send(new SendParams() {
                                    request = syncReq,
                                    waitForResponse = false,
                                    skipResponse = true }), true);
		}
	}

	/// <summary>
	/// Single-pass pretty printer for logs: it adds a newline and indent after '{' and ',', a
	/// newline before '}' and a space after ':'; string contents are not tracked, so braces or
	/// commas inside values also break lines.
	/// </summary>
	public static string FormatJson(string json) 
	{
		if (string.IsNullOrEmpty(json))
			return string.Empty;

		StringBuilder sb = new StringBuilder();
		int indent = 0;
		// Despite its name, this flag only records whether the current line's indentation has been
		// written.
		bool quoted = false;		
		for(int i = 0; i < json.Length; i++)
		{
			if (!quoted)
			{
				for (int k = 0; k < indent; k++)
				{
					sb.Append("\t");
				}
				quoted = true;
			}
			
			char ch = json[i];
			
			// For example, {"a":1,"b":2} becomes {, a line with a tab and "a": 1 and a comma, a
			// line with a tab and "b": 2, and a line with }.
			sb.Append(ch);
			
			if (ch == '{')
			{
				quoted = false;
				sb.Append("\n");
				indent += 1;
			}
			if (ch == '}')
			{
				// The closing brace is moved to a new line, and it gets indent tabs only when the
				// nesting depth is above 1.
				sb.Insert(sb.Length-1, "\n");
				if (indent > 1)
				{
					for (int k = 0; k < indent; k++)
					{
						sb.Insert(sb.Length-1, "\t");
					}
				}
				quoted = true;
				indent -= 1;
			}
			if (ch == ',')
			{
				quoted = false;
				sb.Append("\n");
			}
			if (ch == ':')
			{
				sb.Append(" ");
			}
		}		
		
		return sb.ToString();
	}

	public IEnumerator requestRoute(string route, string json, Action<string, string> cb, bool immediately = false) 
	{
		// Posts to the current App serverUrl.
		return requestRoute(MonoSingleton<App>.instance.serverUrl, route, json, cb, immediately);
	}

	// public compared to '_requestWaitForResponse'
	public bool HasWaitingRoutes {
		get {
			// Covers both the main protocol route and any requestRoute posts still in flight.
			foreach(var it in _waiting_routes)
			{
				if(it.Value == true)
					return true;
			}
			return false;
		}
	}

	// route is a route know to server (replayChecksAccumulatedStatsQueue, etc.)
	// response type upon request is JSON
	// route with security and other magic performed here
	public IEnumerator requestRoute(string server_url, string route, string json, Action<string, string> cb, bool immediately = false) 
	{
		// lock
		_waiting_routes[route] = true;
		
		HttpRequest request = new HttpRequest( RequestType.POST, new Uri(server_url + setRouteSecurity(route)), null );
		request.setContentType( HttpRequest.MIME_JSON );
		request.post_data = new UTF8Encoding().GetBytes(json);
		
		// Immediate mode asks for a synchronous wait and turns off the transport's response
		// callback option.
		if(immediately)
		{
			request.options.syncWait = true;
			request.options.doResponseCallback = false;
		}

		// gets specific class for transport
		IHttpTransport	transport = this.fetchHttpTransport();

		bool got_response 		= false;
		string response_error 	= string.Empty;
		string response_text 	= string.Empty;

		transport.sendRest(request, (string err, string resp) 
		    => {
			response_error = err;
			response_text = resp;
			got_response = true;
		});
		
		while(!got_response)
		{
			yield return null; // wait until go or fail
		}
		
		// unlock 
		_waiting_routes[route] = false;

		// The raw error and body go to the caller, with no request numbering, retries or queue
		// handling.
		cb(response_error, response_text);
	}

	public bool HasActions()
	{
		// True while the queue timer is armed or a sync is running.
		return ActionsQueueTimer.instance.TimerIsActive() || _syncIsInProgress;
	}

	public void CheckLastSync()
	{
		if(_lastActivityCheck == int.MinValue)
		{
			_lastActivityCheck = Time.realtimeSinceStartup;
		}

		double delta = Time.realtimeSinceStartup - _lastRequestTime;
		bool hasActions = HasActions();

		// For example, 120 s since the last check, more than 60 s since the last request and a
		// touch more than 5 s after that request, with nothing pending, send the queue (possibly
		// empty) if the feature allows it.
		bool activityCheckTimeout = (Time.realtimeSinceStartup - _lastActivityCheck) > 120;
		bool gotMinutesWithoutAppRequests = (delta > 60);
		bool lastTouchIsWaaaayNewerThanAppRequest = TouchControl.instance.LastTouchTime > (_lastRequestTime + 5);
		
		//GWARS-1964 send anything if there is nothing to send and no actions at all
		if(!_missingDialogAppeared && activityCheckTimeout && TouchControl.isInstantinated)
		{
			if (gotMinutesWithoutAppRequests)
			{
				if(lastTouchIsWaaaayNewerThanAppRequest)
				{
					if(!hasActions)
					{
						// The check clock restarts only when this branch is reached, so this path
						// runs at most once per 120 s.
						_lastActivityCheck = Time.realtimeSinceStartup;

						if(Feature.LastTouchCheck())
						{
							// send sanity check
							SendRequests();
							return;
						}
					}
				}
			}
		}

		// handle case when no request was sent in 4 minutes
		if(delta > 240 && !ActionsQueueTimer.instance.TimerIsActive() && !_syncIsInProgress && !_missingDialogAppeared)
        {
			_missingDialogAppeared = true;
			MonoSingleton<App>.instance.ShowRestartAppForm(GlobalConstants.DialogStrings.MaybeOutOfSync, 
														GlobalConstants.DialogStrings.AreYouHereTitle, 
														GlobalConstants.DialogStrings.Restart);
        }

	}
}
