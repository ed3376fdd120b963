using Android.App;

namespace SubwayClashRemastered
{
    /// <summary>
    /// The apps dialog that the floating button opens.
    /// </summary>
    public class AppsFragment : DialogFragment
    {
    }
}
