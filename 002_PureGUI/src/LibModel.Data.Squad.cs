/*
 * Requests the player's own squad info from the server and tells a listener when it is available.
 * GetSquadInfo sends a SquadsGetInfoAction when the loading state is UNLOADED or a reload is
 * forced. It then runs a Job that polls LibModel each frame. When the job ends, LoadingCompleted
 * raises SquadDataLoadingComplete and drops the job. One lazily created instance holds the job, so
 * a call made while a wait is running does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Diagnostics;

public class SquadDataLoaderHelper
{
	private static SquadDataLoaderHelper _instance;
    /// <summary>
    /// Raised when a wait finishes, and also right away when the app or the city map view is not
    /// available.
    /// </summary>
    public Callback SquadDataLoadingComplete;
    private Job _ourSquadInfoLoadingJob;

    private SquadDataLoaderHelper()
	{
	}

    public static SquadDataLoaderHelper Instance 
	{
		get 
		{ 
			if(_instance == null)
			{
				_instance = new SquadDataLoaderHelper();
			}
			return _instance; 
		}
	}

    private void OnSquadDataLoadingComplete()
    {
        if (SquadDataLoadingComplete != null)
        {
            SquadDataLoadingComplete();
        }
    }

    public void GetSquadInfo(bool force = false)
    {
        if (JobHelper.is_running(_ourSquadInfoLoadingJob))
        {
            return;
        }

        if (!App.isInstantinated || App.get.CityMapView == null)
        {
            OnSquadDataLoadingComplete();
            return;
        }

        JobHelper.kill_job(_ourSquadInfoLoadingJob);
        ClearJob();

        // This request is skipped when the state is LOADING or LOADED; the wait below still runs
        // and ends at once if the state is LOADED.
        if (LibModel.get.OurSquadInfoLoadingState == LoadingStateEnum.UNLOADED || force)
        {
            if (LibModel.get.OurSquadBasicInfo != null)
            {
                zalleZo.Debug(this, "Our squad info was not loaded. Loading");
                LibModel.get.OurSquadInfoLoadingState = LoadingStateEnum.LOADING;

                MapObject squad = App.get.CityMapView.FindSquad();
                // Without a squad object nothing is requested; the state goes back to UNLOADED so a
                // later call requests it.
                if (squad == null)
                {
                    LibModel.get.OurSquadInfoLoadingState = LoadingStateEnum.UNLOADED;
                    OnSquadDataLoadingComplete();
                    return;
                }  

                SquadsGetInfoAction action = new SquadsGetInfoAction(squad.Code, squad.State, squad.ObjectId, LibModel.get.OurSquadBasicInfo.id);
                action.Execute();
            }
        }

        // Started even when no request was sent: the wait ends as soon as the state is LOADED or
        // the player is no longer in a squad.
        _ourSquadInfoLoadingJob = new Job(WaitForOurSquadInfo());
        _ourSquadInfoLoadingJob.jobComplete += LoadingCompleted;
        _ourSquadInfoLoadingJob.start();
    }

    private void LoadingCompleted(bool killed)
    {
        OnSquadDataLoadingComplete();
        ClearJob();
    }

    private void ClearJob()
    {
        if (_ourSquadInfoLoadingJob == null)
        {
            return;
        }

        _ourSquadInfoLoadingJob.jobComplete -= LoadingCompleted;
        _ourSquadInfoLoadingJob = null;

    }
    
    /// <summary>
    /// Detaches LoadingCompleted and forgets the job without killing it, so a wait still running no
    /// longer raises SquadDataLoadingComplete.
    /// </summary>
    public void Release()
    {
        ClearJob();
    }

    IEnumerator WaitForOurSquadInfo()
    {
        while (LibModel.get.IsInSquad && LibModel.get.OurSquadInfoLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }

        if (LibModel.get.OurSquadInfo == null)
        {
            zalleZo.Warn(this, "LibModel.get.OurSquadInfo is null");
        }
    }
}
