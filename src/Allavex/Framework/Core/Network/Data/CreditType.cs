/*
 * Names the credit kinds, and a field that is never set holds Unknown, the zero value.
 */
namespace Allavex.Framework.Core.Network.Data
{
    public enum CreditType
    {
        Unknown,
        User,
        Admin
    }
}
