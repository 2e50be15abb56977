/*
 * Mutable holders for two or three values; the constructor sets every item and the public setters
 * can replace them later.
 */
namespace EMMA
{
    public class Pair<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public Pair(T1 item1, T2 item2)
        {
            this.Item1 = item1;
            this.Item2 = item2;
        }
    }

    /// <summary>
    /// Takes three type parameters, so it is a separate generic type from the two-value Pair.
    /// </summary>
    public class Pair<T1, T2, T3>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }

        public Pair(T1 item1, T2 item2, T3 item3)
        {
            this.Item1 = item1;
            this.Item2 = item2;
            this.Item3 = item3;
        }
    }
}
