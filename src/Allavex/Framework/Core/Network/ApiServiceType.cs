/*
 * Names the API service kinds, and Unknown, as the first member, is the zero default.
 */
namespace Allavex.Framework.Core.Network
{
    public enum ApiServiceType
    {
        Unknown,
        Vrware,
        World
    }
}
