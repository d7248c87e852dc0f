/*
 * Holds one list row's views, looked up by id once when the row view is created, so a RecyclerView
 * adapter can fill the address field and its input layout without searching again.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.TextField;

namespace Traffic_Assistant
{
    internal class ItemViewHolder : RecyclerView.ViewHolder
    {
        public TextInputLayout addressLayout { get; private set; }
        public AutoCompleteTextView address { get; private set; }
        public View baseLayout { get; private set; }

        /// <summary>
        /// On Android, each property is null if the row layout has no view with that id.
        /// </summary>
        public ItemViewHolder(View itemView) : base(itemView)
        {
            addressLayout = itemView.FindViewById<TextInputLayout>(Resource.Id.addressLayout);
            address = itemView.FindViewById<AutoCompleteTextView>(Resource.Id.address);
            baseLayout = itemView.FindViewById<View>(Resource.Id.baseLayout);
        }
    }
}
