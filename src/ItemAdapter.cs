/*
 * Binds one address row to each waypoint of a route for a RecyclerView, inflating item_address
 * rows. Row 0 is the start, the last row is the end, and rows between are destinations, each with
 * its own hint. The start row can show the "my position" text instead of the stored address when
 * the selected route starts from GPS. Waypoints that are not valid get an error background.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Traffic_Assistant.Model;
using Traffic_Assistant.ViewModel;

namespace Traffic_Assistant
{
    internal class ItemAdapter : RecyclerView.Adapter
    {
        private Context context;
        private ObservableCollection<Waypoint> items;
        /// <summary>
        /// Read on every bind to check whether the currently selected item, cast to ItemRoute,
        /// starts from GPS.
        /// </summary>
        public MainViewModel Vm => App.Locator.Main;
        private RecyclerView recyclerView;

        public ItemAdapter(Context context, ObservableCollection<Waypoint> items, RecyclerView recyclerView)
        {
            this.context = context;
            this.items = items;
            this.recyclerView = recyclerView;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            Android.Views.View itemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_address, parent, false);
            var vh = new ItemViewHolder(itemView);
            return vh;
        }

        public override int ItemCount => items.Count;


        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var myholder = viewHolder as ItemViewHolder;
            var item = items[myholder.BindingAdapterPosition];
            ArrayAdapter<string> arrayAdapter;
            // Only the start row gets a suggestion list, holding the single "my position" entry;
            // every other row gets an empty list.
            if (position == 0)
            {
                var tempList = new List<string> { context.Resources.GetString(Resource.String.my_position) };
                arrayAdapter = new ArrayAdapter<string>(context, Resource.Layout.support_simple_spinner_dropdown_item, tempList);
            }
            else
            {
                arrayAdapter = new ArrayAdapter<string>(context, Resource.Layout.support_simple_spinner_dropdown_item, new List<string>());
            }
            // With a single waypoint, position 0 is both first and last and gets the start hint,
            // because the first check wins.
            if (position == 0) myholder.addressLayout.Hint = context.Resources.GetString(Resource.String.startAdress);
            else if (position == items.Count - 1)
                myholder.addressLayout.Hint = context.Resources.GetString(Resource.String.endAdress);
            else
            {
                myholder.addressLayout.Hint = context.Resources.GetString(Resource.String.destination);
            }
            myholder.address.Adapter = arrayAdapter;
            // Vm.SelectedItem must be an ItemRoute here; for the start row of a GPS-started route
            // the localized "my position" string replaces the waypoint's address.
            myholder.address.Text = (position == 0 && (Vm.SelectedItem as ItemRoute).StartFromGPS) ? context.Resources.GetString(Resource.String.my_position) : item.WaypointAddress.AddressString;
            // The background shows a waypoint's validity on every bind, so changing IsValid and
            // rebinding the row updates it.
            int resourceId = item.IsValid ? Resource.Drawable.rounded_rect_shape_white : Resource.Drawable.rounded_rect_shape_white_error;
            myholder.baseLayout.Background = ContextCompat.GetDrawable(context, resourceId);
        }

    }
}
