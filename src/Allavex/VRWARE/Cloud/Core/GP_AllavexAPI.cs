/*
 * Declares an empty class with no fields or methods.
 */
namespace Allavex.VRWARE.Cloud.Core
{
    public class GP_AllavexAPI
    {
    }
}
