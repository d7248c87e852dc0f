/*
 * Stores typed values in the app's default shared preferences and whole objects as JSON files in
 * the application data folder, and turns delays, speeds and seconds into colors and display text.
 * Each preference write commits synchronously. SaveObject and LoadObject each wait up to five
 * seconds on one shared semaphore before touching a file. Both report failures to App Center
 * Crashes instead of throwing.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Traffic_Assistant
{
    public static class Settings
    {
        /// <summary>
        /// Single-slot semaphore: SaveObject and LoadObject both wait on it around their file
        /// access and release it in finally.
        /// </summary>
        private static SemaphoreSlim _lock = new SemaphoreSlim(1,1);

        public static void SaveValue(String key, String value)
        {
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutString(key, value);
            // Commit writes synchronously and blocks until the value is persisted, unlike Apply,
            // so the value is stored once SaveValue returns.
            editor.Commit();
        }

        public static void SaveValue(String key, bool value)
        {
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public static void SaveValue(String key, int value)
        {
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        public static void SaveValue(String key, float value)
        {
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutFloat(key, value);
            editor.Commit();
        }

        public static void SaveValue(String key, long value)
        {
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutLong(key, value);
            editor.Commit();
        }

        public static void SaveValue(String key, List<string> value)
        {
            //Save Setting with List<Strings>
            Android.Content.ISharedPreferencesEditor editor = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            // Preferences keep a set, so duplicate strings in the list collapse to one and the
            // order is not kept when the list is loaded again.
            editor.PutStringSet(key, value);
            editor.Commit();
        }

        public static String LoadValueString(String key)
        {
            // A missing key yields an empty string rather than null.
            return AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetString(key, String.Empty);
        }

        public static bool LoadValueBool(String key, bool defaultVal = false)
        {
            return AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean(key, defaultVal);
        }

        public static int LoadValueInt(String key, int defaultVal = 0)
        {
            return AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetInt(key, defaultVal);
        }

        public static long LoadValueLong(String key, long defaultVal = 0)
        {
            return AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetLong(key, defaultVal);
        }

        public static float LoadValueFloat(String key)
        {
            // A missing key yields 0; unlike the other loaders, the caller cannot choose the
            // default.
            return AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetFloat(key, 0);
        }

        public static List<string> LoadValueStringSet(String key)
        {
            // Copies the stored set into a new list; a missing key gives an empty list.
            return new List<string>(AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetStringSet(key, new List<String>()));
        }

        public static async Task SaveObject<T>(String fileName, T dataToSave)
        {
            // ConfigureAwait(false) lets the rest of the method run on a thread-pool thread
            // instead of the caller's context.
            await _lock.WaitAsync(5000).ConfigureAwait(false);

            try
            {
                var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileName);
                // TypeNameHandling.All writes $type metadata so LoadObject, which uses the same
                // setting, can rebuild members declared as base or interface types with their
                // concrete types; the two settings must stay the same or loading breaks.
                var sets = new JsonSerializerSettings
                {
                     TypeNameHandling = TypeNameHandling.All
                };

                 var contentToWrite = JsonConvert.SerializeObject(dataToSave, sets);
                // FileMode.Create replaces any existing file, and FileShare.None stops other opens
                // of the file while it is being written.
                using (var file = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var strm = new StreamWriter(file))
                    await strm.WriteAsync(contentToWrite).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a caller awaiting SaveObject cannot
                // tell that the save failed.
                Crashes.TrackError(ex);
            }
            finally
            {
                _lock.Release();
            }
        }

        public static async Task<T> LoadObject<T>(string fileName)
        {
            await _lock.WaitAsync(5000).ConfigureAwait(false);
            try
            {
                var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileName);

                var serializer = new JsonSerializer();
                serializer.TypeNameHandling = TypeNameHandling.All;
                // A missing file makes File.OpenText throw, which is caught below.
                using (var sw = File.OpenText(filePath))
                using (var reader = new JsonTextReader(sw))
                {
                    return serializer.Deserialize<T>(reader);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // default(T) is null for reference types, so callers get null when the file is
                // missing or cannot be parsed.
                return default(T);
            }
            finally
            {
                _lock.Release();
            }
        }

        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            // Rounds up to the next multiple of d, counted in ticks from midnight of year 1, so
            // multiples align to clock times: 10:07 with 15 minutes becomes 10:15, and 10:15 stays
            // 10:15. The result has DateTimeKind.Unspecified, and a zero d divides by zero.
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }

        public static Android.Graphics.Color GetDelayForeground(int value, int maxValue)
        {
            if (value == 0)
                return Android.Graphics.Color.White;

            if (value >= maxValue)
                return Android.Graphics.Color.Red;

            // Scales value to 0–255; with maxValue 10 and value 4, 255/10*4 = 102.
            int valForeground = (int)((255.0 / maxValue) * value);

            // Adding 50 makes any nonzero value visibly tinted: 102 becomes 152, giving
            // Argb(255,255,103,103), while value 9 scales to 229, caps at 255 and gives pure red.
            valForeground = valForeground < 205 ? valForeground + 50 : 255;

            return Android.Graphics.Color.Argb(255, 255, 255 - valForeground, 255 - valForeground);
        }

        public static Android.Graphics.Color GetColorGreen2Red(int value, int maxValue)
        {
            if (value == 0)
                return Android.Graphics.Color.Green;

            if (value >= maxValue)
                return Android.Graphics.Color.Red;

            int valForeground = (int)((255.0/maxValue) * value);

            valForeground = valForeground < 205 ? valForeground + 50 : 255;

            // With maxValue 10 and value 5: 127 plus 50 is 177, giving Argb(255,177,78,0), an
            // orange between green and red.
            return Android.Graphics.Color.Argb(255, valForeground, 255 - valForeground,0);
        }

        public static Android.Graphics.Color GetSpeedForeground(int value, int maxValue)
        {
            if (value == 0)
                return Android.Graphics.Color.Red;

            if (value >= maxValue)
                return Android.Graphics.Color.Green;

            int valForeground = (int)((255.0 / maxValue) * value);

            // Unlike the two methods above there is no +50 offset; with maxValue 100 and value 50
            // this gives Argb(255,128,127,0).
            return Android.Graphics.Color.Argb(255, 255 - valForeground, valForeground, 0);
        }

        public static int SpeedColorHelper(int freeFlowSpeed, int currentFlowSpeed)
        {
            // A freeFlowSpeed of 0 makes this Infinity, which takes the top color, or NaN when
            // currentFlowSpeed is also 0, which fails every comparison and takes speed_level_0.
            // Free 100 and current 60 gives 0.6, so speed_level_50.
            float percentage = (float)currentFlowSpeed / (float)freeFlowSpeed;
            if (percentage > 0.9)
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_100);
            }
            else if (percentage > 0.7)
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_75); ;
            }
            else if (percentage > 0.5)
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_50); ;
            }
            else if (percentage > 0.3)
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_25); ;
            }
            else if(percentage > 0.15)
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_10); ;
            }
            else
            {
                return AndroidX.Core.Content.ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.speed_level_0); ;
            }
        }

        public static string GetUserTimeFormat(int sec, bool units = true)
        {
            // Anything under 30 seconds rounds down to zero minutes.
            if (sec < 30)
                return "0" + (units ? " min" : "");

            TimeSpan timeSpan = TimeSpan.FromSeconds(sec);

            if (timeSpan.Hours > 0 || timeSpan.Days > 0)
            {
                // Days are folded into hours, so 90061 seconds (1 day, 1 hour, 1 minute) reads "25
                // hr 1"; this branch ignores the units flag and does not round the minutes.
                return (timeSpan.Hours + (timeSpan.Days > 0 ? timeSpan.Days * 24 : 0)).ToString() + " hr " + timeSpan.Minutes.ToString();
            }

            // Rounds to the nearest minute: 150 seconds gives "3 min", and 3599 seconds gives "60
            // min" because Hours is still 0.
            return (timeSpan.Minutes + (timeSpan.Seconds < 30 ? 0 : 1)).ToString() + (units ? " min" : "");
        }
    }
}
