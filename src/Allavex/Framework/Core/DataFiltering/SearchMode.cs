namespace Allavex.Framework.Core.DataFiltering
{
    /// <summary>
    /// Recursive is first, so an unset SearchMode value falls back to recursive traversal.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Recursively traverses the main model and all nested models to find the property or other type value.
        /// </summary>
        Recursive,

        /// <summary>
        /// Searches for the full property path directly without recursion. 
        /// Example: "Model.IssueName", "Model.NestedModel.IssueName", etc.
        /// </summary>
        DirectPath,

        /// <summary>
        /// Searches for models that contain field or property values.
        /// Example: ["ItemKey", "ItemState", "ItemUser"]
        /// </summary>
        ContainsValue
    }
}
