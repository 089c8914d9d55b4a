/*
 * Each member's number equals its percentage, and InspectorName sets its label in the Unity
 * Inspector. None is zero.
 */
using UnityEngine;

namespace Allavex.Framework.Graphics
{
    public enum SpriteAtlasVariantSize
    {
        None = 0,
        [InspectorName("100%")] Size_100 = 100,
        [InspectorName("125%")] Size_125 = 125,
        [InspectorName("150%")] Size_150 = 150,
        [InspectorName("175%")] Size_175 = 175,
        [InspectorName("200%")] Size_200 = 200,
    }
}
