/*
 * Builds and juggles the scene canvases that UI forms are attached to: a main canvas, a pre-made
 * next canvas, a top canvas, and one bubble canvas per bubble layer. Opening a form that needs a
 * screenshot pushes a new active canvas, saves the old one on a disabled stack, and attaches the
 * form one frame after the screenshot. Removing the active canvas pops and re-shows the last saved
 * one, or rebuilds the main canvases when none are saved. UIFormManager is a lazily created
 * singleton that forwards calls to the inner logic, which form proxies also share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFormManager
{
	public class UIFormManagerInternalLogic
	{
		private Canvas _mainCanvas;

		private Canvas _topCanvas;

		private Canvas _activeCanvas;

		/// <summary>
		/// Created ahead of time so that pushing a canvas promotes this one and only then
		/// instantiates its replacement.
		/// </summary>
		private Canvas _nextCanvas;

		private List<Canvas> _bubblesCanvases = new List<Canvas>();

		private List<Canvas> _disabledCanvases = new List<Canvas>();

		/// <summary>
		/// Counter used only to name clones "Canvas 1", "Canvas 2" and so on; it is never reset.
		/// </summary>
		public int _canvasId = 1;

		private UIScreenshoter _topCanvasScreenshoter;

		/// <summary>
		/// Pending delayed attach coroutines keyed by the caller's id, so they can be cancelled
		/// with KillAttachFormRoutine.
		/// </summary>
		private Dictionary<int, Job> _attachFormJobs = new Dictionary<int, Job>();

		public List<Canvas> BubblesCanvases
		{
			get
			{
				return _bubblesCanvases;
			}
		}

		public Canvas TopCanvas
		{
			get
			{
				return _topCanvas;
			}
		}

		public UIFormManagerInternalLogic()
		{
			// Needs a UICamera in the scene; without one, InstantiateCanvas returns null and the
			// main canvas stays null.
			SetMainCanvasAsActive();
		}

		private void SetMainCanvasAsActive()
		{
			CreateMainAndNextCanvas();
			CreateTopCanvas();
			CreateBubbleCanvases();
		}

		private void CreateBubbleCanvases()
		{
			// The guard keeps repeated rebuilds from duplicating bubble canvases; an early return
			// inside the loop leaves only the canvases made so far.
			if (_bubblesCanvases.Count > 0)
			{
				return;
			}
			if (!MonoSingleton<ResourcesManager>.isInstantinated)
			{
				MonoSingleton<ResourcesManager>.Create();
			}
			GameObject gameObject = ResourcesManager.GetPrefab("UIPrefabs/", "BubblesCanvas", string.Empty, string.Empty);
			if (gameObject == null)
			{
				return;
			}
			List<string> bubblesLayers = UIFormManager.BubblesLayers;
			for (int i = 0; i < bubblesLayers.Count; i++)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
				if (gameObject2 == null)
				{
					return;
				}
				Canvas component = gameObject2.GetComponent<Canvas>();
				if (component == null)
				{
					return;
				}
				// Names follow the index in BubblesLayers, such as BubblesCanvas0 for
				// "MainBubbles".
				component.name = string.Format("{0}{1}", "BubblesCanvas", i.ToString());
				component.worldCamera = MonoSingleton<GameCamera>.get.BubblesCamera;
				component.gameObject.layer = LayerMask.NameToLayer(bubblesLayers[i]);
				_bubblesCanvases.Add(component);
			}
		}

		private void CreateMainAndNextCanvas()
		{
			// Unlike the top and bubble canvases, there is no guard here, so each call makes a
			// fresh main and next canvas.
			_mainCanvas = InstantiateCanvas();
			if (!(_mainCanvas == null))
			{
				_mainCanvas.name = "MainCanvas";
				_mainCanvas.gameObject.tag = "MainCanvas";
				_activeCanvas = _mainCanvas;
				_nextCanvas = InstantiateCanvas();
			}
		}

		private void CreateTopCanvas()
		{
			if (!(_topCanvas != null))
			{
				_topCanvas = InstantiateCanvas();
				if (!(_topCanvas == null))
				{
					_topCanvas.name = "TopCanvas";
					_topCanvas.worldCamera = GameObject.FindGameObjectWithTag("TopCamera").GetComponent<Camera>();
					_topCanvas.gameObject.layer = LayerMask.NameToLayer("Top");
				}
			}
		}

		public int DisabledCanvasesCount()
		{
			return _disabledCanvases.Count;
		}

		private Canvas AddCanvas()
		{
			// Pushes the current active canvas, promotes the pre-made next canvas to active, and
			// keeps the new clone as next. The returned value is the new next canvas, so callers
			// read _activeCanvas instead.
			Canvas canvas = InstantiateCanvas();
			SaveDisabledCanvas(_activeCanvas);
			SetActiveCanvas(_nextCanvas);
			_nextCanvas = canvas;
			return _nextCanvas;
		}

		private Canvas InstantiateCanvas()
		{
			UICamera uICamera = UnityEngine.Object.FindObjectOfType<UICamera>();
			if (uICamera == null)
			{
				return null;
			}
			// Each canvas is a clone of the UICamera's FormCanvas and renders through that camera.
			Canvas canvas = UnityEngine.Object.Instantiate(uICamera.FormCanvas);
			canvas.gameObject.name = "Canvas " + _canvasId;
			_canvasId++;
			canvas.worldCamera = uICamera.GetComponent<Camera>();
			return canvas;
		}

		private void SaveDisabledCanvas(Canvas canvas)
		{
			if (!(canvas == null))
			{
				_disabledCanvases.Add(canvas);
			}
		}

		private void DisableCanvases()
		{
			Canvas[] array = _disabledCanvases.ToArray();
			foreach (Canvas canvas in array)
			{
				// Canvases are hidden but stay in the list, so EnableNextCanvas can show them
				// again later.
				canvas.gameObject.SetActive(false);
			}
		}

		private void SetActiveCanvas(Canvas canvas)
		{
			_activeCanvas = canvas;
		}

		private void EnableNextCanvas(Canvas canvas)
		{
			// A canvas that is not the active one is only dropped from the saved stack, and
			// nothing is re-shown.
			if (_activeCanvas != canvas)
			{
				_disabledCanvases.Remove(canvas);
				return;
			}
			if (_disabledCanvases.Count == 0)
			{
				SetMainCanvasAsActive();
			}
			else
			{
				// Last in, first out: with active C3 and saved [Main, C2], removing C3 makes C2
				// active and leaves [Main].
				int index = _disabledCanvases.Count - 1;
				_activeCanvas = _disabledCanvases[index];
				_disabledCanvases.RemoveAt(index);
			}
			if (!(_activeCanvas == null))
			{
				_activeCanvas.gameObject.SetActive(true);
			}
		}

		internal void RemoveCanvas(Canvas canvas)
		{
			EnableNextCanvas(canvas);
			// The main and top canvases are never destroyed, though EnableNextCanvas above still
			// runs for them.
			if (!(canvas == null) && !(canvas == _mainCanvas) && !(canvas == _topCanvas))
			{
				ClearScreenshoterForCanvas(canvas);
				UnityEngine.Object.Destroy(canvas.gameObject);
			}
		}

		private void ClearScreenshoterForCanvas(Canvas canvas)
		{
			UIScreenshoter[] componentsInChildren = canvas.GetComponentsInChildren<UIScreenshoter>(true);
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].Clear();
				}
			}
		}

		internal void RemoveActiveCanvas()
		{
			RemoveCanvas(_activeCanvas);
		}

		internal void RemoveForm(UIForm form, bool removeCanvas)
		{
			// The root is looked up before the form is destroyed; a form with no parent gives
			// null, so no canvas is removed.
			Transform parent = GetParent(form);
			if (form != null)
			{
				UnityEngine.Object.Destroy(form.gameObject);
			}
			if (removeCanvas && parent != null)
			{
				RemoveCanvas(parent.GetComponent<Canvas>());
			}
		}

		private Transform GetParent(UIForm form)
		{
			if (form == null)
			{
				return null;
			}
			GameObject gameObject = form.gameObject;
			Transform transform = null;
			// Walks up to the topmost ancestor, which is where canvases are instantiated.
			while (gameObject.transform.parent != null)
			{
				transform = gameObject.transform.parent;
				gameObject = transform.gameObject;
			}
			return transform;
		}

		internal GameObject CreateForm(Type formType)
		{
			// The prefab is found by the type's short name, not its full name.
			GameObject gameObject = ResourcesManager.FindPrefabForForm(formType.Name);
			if (gameObject == null)
			{
				return null;
			}
			return UnityEngine.Object.Instantiate(gameObject);
		}

		private void InternalAttachOrCreateForm(UIForm form, Type formType, Action<UIForm> cb, Canvas parent)
		{
			GameObject gameObject = null;
			if (form == null)
			{
				gameObject = CreateForm(formType);
				if (gameObject == null)
				{
					zalleZo.Error(this, string.Format("Failed to create form of type {0}", formType));
					// Failures still invoke the callback, passing null, so callers always hear
					// back.
					OnFormCreated(cb, null);
					return;
				}
				form = gameObject.GetComponent<UIForm>();
				if (form == null)
				{
					zalleZo.Error(this, string.Format("Can't find UIForm conponent of form {0}", formType));
					OnFormCreated(cb, null);
					return;
				}
			}
			if (parent != null)
			{
				RectTransform component = form.GetComponent<RectTransform>();
				UIScreenshoter componentInChildren = parent.GetComponentInChildren<UIScreenshoter>();
				// On a pushed canvas holding a screenshot, the form goes under the screenshoter as
				// its second child. Main and top canvases always take the form directly.
				if (componentInChildren != null && parent != _mainCanvas && parent != _topCanvas)
				{
					component.SetParent(componentInChildren.transform, false);
					component.SetSiblingIndex(1);
				}
				else
				{
					component.SetParent(parent.transform, false);
				}
			}
			OnFormCreated(cb, form);
		}

		public Canvas AttachFormOrCreate(UIForm formInstance, Type formType, int id, Action<UIForm> formAttachedCallback, bool needScreenshot = false, string canvasName = "", Action beforeFormCreatedCallback = null)
		{
			// A form that already has a parent is not moved; the callback runs and no canvas is
			// returned.
			if (formInstance != null && formInstance.transform.parent != null)
			{
				OnFormCreated(formAttachedCallback, formInstance.GetComponent<UIForm>());
				return null;
			}
			if (needScreenshot)
			{
				// The new canvas receives the screenshot. Once the screenshot is taken, older
				// canvases are hidden, the pre-create callback runs, and the attach coroutine
				// starts under this id. If MakeScreenshot returns null, none of these callbacks is
				// registered and the form is never attached.
				AddCanvas();
				Canvas newParent = _activeCanvas;
				List<Action> list = new List<Action>();
				list.Add(DisableCanvases);
				list.Add(delegate
				{
					if (beforeFormCreatedCallback != null)
					{
						beforeFormCreatedCallback();
					}
					_attachFormJobs[id] = Job.make(AttachFormRoutine(formInstance, formType, id, formAttachedCallback, newParent));
				});
				List<Action> afterScreenshotCallbacks = list;
				MakeScreenshot(newParent, afterScreenshotCallbacks);
				return _activeCanvas;
			}
			bool param = AddCanvasIfNeeded();
			Canvas canvas = null;
			// "MainCanvas" and "TopCanvas" map to the stored canvases, any other non-empty name is
			// looked up by tag, and an empty name means the active canvas.
			if (canvasName == "MainCanvas")
			{
				canvas = _mainCanvas;
			}
			else if (canvasName == "TopCanvas")
			{
				canvas = _topCanvas;
			}
			else
			{
				canvas = ((!string.IsNullOrEmpty(canvasName)) ? GetCanvas(canvasName) : _activeCanvas);
			}
			InternalAttachOrCreateForm(formInstance, formType, formAttachedCallback, canvas);
			// A canvas is returned only when none was active and one had to be pushed for this
			// call.
			return (!param) ? null : canvas;
		}

		private IEnumerator AttachFormRoutine(UIForm formInstance, Type formType, int id, Action<UIForm> cb, Canvas canvas)
		{
			// Waits one frame before attaching, then drops the finished job from the table.
			yield return null;
			InternalAttachOrCreateForm(formInstance, formType, cb, canvas);
			_attachFormJobs.Remove(id);
		}

		internal void KillAttachFormRoutine(int id)
		{
			// An unknown id is ignored.
			Job valueOrDefault = _attachFormJobs.GetValueOrDefault(id, null);
			if (valueOrDefault != null)
			{
				JobHelper.kill_job(valueOrDefault);
				_attachFormJobs.Remove(id);
			}
		}

		private Canvas GetCanvas(string canvasName)
		{
			GameObject gameObject = GameObject.FindGameObjectWithTag(canvasName);
			if (gameObject == null)
			{
				zalleZo.Warn(this, "Canvas is null");
				return null;
			}
			return gameObject.GetComponent<Canvas>();
		}

		private bool AddCanvasIfNeeded()
		{
			if (_activeCanvas == null)
			{
				AddCanvas();
				return true;
			}
			return false;
		}

		private static void OnFormCreated(Action<UIForm> cb, UIForm form)
		{
			if (cb != null)
			{
				cb(form);
			}
		}

		internal void MakeTopCanvasScreenshot(List<Action> afterScreenshotCallbacks = null, bool blur = true)
		{
			// Only one top-canvas screenshoter exists at a time; the previous one is destroyed
			// first.
			ReleaseTopCanvasScreenshoter();
			_topCanvasScreenshoter = MakeScreenshot(_topCanvas, afterScreenshotCallbacks, blur);
		}

		public void ReleaseTopCanvasScreenshoter()
		{
			if (!(_topCanvasScreenshoter == null))
			{
				UnityEngine.Object.Destroy(_topCanvasScreenshoter.gameObject);
				_topCanvasScreenshoter = null;
			}
		}

		internal UIScreenshoter MakeScreenshot(Canvas parentCanvas, List<Action> afterScreenshotCallbacks = null, bool blur = true)
		{
			// Returns null, with no callbacks registered, if the UICamera singleton or its holder
			// prefab is missing or no parent canvas is given.
			if (!MonoSingleton<UICamera>.isInstantinated || MonoSingleton<UICamera>.get.ScreenshotHolder == null || parentCanvas == null)
			{
				return null;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(MonoSingleton<UICamera>.get.ScreenshotHolder);
			UIScreenshoter component = gameObject.GetComponent<UIScreenshoter>();
			component.name = string.Format("ScreenShoter_of_{0}", parentCanvas.name);
			component.SetBlur(blur);
			component.SaveParentCanvas(parentCanvas);
			if (afterScreenshotCallbacks != null)
			{
				// Callbacks are registered in list order.
				for (int i = 0; i < afterScreenshotCallbacks.Count; i++)
				{
					component.AddAfterScreenshotCallback(afterScreenshotCallbacks[i]);
				}
			}
			return component;
		}

		internal void AttachBubble(GameObject bubble, string layerName)
		{
			for (int i = 0; i < BubblesCanvases.Count; i++)
			{
				if (BubblesCanvases[i].gameObject.layer == LayerMask.NameToLayer(layerName))
				{
					RectTransform component = bubble.GetComponent<RectTransform>();
					if (component != null)
					{
						// World position is kept while reparenting; a layer name that matches no
						// bubble canvas leaves the bubble where it is.
						component.SetParent(BubblesCanvases[i].transform, true);
					}
					break;
				}
			}
		}

		internal void SetActiveBubbleCanvas(string layerName)
		{
			for (int i = 0; i < BubblesCanvases.Count; i++)
			{
				if (!(BubblesCanvases[i] == null))
				{
					// Shows only the canvas on the named layer; an unknown name matches no layer,
					// so every bubble canvas is hidden.
					BubblesCanvases[i].gameObject.SetActive(BubblesCanvases[i].gameObject.layer == LayerMask.NameToLayer(layerName));
				}
			}
		}

		internal RectTransform GetTransformByNameInActiveCanvas(string formName, string name)
		{
			if (_activeCanvas == null || string.IsNullOrEmpty(formName) || string.IsNullOrEmpty(name))
			{
				return null;
			}
			UIForm[] componentsInChildren = _activeCanvas.GetComponentsInChildren<UIForm>(true);
			if (componentsInChildren == null)
			{
				return null;
			}
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				// Matches by substring, so "Shop" matches a clone named "ShopForm(Clone)". The
				// search stops at the first matching form even if no child has the exact name.
				if (componentsInChildren[i].name.Contains(formName))
				{
					RectTransform[] componentsInChildren2 = componentsInChildren[i].GetComponentsInChildren<RectTransform>(true);
					for (int j = 0; j < componentsInChildren2.Length; j++)
					{
						if (componentsInChildren2[j].name == name)
						{
							return componentsInChildren2[j];
						}
					}
					return null;
				}
			}
			return null;
		}
	}

	public const string MAIN_CANVAS = "MainCanvas";

	public const string TOP_CANVAS = "TopCanvas";

	public const string TOP_CANVAS_LAYER = "Top";

	public const string BLANK_CANVAS = "BlankCanvas";

	public const string BUBBLE_CANVAS = "BubblesCanvas";

	/// <summary>
	/// List order sets each bubble canvas's index and name suffix.
	/// </summary>
	public static List<string> BubblesLayers = new List<string>
	{
		"MainBubbles",
		"AsteroidBubblesSquadWar",
		"AsteroidBubbles"
	};

	private static UIFormManager _instance = null;

	private UIFormManagerInternalLogic _internalLogic = new UIFormManagerInternalLogic();

	public static UIFormManager Instance
	{
		get
		{
			// The first access builds the inner logic and its canvases, so the scene must already
			// contain the cameras those canvases need.
			Create();
			return _instance;
		}
	}

	private UIFormManager()
	{
	}

	public static void Create()
	{
		if (_instance == null)
		{
			_instance = new UIFormManager();
		}
	}

	public int DisabledCanvasesCount()
	{
		return _internalLogic.DisabledCanvasesCount();
	}

	public UIFormProxy GetFormProxy(Type formType)
	{
		// Each call returns a new proxy, but all proxies share one inner logic and its canvas
		// stack.
		return new UIFormProxy(formType, _internalLogic);
	}

	public void SetActiveBubbleCanvas(string layerName)
	{
		_internalLogic.SetActiveBubbleCanvas(layerName);
	}

	internal void AttachBubble(GameObject bubble, string layerName)
	{
		_internalLogic.AttachBubble(bubble, layerName);
	}

	internal void MakeTopCanvasScreenshot(List<Action> afterScreenshotCallbacks = null, bool blur = true)
	{
		_internalLogic.MakeTopCanvasScreenshot(afterScreenshotCallbacks, blur);
	}

	public void ReleaseTopCanvasScreenshoter()
	{
		_internalLogic.ReleaseTopCanvasScreenshoter();
	}

	public RectTransform GetTransformByNameInActiveCanvas(string formName, string name)
	{
		return _internalLogic.GetTransformByNameInActiveCanvas(formName, name);
	}

	public Canvas GetTopCanvas()
	{
		return _internalLogic.TopCanvas;
	}
}
