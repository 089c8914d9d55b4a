/*
 * Swaps an Image's sprite and, for SpriteSwap transitions, a Selectable's state sprites for the
 * same-named sprites from a SpriteAtlas. The swap happens on the first OnEnable only. Two public
 * methods let callers assign sprites from the atlas by name afterwards.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Allavex.Framework.Core.Optimization;

namespace Allavex.Framework.Core.UI
{
    public class GP_SpriteAtlasBinder : MonoBehaviour
    {
        [SerializeField] private SpriteAtlas spriteAtlas;
        [SerializeField] private Image image;
        [SerializeField] private Selectable selectable;

        /// <summary>
        /// Set after the first OnEnable pass whether or not the swaps succeeded, so later enables
        /// never repeat the binding.
        /// </summary>
        private bool isBinded;

        public bool IsBinded => isBinded;

        private void OnEnable()
        {
            if (!isBinded)
            {
                try
                {
                    // CanBindTo gates the swap so only sprites that belong to this atlas are
                    // replaced. The lookup is by the current sprite's name.
                    if (image.sprite != null && spriteAtlas.CanBindTo(image.sprite))
                    {
                        // The name is saved first and written back onto the sprite the atlas
                        // returns, so the Image keeps showing the original sprite name.
                        string spriteOriginalName = image.sprite.name;
                        image.sprite = spriteAtlas.GetSprite(image.sprite.name);
                        image.sprite.name = spriteOriginalName;
                    }
                }
                catch { }

                // Each block has its own empty catch, so a failure while binding the Image does
                // not stop the Selectable from being bound, and the reverse.
                try
                {
                    if (selectable != null)
                    {
                        if (selectable.transition == Selectable.Transition.SpriteSwap)
                        {
                            // SpriteState is a struct, so this is a copy; edits take effect only
                            // when it is assigned back to the Selectable after all four states are
                            // handled.
                            SpriteState spriteState = selectable.spriteState;

                            // Highlighted Sprite
                            if (spriteState.highlightedSprite != null && spriteAtlas.CanBindTo(spriteState.highlightedSprite))
                            {
                                string spriteOriginalName = spriteState.highlightedSprite.name;
                                spriteState.highlightedSprite = spriteAtlas.GetSprite(spriteState.highlightedSprite.name);
                                spriteState.highlightedSprite.name = spriteOriginalName;
                            }

                            // Pressed Sprite
                            if (spriteState.pressedSprite != null && spriteAtlas.CanBindTo(spriteState.pressedSprite))
                            {
                                string spriteOriginalName = spriteState.pressedSprite.name;
                                spriteState.pressedSprite = spriteAtlas.GetSprite(spriteState.pressedSprite.name);
                                spriteState.pressedSprite.name = spriteOriginalName;
                            }

                            // Selected Sprite
                            if (spriteState.selectedSprite != null && spriteAtlas.CanBindTo(spriteState.selectedSprite))
                            {
                                string spriteOriginalName = spriteState.selectedSprite.name;
                                spriteState.selectedSprite = spriteAtlas.GetSprite(spriteState.selectedSprite.name);
                                spriteState.selectedSprite.name = spriteOriginalName;
                            }

                            // Disabled Sprite
                            if (spriteState.disabledSprite != null && spriteAtlas.CanBindTo(spriteState.disabledSprite))
                            {
                                string spriteOriginalName = spriteState.disabledSprite.name;
                                spriteState.disabledSprite = spriteAtlas.GetSprite(spriteState.disabledSprite.name);
                                spriteState.disabledSprite.name = spriteOriginalName;
                            }

                            // All four states are written back at once, including any that were
                            // not replaced.
                            selectable.spriteState = spriteState;
                        }
                    }
                }
                catch { }

                isBinded = true;
            }
        }

        public void Func_SetSpriteFromName(string _spriteName)
        {
            // If the atlas has no sprite with this name, the Image keeps its current sprite.
            Sprite sprite = spriteAtlas.GetSprite(_spriteName);

            if (sprite != null)
            {
                image.sprite = sprite;
            }
        }

        /// <summary>
        /// Only the highlighted, pressed and disabled states can be set here; the selected sprite
        /// is left as it is.
        /// </summary>
        public void Func_SetSpriteStateFromName(string _highlightedSpriteName, string _pressedSpriteName, string _disabledSpriteName)
        {
            if (selectable != null)
            {
                if (selectable.transition == Selectable.Transition.SpriteSwap)
                {
                    SpriteState spriteState = selectable.spriteState;

                    // Highlighted Sprite
                    if (_highlightedSpriteName != null)
                    {
                        Sprite highlightedSprite = spriteAtlas.GetSprite(_highlightedSpriteName);

                        if (highlightedSprite != null)
                        {
                            spriteState.highlightedSprite = highlightedSprite;
                        }
                    }

                    // Pressed Sprite
                    if (_pressedSpriteName != null)
                    {
                        Sprite pressedSprite = spriteAtlas.GetSprite(_pressedSpriteName);

                        if (pressedSprite != null)
                        {
                            spriteState.pressedSprite = pressedSprite;
                        }
                    }

                    // Disabled Sprite
                    if (_disabledSpriteName != null)
                    {
                        Sprite disabledSprite = spriteAtlas.GetSprite(_disabledSpriteName);

                        if (disabledSprite != null)
                        {
                            spriteState.disabledSprite = disabledSprite;
                        }
                    }

                    // The modified copy must be assigned back, since changing the local struct
                    // alone has no effect on the Selectable.
                    selectable.spriteState = spriteState;
                }
            }
        }
    }
}
