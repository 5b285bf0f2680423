namespace Veldelix.API.Basic
{
    /// <summary>
    /// The body that Warn serializes around one item.
    /// </summary>
    public class ItemBody<T>
    {
        public T Item { get; set; }
        public ItemBody(T item)
        {
            Item = item;
        }
    }
}
