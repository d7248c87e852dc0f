/*
 * Shows a line chart of history items that arrive as JSON in the starting intent's HistoryItems
 * extra; a missing extra or JSON null gives an empty chart. The TimeFlag extra, true by default,
 * picks the title, the colour, the base value read from FreeTravelTime or FreeFlowSpeed, and how
 * value labels and the chart's top are worked out.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Microcharts;
using Microcharts.Droid;
using Newtonsoft.Json;
using SkiaSharp;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    [Activity(Label = "@string/app_name", Theme = "@style/MainDialog")]
    public class ChartDialogActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            List<HistoryItem> history = JsonConvert.DeserializeObject<List<HistoryItem>>(Intent.GetStringExtra("HistoryItems") ?? "[]") ?? new List<HistoryItem>();
            bool timeFlag = Intent.GetBooleanExtra("TimeFlag", true);
            int freeValue = timeFlag ? Intent.GetIntExtra("FreeTravelTime", 0) : Intent.GetIntExtra("FreeFlowSpeed", 0);
            Title = Resources.GetString(timeFlag ? Resource.String.menu_delay : Resource.String.menu_traffic_jam);

            ChartEntry[] entries = history.Select(x => new ChartEntry(x.Value)
            {
                Label = x.Timestamp.ToShortTimeString(),
                ValueLabel = timeFlag ? Settings.GetUserTimeFormat(freeValue + x.Value) : x.Value.ToString(),
                Color = SKColor.Parse(timeFlag ? "#FF4444" : "#33B5E5")
            }).ToArray();
            LineChart chart = new LineChart
            {
                Entries = entries,
                MinValue = 0,
                MaxValue = timeFlag ? (entries.Length > 0 ? entries.Max(x => x.Value) * 1.05f : 1) : System.Math.Max(freeValue, entries.Length > 0 ? entries.Max(x => x.Value) : 1),
                LabelTextSize = 30
            };
            ChartView chartView = new ChartView(this) { Chart = chart };
            SetContentView(chartView);
        }
    }
}
