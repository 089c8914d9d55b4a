/*
 * Declares three update callbacks that are named after Unity's Update, FixedUpdate and LateUpdate
 * phases.
 */
namespace Allavex.Framework.TaskWrappers
{
    public interface GP_IUniUpdate
    {
        void OnUpdate();
        void OnFixedUpdate();
        void OnLateUpdate();
    }
}
