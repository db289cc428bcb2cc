/*
 * Fills one label, counter and icon from a FieldInfoData; the icon is looked up through a name
 * mapping and the app's atlas list.
 */
using UnityEngine;


using PureGUI;

public class FieldInfoWidget : MonoBehaviour
{
    /// <summary>
    /// Finds the PureWidget on the same object on first use and caches it.
    /// </summary>
    public PureWidget               Widget
    {
        get 
        { 
            if( _widget == null )
            {
                _widget = gameObject.GetComponent< PureWidget >();
            }

            return _widget;
        }
    }
    public PureLORLEBEXLabelWidget       Label;
    public PureLORLEBEXLabelWidget       Counter;
    public PureSprite               Icon;
    [HideInInspector]
    public bool                     busy;

    private PureWidget              _widget;

    public void         Refresh( FieldInfoData data )
    {
        Label.TextWithColor     = data.GetName();
        Counter.TextWithColor   = data.CounterValue;

        SetupIcon( data );
    }

    /// <summary>
    /// Hides the icon first, so it stays hidden unless the mapping has data.Icon and the atlas
    /// search finds the mapped sprite.
    /// </summary>
    private void         SetupIcon( FieldInfoData data )
    {
        Icon.Active = false;

        if( !GlobalConstants.FieldInfoConstants.IconsMapping.ContainsKey( data.Icon ) ) return;

        exAtlas atlas;
        int spriteIndex;

        if( MonoSingleton< App >.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(
                 GlobalConstants.FieldInfoConstants.IconsMapping[ data.Icon ], out atlas, out spriteIndex ) )
        {
            Icon.NormalState.Sprite.SetSprite( atlas, spriteIndex, false );

            Icon.Active = true;
        }
    }
}
