using System.Collections.Generic;
using Android.Support.V4.App;
using Traffic_Assistant.Fragments;

namespace Traffic_Assistant
{
    public class SectionPagerAdapter : FragmentPagerAdapter
    {
        private List<Android.Support.V4.App.Fragment> fragments;
        private int fragmentCount;

        public override int Count
        {
            get
            {
                return fragmentCount;
            }
        }

        public SectionPagerAdapter(FragmentManager fm) : base(fm)
        {
            this.fragments = new List<Android.Support.V4.App.Fragment>();

            fragments.Add(new HelpFragment1());
            fragments.Add(new HelpFragment7());
            fragments.Add(new HelpFragment6());

            fragments.Add(new HelpFragment9());
            fragments.Add(new HelpFragment2());
            fragments.Add(new HelpFragment8());

            fragments.Add(new HelpFragment3());
            fragments.Add(new HelpFragment4());
            fragments.Add(new HelpFragment5());

            fragmentCount = fragments.Count;
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return fragments[position];
        }
    }
}
