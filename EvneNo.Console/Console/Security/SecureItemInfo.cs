namespace EvneNo.Console.Security
{
    /// <summary>
    /// Represents a secured element to get permissions for. Can be used to store additional runtime information about an element.
    /// </summary>
    /// <typeparam name="TValue">The type of the wrapped secured element to get permissions for.</typeparam>
    public class SecureItemInfo<TValue>
    {
        /// <summary>
        /// Pairs the secured element with its permission metadata; both are fixed after
        /// construction.
        /// </summary>
        public SecureItemInfo(NameValuePair<TValue> value, PermissionMetadataAttribute metadata)
        {
            NameValue = value;
            Metadata = metadata;
        }

        public NameValuePair<TValue> NameValue { get; private set; }

        public PermissionMetadataAttribute Metadata { get; private set; }
    }
}
