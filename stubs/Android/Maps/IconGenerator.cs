// Stand-in for maps-utils' IconGenerator (Android.Gms.Maps.Utils.UI): makes a marker bitmap that carries its text, so the map dump shows the label.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Gms.Maps.Utils.UI
{
    public class IconGenerator : Java.Lang.Object
    {
        private Drawable background;
        private int left = 8, top = 8, right = 8, bottom = 8;
        public IconGenerator(Context context) { }
        public void SetBackground(Drawable background) => this.background = background;
        public void SetContentPadding(int left, int top, int right, int bottom) { this.left = left; this.top = top; this.right = right; this.bottom = bottom; }
        public Bitmap MakeIcon() => Make(null);
        public Bitmap MakeIcon(string text) => Make(text);

        private Bitmap Make(string text)
        {
            var paint = new Paint { TextSize = 14 };
            int width = left + right + (int)paint.MeasureText(text ?? ""), height = top + bottom + (text == null ? 0 : (int)paint.TextSize);
            var bitmap = Bitmap.CreateBitmap(System.Math.Max(width, background?.IntrinsicWidth ?? 1), System.Math.Max(height, background?.IntrinsicHeight ?? 1), Bitmap.Config.Argb8888);
            bitmap.Text = text;
            bitmap.ResourceId = background?.ResourceId ?? 0;
            var canvas = new Canvas(bitmap);
            background?.Draw(canvas);
            if (text != null) canvas.DrawText(text, left, top + paint.TextSize, paint);
            return bitmap;
        }
    }
}
