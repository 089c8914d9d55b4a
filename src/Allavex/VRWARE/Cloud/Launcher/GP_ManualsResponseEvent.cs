/*
 * Declares three empty ScriptableObject event types. Each one binds the generic
 * GP_EventBroadcaster to an APIResponse that wraps an array of one payload kind, so assets made
 * from the editor menu can carry that response type between components.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
      using Newtonsoft.Json;
      using UnityEngine;
      using Allavex.Framework.Core.Events;

      /// <summary>
      /// The class body is empty, so all of its behavior comes from the generic base. The attribute
      /// only lets an asset of this type be created from the menu.
      /// </summary>
      [CreateAssetMenu(fileName="GP_ManualsResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_ManualsResponseEvent" )]
      public class GP_ManualsResponseEvent : GP_EventBroadcaster < APIResponse < ManualsData [ ] > >
      {
      }

}

namespace Allavex.VRWARE.Cloud.Launcher
{
      using Newtonsoft.Json;
      using UnityEngine;
      using Allavex.Framework.Core.Events;

      [CreateAssetMenu(fileName="GP_RelatedProductResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_RelatedProductResponseEvent" )]
      public class GP_RelatedProductResponseEvent : GP_EventBroadcaster < APIResponse < RelatedProductData [ ] > >
      {
      }

}

namespace Allavex.VRWARE.Cloud.Launcher
{
      using Newtonsoft.Json;
      using UnityEngine;
      using Allavex.Framework.Core.Events;

      [CreateAssetMenu(fileName="GP_UseCasesResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_UseCasesResponseEvent" )]
      public class GP_UseCasesResponseEvent : GP_EventBroadcaster < APIResponse < UseCasesData [ ] > >
      {
      }

}
