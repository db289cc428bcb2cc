// Stands in for ex2D's exSpriteTile (a renderer that can't be had here): holds the properties that the game sets and reads.
public class exSpriteTile : exSpriteBase
{
}
