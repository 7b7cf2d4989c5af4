/*
 * Contract for a config pane placed by grid row, column and spans. It takes a stream quality
 * string and reports whether it spans.
 */
namespace WinSpotMonitor.ViewModels.Interfaces
{
    public interface ICameraConfigPaneViewModel
    {
        int DisplayRow { get; set; }
        int DisplayColumn { get; set; }
        int DisplayRowSpan { get; set; }
        int DisplayColumnSpan { get; set; }


        void SetStreamQuality(string streamQuality);

        bool IsSpanning();
    }
}
