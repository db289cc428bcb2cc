/*
 * Kinds of sprite: plain, bordered, font, system font or tiled; Sprite is zero.
 */
namespace PureGUI
{
	public enum PureStateType
	{
		Sprite,
		SpriteBorder,
		SpriteFont,
		SpriteSysFont,
		SpriteTile
	}
}
