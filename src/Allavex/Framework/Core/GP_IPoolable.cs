namespace Allavex.Framework.Core
{
    /// <summary>
    /// A pooled object gets Func_OnSpawn on each exit from the pool and Func_OnDespawn on each
    /// return.
    /// </summary>
    public interface GP_IPoolable
    {
        /// <summary>
        /// Called before moving out of pool
        /// </summary>
        void Func_OnSpawn();
        /// <summary>
        /// Called after moving into pool (returning)
        /// </summary>
        void Func_OnDespawn();
    }
}
