// Stand-in for Microcharts (charts drawn with SkiaSharp) and its Android ChartView: a chart keeps its entries and settings,
// and the view prints the chart kind and its entries on the screen dump.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Util;
using SkiaSharp;

namespace Microcharts
{
    public enum LineMode { None, Spline, Straight }
    public enum PointMode { None, Circle, Square }

    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
        public override string ToString()
        {
            var value = Value.ToString("0.##", CultureInfo.InvariantCulture);
            return (Label ?? "") + "=" + value + (string.IsNullOrEmpty(ValueLabel) || ValueLabel == value ? "" : " (" + ValueLabel + ")");
        }
    }

    public abstract class Chart
    {
        private float? minValue, maxValue;
        public IEnumerable<ChartEntry> Entries { get; set; } = new ChartEntry[0];
        public bool IsAnimated { get; set; } = true;
        public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromSeconds(1.5);
        public float Margin { get; set; } = 20;
        public float LabelTextSize { get; set; } = 16;
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public SKColor LabelColor { get; set; } = SKColors.Gray;
        /// <summary>As in Microcharts: a set bound never hides an entry (the range always includes the values and zero when unset).</summary>
        public float MinValue { get => Entries.Any() ? Math.Min(minValue ?? 0, Entries.Min(e => e.Value)) : 0; set => minValue = value; }
        public float MaxValue { get => Entries.Any() ? Math.Max(maxValue ?? 0, Entries.Max(e => e.Value)) : 0; set => maxValue = value; }
        public override string ToString() => GetType().Name + ": " + string.Join(", ", Entries.Select(e => e.ToString()));
    }

    public class PointChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;
        public float PointSize { get; set; } = 14;
    }

    public class LineChart : PointChart
    {
        public LineMode LineMode { get; set; } = LineMode.Spline;
        public float LineSize { get; set; } = 3;
    }

    public class BarChart : PointChart { }
}

namespace Microcharts.Droid
{
    public class ChartView : Android.Views.View
    {
        private Chart chart;
        public ChartView(Context context) : base(context) { }
        public ChartView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Chart Chart { get => chart; set { chart = value; Invalidate(); } }
        public override string Describe() => chart?.ToString();
    }
}

namespace SkiaSharp.Views.Android
{
    public static class Extensions
    {
        public static global::Android.Graphics.Color ToColor(this SKColor color) => global::Android.Graphics.Color.Argb(color.Alpha, color.Red, color.Green, color.Blue);
        public static SKColor ToSKColor(this global::Android.Graphics.Color color) => new SKColor(color.R, color.G, color.B, color.A);
    }
}
