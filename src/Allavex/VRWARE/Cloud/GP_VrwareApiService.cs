using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud
{
    /// <summary>
    /// Both Unity message methods here are empty, so the component has no runtime effect.
    /// </summary>
    public class GP_VrwareApiService : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
        }
        
        // Update is called once per frame
        void Update()
        {
        
        }
    }
}
