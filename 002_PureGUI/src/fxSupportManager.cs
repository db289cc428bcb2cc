/*
 * Bridges a 'Rate Me' review dialog to the rest of the game. askForReview opens the dialog through
 * an Android Java class on Android and reports failure on other platforms. The three askForReview
 * handlers ignore their message argument and raise the matching static event, so listeners
 * subscribe to the events and not to this instance.
 */
using UnityEngine;
using System;

public class fxSupportManager : MonoSingleton<fxSupportManager> {
	public fxSupportManager() {
	}
	static public event Action askForReviewWillOpenMarketEvent;
	static public event Action askForReviewRemindMeLaterEvent;
	static public event Action askForReviewDontAskAgainEvent;

	public void askForReviewWillOpenMarket(string message) {
        if(fxSupportManager.askForReviewWillOpenMarketEvent != null) {
			fxSupportManager.askForReviewWillOpenMarketEvent();
		}
	}

	public void askForReviewRemindMeLater(string message) {
        if(fxSupportManager.askForReviewRemindMeLaterEvent != null) {
			fxSupportManager.askForReviewRemindMeLaterEvent();
		}
	}

	public void TakeScreenshot(string path) {
		// Unity writes the screenshot to path, and nothing here waits for or checks that write.
		Application.CaptureScreenshot(path);
		return;
	}

	public void askForReviewDontAskAgain(string message) {
        if(fxSupportManager.askForReviewDontAskAgainEvent != null) {
			fxSupportManager.askForReviewDontAskAgainEvent();
		}
	}

    /// <summary>
    /// Returns true only when the Java instance was reached and askForReviewNow was called. Every
    /// other path returns false with a description in error, and exceptions from the Java calls are
    /// caught and turned into that text.
    /// </summary>
    public bool askForReview(string title, string message, string button_market, string button_later, string button_never, string url, out string error) {

        error = string.Empty;

		try {
			if (Application.platform == RuntimePlatform.Android) {
				using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport")) {
					if(klass != null) {
						using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance")) {
							if(instance != null) {
								instance.Call("askForReviewNow", title, message, button_market, button_later, button_never, url);
                                return true;
							} else {
                                error = "instance is null!";
								zalleZo.Error(new Exception(error));
							}
						}
					} else {
                        error = "klass is null!";
						zalleZo.Error(new Exception(error));
					}
				}
			}
            
            error = "Target platform does not support 'Rate Me' dialog";
            return false;

		} catch (Exception exception) {
			error = exception.ToString();
            return false;
		}
    }
}
