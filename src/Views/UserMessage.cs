/*
 * Custom vertical layout that inflates the UserMessage layout into itself and shows a settable
 * message. Setting Text stores the value, raises PropertyChanged, and copies the text to the inner
 * text view once that view has been found. All three constructors run the same Initialize, which
 * pushes the current Text into the newly inflated view.
 */
using System.ComponentModel;
using System.Collections.Generic;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Microcharts;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;

namespace Traffic_Assistant
{
    public class UserMessage : LinearLayout
    {
        private RelativeLayout baseLayout;
        private TextView userMessageTextView;

        public int Requests;

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");

                // The null check covers the case where the text view has not been found yet;
                // Initialize then applies the stored text.
                if (userMessageTextView != null)
                {
                    userMessageTextView.Text = Text;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Listeners are notified only if at least one has subscribed.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private List<Binding> bindings = new List<Binding>();

        public UserMessage(Context context) : base(context)
        {
            this.Initialize();
        }

        public UserMessage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }

        public UserMessage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.Orientation = Orientation.Vertical;
            // Passing this as the root attaches the inflated views as children, so the
            // FindViewById calls that follow can find them.
            Inflate(base.Context, Resource.Layout.UserMessage, this);
            baseLayout = base.FindViewById<RelativeLayout>(Resource.Id.messageLayout_mainLayout);
            userMessageTextView = base.FindViewById<TextView>(Resource.Id.textView_userMessage);
            userMessageTextView.Text = Text;
        }
    }
}
