/*
 * Holds a content string and a content GameObject for a widget as serialized fields with plain
 * accessors.
 */
using System;
using UnityEngine;

namespace PureGUI
{
[Serializable]
[AddComponentMenu("")]
public class PureContent : PureComponent
	{
	[SerializeField]
	string	contentString = null;
	[SerializeField]
	GameObject	contentObject= null;

	public string ContentString
		{
		set	{ this.contentString = value; }
		get	{ return this.contentString; }
		}

	public GameObject ContentObject
		{
		set { this.contentObject= value; }
		get	{ return this.contentObject; }
		}
	}
}
