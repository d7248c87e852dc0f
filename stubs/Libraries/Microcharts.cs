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
    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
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
        /// <summary>As in Microcharts: a set bound never hides an entry (the range always includes the values and zero when unset).</summary>
        public float MinValue { get => Entries.Any() ? Math.Min(minValue ?? 0, Entries.Min(e => e.Value)) : 0; set => minValue = value; }
        public float MaxValue { get => Entries.Any() ? Math.Max(maxValue ?? 0, Entries.Max(e => e.Value)) : 0; set => maxValue = value; }
        public override string ToString() => GetType().Name + ": " + string.Join(", ", Entries.Select(e => e.ToString()));
    }

    public class PointChart : Chart { }

    public class LineChart : PointChart { }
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
