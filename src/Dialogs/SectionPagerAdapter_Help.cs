/*
 * Pager adapter for the help dialog. It creates its nine help pages once, in the constructor, and
 * the order in which they are added is the order the tabs show them.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Traffic_Assistant.Fragments;

namespace Traffic_Assistant
{
    public class SectionPagerAdapter : FragmentPagerAdapter
    {
        private List<AndroidX.Fragment.App.Fragment> fragments;
        /// <summary>
        /// Fixed from the list size at construction, so Count stays 9.
        /// </summary>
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
            this.fragments = new List<AndroidX.Fragment.App.Fragment>();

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

        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            // Returns the stored instance for a position from 0 to 8; it does not create a new
            // fragment.
            return fragments[position];
        }
    }
}
