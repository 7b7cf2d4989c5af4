/*
 * Generic wrapper that pairs a content value of any type with an integer SubId.
 */
namespace WinSpotMonitor
{
    public class CloudContent<T>
    {
        public T Content { get; set; }

        public int SubId { get; set; }
    }
}
