/*
 * Shows one help screen as an AndroidX fragment by inflating a fixed layout; a static factory
 * builds an instance with a text argument.
 */
using Android.Views;
using AndroidX.Fragment.App;

namespace Traffic_Assistant.Fragments
{
    public class HelpFragment6 : Fragment
    {
        /// <summary>
        /// Android needs this empty constructor to recreate the fragment.
        /// </summary>
        public HelpFragment6()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Passing false leaves attaching the view to the fragment manager.
            return inflater.Inflate(Resource.Layout.layout_HelpFragment6, container, false);
        }

        //newInstance constructor for creating fragment with arguments
        public static HelpFragment6 NewInstance(string text)
        {
            var fragment = new HelpFragment6();
            var bundle = new Android.OS.Bundle();
            bundle.PutString("msg", text);
            // Arguments are kept when the fragment is recreated.
            fragment.Arguments = bundle;
            return fragment;
        }
    }
}
