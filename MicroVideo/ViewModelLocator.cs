/*
 * Supplies view models to bindings; each property read builds a new instance, so no two reads
 * share one.
 */
namespace MicroVideo
{
    public class ViewModelLocator
    {
        public MainViewModel MainViewModel
        {
            get
            {

                return new MainViewModel();
            }
        }

        public ScreenCaptureViewModel ScreenCaptureViewModel
        {
            get
            {

                return new ScreenCaptureViewModel();
            }
        }
    }
}
