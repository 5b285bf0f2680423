namespace Veldelix.API.Basic
{
    /// <summary>
    /// A pair of values, sent by Warn as the system key and the text.
    /// </summary>
    public class KeyValue<TK, TV>
    {
        public TK Key { get; set; }
        public TV Value { get; set; }
        public KeyValue(TK key, TV value)
        {
            Key = key;
            Value = value;
        }
    }
}
