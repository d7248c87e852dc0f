/*
 * Turns the bottom navigation bar's shifting animation on or off. It writes a private field of the
 * bar's first child menu view through Java reflection, then sets each item's own shifting mode and
 * asks the menu view to redraw. If the first child is not a menu view, nothing changes. Any
 * exception ends the method quietly, and whatever steps already ran stay in effect.
 */
using System;
using Android.Support.Design.Widget;
using Android.Support.Design.Internal;
using Android.Widget;
using Java.Lang.Reflect;
using Android.Content;

namespace Traffic_Assistant 
{
    public static class BottomNavigationViewUtils
    {
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            try
            {
                var menuView = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;
                if (menuView == null)
                {
                    return;
                }

                var shiftingMode = menuView.Class.GetDeclaredField("mShiftingMode");

                shiftingMode.Accessible = true;
                shiftingMode.SetBoolean(menuView, enableShiftMode);
                shiftingMode.Accessible = false;
                shiftingMode.Dispose();

                for (int i = 0; i < menuView.ChildCount; i++)
                {
                    var item = menuView.GetChildAt(i) as BottomNavigationItemView;
                    if (item != null)
                    {
                        item.SetShiftingMode(enableItemShiftMode);
                        // Re-applying each item's checked state keeps the selected item
                        // highlighted after its shifting mode changes.
                        item.SetChecked(item.ItemData.IsChecked);
                    }
                }

                menuView.UpdateMenuView();
            }
            catch (Exception)
            {
            }
        }
    }
}
