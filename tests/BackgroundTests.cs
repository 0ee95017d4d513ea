/*
 * Drives the Preferences screen, the background sync started by an intent or by its alarm, and the
 * reopening of the last table on a new launch, all through the device. summary reads a
 * preference's value from the screen, choose_interval picks an auto-sync interval, and
 * change_rows_listeners counts the handlers on a private static event through reflection. The
 * background test changes preferences and Wi-Fi state step by step, so the notification log and
 * held alarms it checks depend on the order of the earlier steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using zbase_xplat;

namespace Tests
{
    /// <summary>
    /// Issue 7 through the app on the device: the Preferences screen, the background sync service
    /// and its alarm, and reopening the last table on a new launch.
    /// </summary>
    [Collection("process")]
    public class BackgroundTests : AppFixture
    {
        /// <summary>
        /// Intent action that starts the background sync service.
        /// </summary>
        private const string SyncAction = "com.lanvadex.zbaseSyncService";

        /// <summary>
        /// The text shown under a preference's title on the Preferences screen.
        /// </summary>
        private string summary(string title)
        {
            List<string> lines = device.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // The value is the line right after the quoted title; if the title is absent IndexOf
            // gives -1 and the screen's first line is returned.
            return lines[lines.IndexOf("\"" + title + "\"") + 1];
        }

        private static int change_rows_listeners()
        {
            // Reads the private static field event_change_rows of zbase by reflection; a null
            // delegate means no handlers and counts as 0.
            Delegate listeners = (Delegate)typeof(zbase).GetField("event_change_rows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return listeners == null ? 0 : listeners.GetInvocationList().Length;
        }

        private void choose_interval(string entry)
        {
            device.Tap("Auto-sync interval");
            device.Tap(entry);
        }

        [Fact]
        public void preferences_show_and_save_defaults_and_the_sync_item_follows_auto_sync()
        {
            Assert.Contains("#syncButton", device.Screen());
            device.PickMenuItem("Preferences");
            Assert.Equal("Preferences", device.Title);
            Assert.Equal(new[] { "\"Not set\"", "\"Not set\"", "\"Not set\"", "\"Never\"" },
                new[] { "Default server", "Default user", "Default scheme", "Auto-sync interval" }.Select(summary));
            Assert.Contains("[ ] Sync on Wi-Fi only", device.Screen());

            device.Tap("Default user");
            device.Type("EditText", "admin");
            device.Tap("button1");
            Assert.Equal("\"admin\"", summary("Default user"));
            choose_interval("Every 15 minutes");
            Assert.Equal("\"Every 15 minutes\"", summary("Auto-sync interval"));
            device.Tap("Sync on Wi-Fi only");

            device.Back();
            // While an auto-sync interval is set the action bar has no sync button; choosing Never
            // brings it back.
            Assert.DoesNotContain("#syncButton", device.Screen());
            device.PickMenuItem("Preferences");
            Assert.Equal("\"admin\"", summary("Default user"));
            Assert.Equal("\"Every 15 minutes\"", summary("Auto-sync interval"));
            Assert.Contains("[x] Sync on Wi-Fi only", device.Screen());
            choose_interval("Never");
            device.Back();
            Assert.Contains("#syncButton", device.Screen());
        }

        [Fact]
        public void background_sync_runs_by_intent_or_alarm_and_keeps_to_wifi_unless_forced()
        {
            server_exec("stock", "CREATE TABLE parts (id INTEGER PRIMARY KEY, name TEXT);");
            sync_new("shop");
            sync_new("stock");
            device.Tap("items");
            // Reopening the same table from the drawer must not add another change_rows handler,
            // so the count is taken before and compared after.
            int listeners = change_rows_listeners();
            device.AppIcon();
            device.Tap("items");
            Assert.Equal(listeners, change_rows_listeners());
            server_exec("shop", "INSERT INTO items (name) VALUES ('Plum');");

            device.SendIntent(SyncAction);
            Assert.Contains("\"Plum\"", device.Screen());
            // One sync intent syncs both DBFiles in turn under one notification, which is then
            // cancelled; no alarm is held while the interval is Never.
            Assert.Equal(new[] { "posted 1456: Syncing DBFiles: Syncing shop", "posted 1456: Syncing DBFiles: Syncing stock", "cancelled 1456" },
                device.NotificationLog);
            Assert.Empty(device.HeldAlarms);

            device.PickMenuItem("Preferences");
            device.Tap("Sync on Wi-Fi only");
            choose_interval("Every 15 minutes");
            device.Back();
            device.Wifi = false;
            server_exec("shop", "INSERT INTO items (name) VALUES ('Quince');");
            device.SendIntent(SyncAction);
            // With Wi-Fi only on and Wi-Fi off, the intent syncs nothing and the log gains no
            // entries.
            Assert.DoesNotContain("\"Quince\"", device.Screen());
            Assert.Equal(3, device.NotificationLog.Count);

            // The force extra syncs despite Wi-Fi being off; the 15-minute interval now holds one
            // alarm.
            device.SendIntent(SyncAction, new Dictionary<string, object> { { "force", true } });
            Assert.Contains("\"Quince\"", device.Screen());
            Assert.Single(device.HeldAlarms);

            device.Wifi = true;
            server_exec("auth", "UPDATE users SET password = 'changed';");
            Assert.Equal(1, device.FireAlarms());
            // [^2] is the second-to-last log entry, the failure post; no notification stays shown
            // afterwards and the alarm is still held.
            Assert.Equal("posted 1456: Syncing DBFiles: Sync failed: 712: authentication failed", device.NotificationLog[^2]);
            Assert.Empty(device.Notifications);
            Assert.Single(device.HeldAlarms);
        }

        [Fact]
        public void relaunch_reopens_the_last_table_with_sort_and_filter_or_forgets_it_when_gone()
        {
            sync_new("shop");
            device.Tap("items");
            device.Tap("name");
            device.PickMenuItem("Filter");
            device.Type("et_filter", "'ea'");
            device.Tap("button1");

            device.Relaunch();
            Assert.Equal("shop > items", device.Title);
            string screen = device.Screen();
            Assert.Contains("\"↓ name\"", screen);
            Assert.Contains("\"Pear\"", screen);
            Assert.DoesNotContain("\"Apple\"", screen);

            device.AppIcon();
            device.Tap("delete_button");
            device.Tap("button1");
            device.Relaunch();
            // After the DBFile is deleted the remembered table is forgotten: even once shop is
            // synced again, a relaunch shows the drawer instead of the table.
            Assert.Contains("Drawer:", device.Screen());
            sync_new("shop");
            device.Relaunch();
            Assert.Contains("Drawer:", device.Screen());
            Assert.NotEqual("shop > items", device.Title);
        }
    }
}
