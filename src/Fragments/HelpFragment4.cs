/*
 * Shows one fixed help page by inflating its layout resource. The factory stores the given text in
 * the fragment's arguments under "msg", and Android keeps those arguments when it recreates the
 * fragment.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace Traffic_Assistant.Fragments
{
    public class HelpFragment4 : Fragment
    {
        public HelpFragment4()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false leaves attaching the view to the container to the fragment manager,
            // which adds the returned view itself.
            return inflater.Inflate(Resource.Layout.HelpFragment4, container, false);
        }

        public static HelpFragment4 NewInstance(string text)
        {
            var fragment = new HelpFragment4() { Arguments = new Bundle() };
            fragment.Arguments.PutString("msg", text);

            return fragment;
        }
    }
}
