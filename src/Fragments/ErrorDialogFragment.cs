/*
 * Hosts a prebuilt Android dialog in a DialogFragment, so the fragment manager controls when it is
 * shown and dismissed.
 */
using AndroidX.Fragment.App;

namespace Traffic_Assistant.Fragments
{
    internal class ErrorDialogFragment : DialogFragment
    {
        public ErrorDialogFragment()
        {
        }

        public ErrorDialogFragment(Android.App.Dialog dialog)
        {
            Dialog = dialog;
        }

        public new Android.App.Dialog Dialog { get; private set; }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            // Without a stored dialog, as after the parameterless constructor, the base class
            // builds a default one.
            return Dialog ?? base.OnCreateDialog(savedInstanceState);
        }
    }
}
