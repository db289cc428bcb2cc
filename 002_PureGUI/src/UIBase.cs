/*
 * Base for UI screens that keeps named logical groups of widget GameObjects and switches whole
 * groups on or off by name. Unity cannot serialize a Dictionary, so the groups are kept in the
 * _logicalGroups list. That list is rebuilt into the logicalGroups dictionary after
 * deserialization and refilled from it before serialization. It also caches its RectTransform in
 * Awake and finds descendant RectTransforms by name. When the static disableMasks flag is set,
 * Start turns off all child Masks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBase : UIBehaviour, ISerializationCallbackReceiver
{
	[SerializeField]
	[HideInInspector]
	private List<LogicalGroup> _logicalGroups;
	private RectTransform _transform;
	public static bool disableMasks = false;
	public Dictionary<string, LogicalGroup> logicalGroups = new Dictionary<string, LogicalGroup>();
	[SerializeField]
	public UISounds SoundTag;

	// Properties
	public RectTransform rectTransform
	{
		get
		{
			return this._transform;
		}
	}

	// Methods
	protected override void Awake()
	{
		base.Awake();
		this.InitRectTransform();
	}

	/// <summary>
	/// Unlike LogicalGroup.Enabled, these methods leave each group's _enabled flag unchanged.
	/// </summary>
	public void DisableAllLogicalGroups()
	{
		foreach (KeyValuePair<string, LogicalGroup> kvp in this.logicalGroups)
		{
			foreach (GameObject w in kvp.Value.widgets)
			{
				// Destroyed widgets compare equal to null in Unity, so they are skipped.
				if (w != null)
				{
					w.SetActive(false);
                }
			}
		}
	}

	public void DisableLogicalGroup(string name)
	{
		// Unknown group names are ignored.
		if (this.logicalGroups.ContainsKey(name))
		{
			foreach (GameObject w in this.logicalGroups[name].widgets)
			{
				if (w != null)
				{
					w.SetActive(false);
				}
			}
		}
	}

	public void DisableLogicalGroups(params string[] names)
	{
		foreach (string name in names)
		{
			this.DisableLogicalGroup(name);
		}
	}

	public void EnableAllLogicalGroups()
	{
		foreach (KeyValuePair<string, LogicalGroup> kvp in this.logicalGroups)
		{
			foreach (GameObject w in kvp.Value.widgets)
			{
				if (w != null)
				{
					w.SetActive(true);
				}
			}
		}
	}

	public void EnableLogicalGroup(string name)
	{
		if (this.logicalGroups.ContainsKey(name))
		{
			foreach (GameObject w in this.logicalGroups[name].widgets)
			{
				if (w != null)
				{
					w.SetActive(true);
				}
			}
		}
	}

	public void EnableLogicalGroups(params string[] names)
	{
		foreach (string name in names)
		{
			this.EnableLogicalGroup(name);
		}
	}

	public RectTransform GetTransformByName(string transformName)
	{
		if (base.name == transformName)
		{
			return this.rectTransform;
        }

		// Passing true includes inactive objects, and the result also contains this object. The
		// first match in that order is returned, or null when none matches.
		RectTransform[] trs = base.GetComponentsInChildren<RectTransform>(true);

		for (int i = 0; i < trs.Length; i++)
		{
			if (trs[i].name == transformName)
			{
				return trs[i];
			}
        }

		return null;
	}

	public void InitRectTransform()
	{
		this._transform = base.GetComponent<RectTransform>();
	}

	public void OnAfterDeserialize()
	{
		this.logicalGroups = new Dictionary<string, LogicalGroup>();
		foreach (LogicalGroup gr in this._logicalGroups)
		{
			string groupName = gr.name;
			// Dictionary.Add throws on a duplicate name, so group names in the serialized list
			// must be unique.
			this.logicalGroups.Add(groupName, gr);
		}
	}

	public void OnBeforeSerialize()
	{
		// A fresh list is built each time, so groups removed from the dictionary do not stay in
		// the saved data.
		this._logicalGroups = new List<LogicalGroup>();
		foreach (KeyValuePair<string, LogicalGroup> kvp in this.logicalGroups)
		{
			this._logicalGroups.Add(kvp.Value);
		}
	}

	protected override void Start()
	{
		if (disableMasks)
		{
			Mask[] masks = base.gameObject.GetComponentsInChildren<Mask>(true);
			foreach (Mask mask in masks)
			{
				mask.enabled = false;
			}
		}
	}

	// Nested Types
	[Serializable]
	public class LogicalGroup
	{
		[SerializeField]
		public string name;
		[SerializeField]
		public List<GameObject> widgets;
		[SerializeField]
		private bool _enabled = true;

		// Constructors
		public LogicalGroup(string name)
		{
			this.name = name;
			this.widgets = new List<GameObject>();
		}

		// Properties
		public bool Enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				// Applies the value to every non-null widget at once, even when it is unchanged.
				this._enabled = value;
				foreach (GameObject w in this.widgets)
				{
					if (w != null)
					{
						w.SetActive(this._enabled);

                    }
				}
			}
		}
	}
}
