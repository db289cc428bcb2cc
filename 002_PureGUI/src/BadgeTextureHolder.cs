/*
 * Holds sprite arrays for badge backs and fronts, assigned in the Inspector.
 */
using UnityEngine;

public class BadgeTextureHolder : MonoBehaviour {
    public Sprite[] BackSpriteArray;
		public Sprite[] FrontSpriteArray;
        public Sprite[] FrontSingleSprites;
}
