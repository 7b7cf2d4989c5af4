/*
 * Generic contract that exposes a read-only visual state of type T.
 */
namespace WinSpotMonitor.VisualState
{
    public interface IVisualState<T>
    {
        T VisualState { get; }
    }
}
