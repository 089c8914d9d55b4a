using System;
using System.Reflection;

namespace VRWARE.Cloud.Launcher.Tests
{
    // Sets serialized fields the way a scene or asset file would.
    internal static class TestSupport
    {
        public static T Set<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) { info.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(this object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
