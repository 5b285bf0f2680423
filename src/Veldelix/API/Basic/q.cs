namespace Veldelix.API.Basic
{
    /// <summary>
    /// The body that Warn serializes around one item.
    /// </summary>
    public class q<T>
    {
        public T Item { get; set; }
        public q(T item)
        {
            Item = item;
        }
    }
}
