/*
 * Shows a fixed help page inflated from its layout; the parameterless constructor lets the
 * fragment manager recreate it.
 */
using AndroidX.Fragment.App;
using Android.Views;

namespace Traffic_Assistant.Fragments
{
    public class HelpFragment8 : Fragment
    {
        public HelpFragment8()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.layout_HelpFragment8, container, false);
        }

        //newInstance constructor for creating fragment with arguments
        public static HelpFragment8 NewInstance(string text)
        {
            var fragment = new HelpFragment8();
            var bundle = new Android.OS.Bundle();
            bundle.PutString("msg", text);
            // Arguments must be set before the fragment is attached; the bundle carrying the "msg"
            // text is kept when the fragment is recreated.
            fragment.Arguments = bundle;
            return fragment;
        }
    }
}
