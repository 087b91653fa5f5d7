// Stand-in for the UI dispatcher of Windows.ApplicationModel.Core and Windows.UI.Core. There is no
// UI thread here: RunAsync runs the handler at once on the calling thread.
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Idle = -2, Low = -1, Normal = 0, High = 1 }

    public delegate void DispatchedHandler();

    public sealed class CoreDispatcher
    {
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            try
            {
                agileCallback();
                return Task.CompletedTask.AsAsyncAction();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex).AsAsyncAction();
            }
        }
    }

    public sealed class CoreWindow
    {
        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
    }
}

namespace Windows.ApplicationModel.Core
{
    public sealed class CoreApplicationView
    {
        public Windows.UI.Core.CoreWindow CoreWindow { get; } = new Windows.UI.Core.CoreWindow();
    }

    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }
}
