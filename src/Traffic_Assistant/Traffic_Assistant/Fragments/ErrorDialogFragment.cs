using AndroidX.Fragment.App;

namespace Traffic_Assistant.Fragments
{
    internal class ErrorDialogFragment : DialogFragment
    {
        public ErrorDialogFragment(DialogFragment dialog)
        {
            Dialog = dialog;
        }

        public DialogFragment Dialog { get; private set; }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
