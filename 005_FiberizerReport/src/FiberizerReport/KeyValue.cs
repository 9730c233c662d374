/*
 * Holds a key and its value in read-only fields that only the constructor sets.
 */
namespace FiberizerReport
{
    public class KeyValue<TKey, TValue>
    {
        public readonly TKey key;
        public readonly TValue value;

        public KeyValue(TKey key, TValue value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
