/*
 * Top-bar view that holds a controller reference. Its initialization override does nothing.
 */
using Allavex.Framework.Core.UI;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_TopView : GP_View
    {
        [SerializeField]
        private GP_TopController _controller;

        public override void Func_InitializeView()
        {
        }
    }
}
