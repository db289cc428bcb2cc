/*
 * Defines the base for game commands, each identified by object code, object id, state and a
 * timestamp, with its request payload built up in the Parameters dictionary. A subclass supplies
 * ActionName and may add parameters. Execute either runs the command in LibModel's dry mode to
 * collect errors and pending changes, or enqueues it on LibProcessor to be applied and sent for
 * real. Dry runs also keep static counters of "not enough spice" failures.
 * ExecuteImmediatelyIfChanges chains a dry run with a real run.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;

public abstract class ActionBase
{
    public readonly int ObjectId;
    public readonly int Code;
    public readonly int State;
    public readonly int At;
    /// <summary>
    /// Request payload handed to LibProcessor.Exec; keys set later overwrite earlier ones, so a
    /// subclass can replace base values such as "at".
    /// </summary>
    public Dictionary<string, object> Parameters = new Dictionary<string, object>();
	/// <summary>
	/// Changes returned by LibModel.Commit after the most recent dry run; a count of zero means the
	/// command would change nothing.
	/// </summary>
	public Changes DryChanges;
	public bool SendAndCommit = true;
    /// <summary>
    /// Per-error dictionaries from the last dry ExecuteImmediate, keyed however LibProcessor
    /// reports them; may be null or empty on success.
    /// </summary>
    public Dictionary<string, object> errors;
	public string Result;

    public abstract string ActionName { get; }

	public string[] UniqueGets;
	/// <summary>
	/// Invoked during a dry run after the command executes and before LibModel commits, so it can
	/// still touch the dry world.
	/// </summary>
	protected Callback ActionBeforeDryCommit;

    public ActionBase(int code, int state, int objectId, int at = 0)
    {
        ObjectId = objectId;
        Code = code;
        State = state;

        AddParameter("object_code", code);
        AddParameter("object_id", objectId);
		AddParameter("cmd_version", CommandVersion());

		// A zero "at" means no caller time was given, so current time is taken from the server
		// clock.
		if (at == 0)
		{
			var realAt = MonoSingleton<SyncQueue>.get.serverTimeSec;
			// In replay, after the tutorial, the last response's download time is used instead; it
			// is divided by 1000, so it is taken to be milliseconds and becomes seconds.
			if (MonoSingleton<App>.get.AppState == AppState.Replay &&
				ClassSingleton<LibModel>.get.TutorialCompleted() &&
			    MonoSingleton<App>.get.LastResponse != null &&
			    MonoSingleton<App>.get.LastResponse.system != null)
			{
				realAt = (int) (MonoSingleton<App>.get.LastResponse.system.download_time/1000);
			}

			// Clamped so the timestamp is never earlier than the user's recorded last_at; for
			// example, realAt 1000 with last_at 1005 gives at 1005.
			at = Math.Max(realAt, ClassSingleton<LibModel>.get.Get("user", "other", "last_at")); 
			AddParameter("at", at);
		}
		else
		{
			AddParameter("at",
				Math.Max(at,
					ClassSingleton<LibModel>.get.Get("user", "other",
						"last_at")));
		}

		// Read back from Parameters so At matches exactly the value that will be sent.
		At = (int) Parameters["at"];
    }


	/// <summary>
	/// Spice counters are shared by all actions; the last At prevents repeated dry runs with the
	/// same timestamp from being counted more than once.
	/// </summary>
	static int _lastNotEnoughSpiceErrorsChange = 0;
	static int _notEnoughSpiceErrorsCount = 0;
	static string _firstActionNotEnoughSpice = string.Empty;

    public static int GetActionId()
    {
        return Math.Abs(Guid.NewGuid().GetHashCode());
    }

	internal void SetIgnoreImmediateSend()
	{
		AddParameter("ignore_immediate_send", true);
	}

	protected virtual int CommandVersion()
	{
        return 1;
    }

    public void AddParameter(string key, object value)
    {
        Parameters[key] = value;
    }

	public static int NotEnoughSpiceErrorsCount
	{
		get { return _notEnoughSpiceErrorsCount; }
	}

	public static string FirstActionNotEnoughSpice
	{
		get { return _firstActionNotEnoughSpice; }
	}

	public static void ResetNotEnoughSpiceCounter()
	{
		_notEnoughSpiceErrorsCount = 0;
		_firstActionNotEnoughSpice = string.Empty;
	}

    bool _executed;

    public bool Executed
	{
        get { return _executed; }
    }

	/// <summary>
	/// Returns the formatted error text of a dry run; a real run only enqueues the action and
	/// returns an empty string.
	/// </summary>
	public virtual string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
		if (!dry)
		{
			// Breadcrumbs are left only for real runs that send and commit, and only for action
			// names in the breadcrumb list.
			if(sendAndCommit && Breadcrumb.BreadcrumbActions.Contains(ActionName))
			{
				Bugsnag.leaveBreadcrumb("action_"+ActionName+"_"+this.Parameters["object_id"]);
			}	
		}

        // The previous DryMode is saved and restored at the end, so a nested call leaves the
        // caller's mode unchanged.
        var dryMode = ClassSingleton<LibModel>.get.DryMode;
        ClassSingleton<LibModel>.get.DryMode = dry;
		SendAndCommit = sendAndCommit;
		Result = string.Empty;
        if (dry)
        {
	        if (!doNotLogGets)
	        {
		        ClassSingleton<LibModel>.get.LogGets = true;
	        }
            errors = ExecuteImmediate();
			Result = FormatResult(errors);
			if(ActionBeforeDryCommit != null)
			{
				ActionBeforeDryCommit();
			}
			// Commit's returned changes are kept as DryChanges, and the gets logged during the run
			// are copied into a fresh array.
			DryChanges = ClassSingleton<LibModel>.get.Commit(clearDryWorld, true);
			UniqueGets = new string[ClassSingleton<LibModel>.get.UniqueGets.Count];
			ClassSingleton<LibModel>.get.UniqueGets.CopyTo(UniqueGets);

	        if (!doNotLogGets)
	        {
		        ClassSingleton<LibModel>.get.LogGets = false;
	        }

	        var error = GetFirstError();
	        if (error != null)
	        {

		        var resource = GetInsufficientResource(error);
		        if (resource != null && resource.Type == ResourceType.spice)
		        {
			        // Counts a spice shortfall only when At differs from the last counted one, and
			        // records this action's name as the latest such failure.
			        if (_lastNotEnoughSpiceErrorsChange != At)
			        {
				        _lastNotEnoughSpiceErrorsChange = At;
				        _notEnoughSpiceErrorsCount ++;
				        _firstActionNotEnoughSpice = ActionName;
			        }
		        }
	        }
        }
        else
        {
            _executed = true;
            ClassSingleton<LibProcessor>.get.EnqueueAction(this);
        }
        ClassSingleton<LibModel>.get.DryMode = dryMode;
        return Result;
    }

	SyncData.SystemRequest _request;
	public SyncData.SystemRequest RequestAfterProcessing{ get { return _request; } }
	/// <summary>
	/// A new request object is created only outside dry mode, so during a dry run
	/// RequestAfterProcessing still holds the one from the last real run.
	/// </summary>
	public virtual Dictionary<string, object> ExecuteImmediate()
    {
		if(!ClassSingleton<LibModel>.get.DryMode)
			_request = new SyncData.SystemRequest();

        return ClassSingleton<LibProcessor>.get.Exec(Code, ActionName, State, Parameters, SendAndCommit, RequestAfterProcessing);
    }

	/// <summary>
	/// Uses the first localized message only; errors with no localized text are printed as "key:
	/// value" pairs, and the final trailing space is trimmed. For example, an error dictionary
	/// containing only code=x with no localized text yields "code: x".
	/// </summary>
	public string FormatResult(Dictionary<string, object> result)
	{
		if (result == null || result.Count == 0)
			return string.Empty;

		string err = null;
		bool err_version = false;
		var sb = new System.Text.StringBuilder();
		foreach (var key in result.Keys) {
			err = L10N.FormatActionErrorMessage(result[key] as Dictionary<string, object>);
			if (!string.IsNullOrEmpty(err)) {
				if (!err_version) {
					sb.Append (err + " ");
				}
				err_version = true;
			} else {
				foreach (KeyValuePair<string, object> kvp in(result [key] as Dictionary<string, object>)) {
					sb.Append (kvp.Key + ": ");
					sb.Append (kvp.Value + " ");
				}
			}
		}

		if (sb.Length > 1) {
			sb.Remove (sb.Length - 1, 1);		
		}
		return sb.ToString ();
	}	

	public Dictionary<string, object> GetFirstError()
	{
		if (errors != null)
		{
			foreach (var error in errors)
			{
				// Returns whichever entry the dictionary enumerates first.
				return error.Value as Dictionary<string, object>;
			}
		}

		return null;
	}

	public string ErrorCode(Dictionary<string, object> error)
	{
		if (error == null)
			return string.Empty;

		return error.GetValueOrDefault<string, object>("code", string.Empty).ToString();
	}

	/// <summary>
	/// The "name" must exactly match a ResourceType member; the shortfall is required minus have,
	/// floored at zero, so required 50 and have 30 give 20. Missing counts are treated as 0, and
	/// present counts must be boxed ints for the casts.
	/// </summary>
	public CostValueType GetInsufficientResource(Dictionary<string, object> error)
	{
		if (error.ContainsKey("name") && Enum.IsDefined(typeof(ResourceType), error["name"].ToString()))
		{
			var resource = (ResourceType) Enum.Parse(typeof (ResourceType), error["name"].ToString());
			var required = error.ContainsKey("required") ? (int) error["required"] : 0;
			var have = error.ContainsKey("have") ? (int) error["have"] : 0;
			var less_count = required - have;
			if (less_count < 0)
			{
				less_count = 0;
			}
			return new CostValueType(less_count, resource);
		}
		
		return null;
	}

	/// <summary>
	/// Sets "at" to the current server time with no last_at clamp; the readonly At field keeps its
	/// constructor value.
	/// </summary>
	public void UpdateAtParameter()
	{
		if (!Parameters.ContainsKey("at"))
		{
			AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
		}
		else
		{
			Parameters["at"] =  MonoSingleton<SyncQueue>.get.serverTimeSec;
		}
	}

	public void ExecuteImmediatelyIfChanges()
	{
		// Both runs happen inside our_world; the real run and request processing happen only when
		// the dry run reports no error and produces at least one change.
		ClassSingleton<LibModel>.get.ExecuteOnWorld(ClassSingleton<LibModel>.get.our_world, () =>
		{
			string msg = Execute(true, true, true); // perform dry run first
			if (!string.IsNullOrEmpty(msg))
				zalleZo.Error(this, msg);
			else
			{
				if (DryChanges != null && DryChanges.Count > 0)
				{
					Execute(false, true, true); // actual run if there are changes
					ClassSingleton<LibProcessor>.get.ProcessRequests(true);
				}
			}
		});
	}

	public Dictionary<string, object> GetFirstNonInsufficientResourceErrorOrFirst()
	{
		if (errors != null)
		{
			foreach (var error in errors)
			{
				if (this.ErrorCode(error.Value as Dictionary<string, object>) != "insufficient_resource")
				{
					return error.Value as Dictionary<string, object>;
				}
			}

			// Falls back to the first error when every error is an insufficient_resource one.
			return this.GetFirstError();
		}

		return null;
	}

	public void AddCheckCmd()
	{
		// Adds check_cmd only while the tutorial is not completed and LibModel already exists.
		if (!ClassSingleton<LibModel>.isInstantinated || ClassSingleton<LibModel>.get.TutorialCompleted())
			return;
		
		AddParameter("check_cmd", String.Format("cmd_{0}", ActionName));
	}
}
