/*
 * Drives a list's touch behaviour through ItemTouchHelper: vertical drags reorder rows, and
 * horizontal swipes reveal a coloured panel labelled edit (positive dX) or delete (negative dX).
 * OnChildDraw stores its latest arguments in fields and attaches a touch handler. When the finger
 * lifts, that handler raises SwipeActionEvent if the row had moved past a third of its width. It
 * then sets swipeBack, so the next ConvertToAbsoluteDirection reports no direction and the row
 * springs back. Drags report every move through DragActionEvent with ended false, and ClearView
 * sends one final event with ended true when the position changed.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using System;
using System.Text;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public class SwipeController : ItemTouchHelper.Callback
    {
        //Add swipe disalbing funcionality
        public bool SwipeLeftDisabled = false;
        /// <summary>
        /// SwipeLeftDisabled blocks positive dX and this flag blocks negative dX; a blocked
        /// direction is neither drawn nor reported as a swipe action.
        /// </summary>
        public bool SwipeRightDisabled = false;


        public event SwipeActionHandler SwipeActionEvent;
        /// <summary>
        /// Set by the touch handler on finger-up or cancel, and consumed by the next
        /// ConvertToAbsoluteDirection call.
        /// </summary>
        private bool swipeBack = false;

        private ButtonsState buttonShowedState = ButtonsState.GONE;
        private ButtonVisualState buttonVisualState = ButtonVisualState.NONACTIVE;
        private RectF buttonInstance = null;
        /// <summary>
        /// Recomputed as a third of the row width on each draw; 300 only applies before the first
        /// draw.
        /// </summary>
        private float buttonWidth = 300;
        /// <summary>
        /// Arguments of the latest OnChildDraw call; the touch handler reads _viewHolder and
        /// _recyclerView, and drawText reads _dX.
        /// </summary>
        Canvas _c;
        RecyclerView _recyclerView;
        RecyclerView.ViewHolder _viewHolder;
        float _dX;
        float _dY;
        int _actionState;
        bool _isCurrentlyActive;

        public event EventHandler DragTreshold;
        public event DragActionHandler DragActionEvent;
        /// <summary>
        /// -1 means no drag is in progress; dragFrom keeps the first position of a drag while
        /// dragTo follows the latest target.
        /// </summary>
        private int dragFrom = -1;
        private int dragTo = -1;

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            // Up and down enable drag reordering; left and right enable the swipe panels.
            const int dragFlags = ItemTouchHelper.Up | ItemTouchHelper.Down;
            const int swipeFlags = ItemTouchHelper.Left | ItemTouchHelper.Right;
            return MakeMovementFlags(dragFlags, swipeFlags);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            if (dragFrom == -1)
                dragFrom = viewHolder.BindingAdapterPosition;

            dragTo = target.BindingAdapterPosition;
            // Returning false tells ItemTouchHelper the item was not moved here; each intermediate
            // move is only reported through DragActionEvent with ended false.
            DragActionEvent?.Invoke(viewHolder.BindingAdapterPosition, target.BindingAdapterPosition, false);
            return false;
        }

        /// <summary>
        /// Swipe actions are raised from the touch handler instead of here.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {

        }

        public override int ConvertToAbsoluteDirection(int flags, int layoutDirection)
        {
            // Reset at once so only the single release after a lift is suppressed; later swipes
            // get the normal direction.
            if (swipeBack)
            {
                swipeBack = false;
                return 0;
            }
            return base.ConvertToAbsoluteDirection(flags, layoutDirection);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);
            // A final event is raised only when the drag changed position. For example, dragging
            // from 2 over 3 to 4 raises (2, 4, true), while dragging back to 2 raises nothing.
            if (dragFrom != -1 && dragTo != -1 && dragFrom != dragTo)
            {
                DragActionEvent?.Invoke(dragFrom, dragTo, true);
            }
            // Reset so the next drag records its own start.
            dragFrom = dragTo = -1;
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder,
            float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            // Blocked directions return before base.OnChildDraw, so the row is not moved and no
            // panel is drawn.
            if (SwipeLeftDisabled && dX > 0)
            {
                buttonShowedState = ButtonsState.GONE;
                buttonVisualState = ButtonVisualState.NONACTIVE;
                return;
            }
            if (SwipeRightDisabled && dX < 0)
            {
                buttonShowedState = ButtonsState.GONE;
                buttonVisualState = ButtonVisualState.NONACTIVE;
                return;
            }
            this._c = c;
            this._recyclerView = recyclerView;
            this._viewHolder = viewHolder;
            this._dX = dX;
            this._dY = dY;
            this._actionState = actionState;
            this._isCurrentlyActive = isCurrentlyActive;
            // Integer division of the row width; a 1000 pixel row gives a threshold of 333.
            buttonWidth = viewHolder.ItemView.Width / 3;
            if (dX > 0)
            {
                buttonShowedState = ButtonsState.LEFT_VISIBLE;
            }
            else if (dX < 0)
            {
                buttonShowedState = ButtonsState.RIGHT_VISIBLE;
            }
            else buttonShowedState = ButtonsState.GONE;

            // During a drag, each frame with more than 20 pixels of vertical offset raises
            // DragTreshold again.
            if (actionState == ItemTouchHelper.ActionStateDrag)
            {
                if (Math.Abs(dY) > 20)
                {
                    DragTreshold?.Invoke(this, EventArgs.Empty);
                }
                base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            }
            if (actionState == ItemTouchHelper.ActionStateSwipe)
            {
                if (buttonShowedState != ButtonsState.GONE)
                {
                    // The panel becomes active once the row has moved past the threshold. With a
                    // threshold of 333, dX 400 gives LEFT_ACTIVE, dX -400 gives RIGHT_ACTIVE, and
                    // dX -200 stays NONACTIVE.
                    if (dX > buttonWidth)
                        buttonVisualState = ButtonVisualState.LEFT_ACTIVE;
                    else  if(dX < -buttonWidth)
                        buttonVisualState = ButtonVisualState.RIGHT_ACTIVE;
                    else
                        buttonVisualState = ButtonVisualState.NONACTIVE;

                    base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                }
                else
                {
                    // The handler is attached only while the swipe offset is zero. Removing it
                    // first keeps it subscribed only once across repeated draws.
                    this._recyclerView.Touch -= RecyclerView_Touch;
                    this._recyclerView.Touch += RecyclerView_Touch;
                }
                drawButtons(this._c, this._viewHolder);
            }
            
        }

        private void RecyclerView_Touch(object sender, View.TouchEventArgs e)
        {
            // Only finger-up or cancel ends the gesture. At that point the active visual state
            // picks the action for the remembered row, and the handler detaches itself.
            swipeBack = e.Event.Action == MotionEventActions.Cancel || e.Event.Action == MotionEventActions.Up;
            if (swipeBack)
            {
                if (buttonVisualState == ButtonVisualState.LEFT_ACTIVE && !SwipeLeftDisabled)
                {
                    SwipeActionEvent?.Invoke(this._viewHolder.BindingAdapterPosition, SwipeAction.LEFT);
                }
                if (buttonVisualState == ButtonVisualState.RIGHT_ACTIVE && !SwipeRightDisabled)
                {
                    SwipeActionEvent?.Invoke(this._viewHolder.BindingAdapterPosition, SwipeAction.RIGHT);
                }
                this._recyclerView.Touch -= RecyclerView_Touch;
            }
            // Leaving Handled false lets the RecyclerView keep processing the touch.
            e.Handled = false;
        }

        private void drawButtons(Canvas c, RecyclerView.ViewHolder viewHolder)
        {
            RectF buttonInstance = null;
            float radius = 16;

            var itemView = viewHolder.ItemView;
            Paint p = new Paint();
            Paint border = new Paint();

            border.SetStyle(Paint.Style.Stroke);
            border.Color = Android.Graphics.Color.White;
            border.StrokeWidth = 10;
            this.buttonInstance = null;
            if (buttonShowedState == ButtonsState.LEFT_VISIBLE || buttonShowedState == ButtonsState.RIGHT_VISIBLE)
            {
                // The panel fills the row inset by 5 pixels on each side. Its colour shows whether
                // releasing now triggers an action: primary colour for LEFT_ACTIVE, red for
                // RIGHT_ACTIVE, gray otherwise.
                buttonInstance = new RectF(itemView.Left + 5, itemView.Top + 5, itemView.Right - 5, itemView.Bottom - 5);

                //Set background color
                if (buttonVisualState == ButtonVisualState.LEFT_ACTIVE)
                    p.Color = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.my_primary));
                else if (buttonVisualState == ButtonVisualState.RIGHT_ACTIVE)
                    p.Color = Color.Red;
                else
                    p.Color = Color.Gray;
                c.DrawRoundRect(buttonInstance, radius, radius, p);

                // A white 10 pixel border is stroked over the same rounded rectangle after the
                // fill.
                c.DrawRoundRect(buttonInstance, radius, radius, border);

                //Set the Text
                if (buttonShowedState == ButtonsState.LEFT_VISIBLE)
                {
                    drawText(Android.App.Application.Context.Resources.GetString(Resource.String.swipe_edit).ToUpper(), c, buttonInstance);
                }
                else
                {
                    drawText(Android.App.Application.Context.Resources.GetString(Resource.String.swipe_delete).ToUpper(), c, buttonInstance);
                }             
            }

            // Holds the last drawn rectangle, or null when no panel was shown.
            this.buttonInstance = buttonInstance;
        }

        private void drawText(string text, Canvas c, RectF button)
        {
            float textSize = Android.App.Application.Context.Resources.GetDimension(Resource.Dimension.default_text_size);
            Paint p = new Paint();
            p.Color = Color.White;
            p.AntiAlias = true;
            p.TextSize = textSize;

            var textWidth = p.MeasureText(text);
            // Text follows the moving row edge. With a positive dX it ends a quarter button width
            // left of dX. With a negative dX it starts past the panel width; for example, panel
            // 990, dX -400 and button width 333 put it at x = 673. The baseline sits half a text
            // size below the panel centre.
            if (buttonShowedState == ButtonsState.LEFT_VISIBLE)
                c.DrawText(text, _dX - textWidth - (buttonWidth / 4), (button.CenterY() + (textSize / 2)), p);
            else if (buttonShowedState == ButtonsState.RIGHT_VISIBLE)
                c.DrawText(text, _dX + button.Width() + (buttonWidth / 4), (button.CenterY() + (textSize / 2)), p);
        }

        enum ButtonsState
        {
            GONE,
            LEFT_VISIBLE,
            RIGHT_VISIBLE
        }

        enum ButtonVisualState
        {
            LEFT_ACTIVE,
            RIGHT_ACTIVE,
            NONACTIVE,
        }
        public delegate void SwipeActionHandler(int position, SwipeAction action);

        /// <summary>
        /// ended is false for each intermediate move and true only for the single event ClearView
        /// sends when a drag ends at a new position.
        /// </summary>
        public delegate void DragActionHandler(int oldPosition, int newPosition, bool ended);
    }


}
