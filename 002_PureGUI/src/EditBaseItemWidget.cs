/*
 * Shows one placeable object in a base-editor list, with level and count text and a selectable
 * background. Icons are pooled in the shared EditObjectData.IconsPool, keyed by IconPath or, when
 * that is empty, by the class id as text. When a Refresh brings a new key, the current icon is
 * deactivated and queued back under its old key. A pooled or new icon is then taken for the new
 * key, and its transform is copied from the IconSettings placeholder.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using PureGUI;

[System.Serializable]
public class EditBaseItemWidget : PureScrollItem
{
    public PureLORLEBEXLabelWidget       LevelText;
    public PureLORLEBEXLabelWidget       CountText;
    public PureSprite               IconSettings;
    public PureWidget               NormalStateBack;
    public PureWidget               SelectedStateBack;

    public EditWidgetState          State
    { 
        get { return state; }
        set 
        { 
            this.state = value; 

            NormalStateBack.Active = state == EditWidgetState.Normal;
            SelectedStateBack.Active = state == EditWidgetState.Selected;
        }
    }

    public override void Refresh( IScrollItemData data )
    {
        EditObjectData objData = data as EditObjectData;

        LevelText.TextWithColor = string.Format( GlobalConstants.FormBaseEditorConstants.LevShot, objData.Level );
        // A level of 0 or below hides the level text.
        LevelText.Active        = objData.Level > 0;
        
        CountText.TextWithColor = string.Format( GlobalConstants.DialogStrings.XCountFormat, ( PureTextHelper.ToDigitNumber( objData.Objects.Count ) ) );

        SetupIcon( objData );

        State = objData.State;
    }

    void SetupIcon( EditObjectData objData )
    {
        string iconKey = ( string.IsNullOrEmpty( objData.IconPath ) ) ? objData.ClassId.ToString() : objData.IconPath;

        // The same key keeps the current icon and only reapplies its placement.
        if( !string.IsNullOrEmpty( iconKey ) && iconKey != _lastIconKey )
        {
            ReturnToIconsPoolBeforeIconSet();
            GameObject icon = ControlIconSetupByPool( objData, iconKey );
            RememberLastIconSet( iconKey, icon );
        }

        if( _lastIcon != null )
        {
            SetSettingsToIcon( _lastIcon, IconSettings );

            _lastIcon.SetActive( true );
        }
    }

    /// <summary>
    /// A null icon clears both fields, so the next Refresh returns nothing to the pool and tries to
    /// set the icon again.
    /// </summary>
    void RememberLastIconSet( string iconKey, GameObject iconObj )
    {
        if( !string.IsNullOrEmpty( iconKey ) && iconObj != null )
        {
            _lastIconKey = iconKey;
            _lastIcon = iconObj;
        }
        else
        {
            _lastIconKey = null;
            _lastIcon = null;
        }
    }

    void ReturnToIconsPoolBeforeIconSet()
    {
        if( string.IsNullOrEmpty( _lastIconKey ) || _lastIcon == null ) return;
        // Only keys already in the pool accept returns; GetIconFromPool creates each key's queue
        // on its first lookup.
        if( !EditObjectData.IconsPool.ContainsKey( _lastIconKey ) ) return;

        GameObject icon = _lastIcon;
        icon.SetActive( false );

        Queue<GameObject> objects = EditObjectData.IconsPool[ _lastIconKey ];

        objects.Enqueue( icon );

    }

    GameObject ControlIconSetupByPool( EditObjectData editItem, string iconKey )
    {
        GameObject cachedIcon   = GetIconFromPool( iconKey );
        GameObject icon         = ( cachedIcon == null ) 
                ? icon = FormUtility.SetIcon( iconKey, IconSettings.gameObject.layer )
                : cachedIcon;

        return icon;
    }

    /// <summary>
    /// Copies parent, position, size, depth and alignment from the placeholder and turns on
    /// ResizeContent. It returns false and changes nothing when the icon has no PureSprite.
    /// </summary>
    bool SetSettingsToIcon( GameObject icon, PureSprite settings )
    {
        PureSprite iconSprite = icon.GetComponent< PureSprite >();

        if( iconSprite == null ) return false;
        
        iconSprite.Transform.Parent      = settings.Transform.Parent;
        iconSprite.Transform.X           = settings.Transform.X;
        iconSprite.Transform.Y           = settings.Transform.Y;
        iconSprite.Transform.Width       = settings.Transform.Width;
        iconSprite.Transform.Height      = settings.Transform.Height;
        iconSprite.Transform.Depth       = settings.Transform.Depth;
        iconSprite.Transform.Align       = settings.Transform.Align;

        iconSprite.Transform.ResizeContent = true;

        iconSprite.Transform.UpdateTransform();

        return true;
    }

    /// <summary>
    /// The first lookup of a key adds an empty queue and returns null, so the caller builds a new
    /// icon with FormUtility.SetIcon.
    /// </summary>
    GameObject GetIconFromPool( string iconKey )
    {
        if( !EditObjectData.IconsPool.ContainsKey( iconKey ) )
        {
            EditObjectData.IconsPool.Add( iconKey, new Queue< GameObject >() );

            return null;
        }

        return EditObjectData.IconsPool[ iconKey ].Count > 0 ? EditObjectData.IconsPool[ iconKey ].Dequeue() : null;
    }

    [SerializeField]
    private EditWidgetState         state;
    /// <summary>
    /// Key and object of the icon this widget currently holds; both are null before the first icon
    /// is set.
    /// </summary>
    private string                  _lastIconKey;
    private GameObject              _lastIcon;
}
