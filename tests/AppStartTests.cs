/*
 * Drives the app's start-up jobs through the device as a person would: the welcome screen, the
 * drawer listing each synced DBFile with its tables, the dialog that syncs a new DBFile, syncing
 * or deleting one from its drawer row, and the app icon that toggles the drawer. The drawer and
 * field helpers turn the screen text the device reports into values to compare, and local_scalar
 * reads the app's local copy of a DBFile directly. Server tables are created with server_exec
 * before the sync_new calls that need them.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using z_sqlite3;

namespace Tests
{
    /// <summary>
    /// The jobs that work from the app's start, driven on the device as a person would.
    /// </summary>
    [Collection("process")]
    public class AppStartTests : AppFixture
    {
        /// <summary>
        /// Resource-id roots of the sync dialog's five fields, in the order the dialog shows them;
        /// a field's text box is root + "/editText_value" and its clear button root +
        /// "/button_clear".
        /// </summary>
        private static readonly string[] Fields = { "accountRoot", "dbNameRoot", "schemeRoot", "userRoot", "passRoot" };

        /// <summary>
        /// The drawer's lines as the screen shows them, or null while it is closed.
        /// </summary>
        private string[] drawer()
        {
            string[] lines = device.Screen().Split('\n').Select(l => l.Trim()).ToArray();
            int start = Array.IndexOf(lines, "Drawer:");
            // Returns the lines strictly between "Drawer:" and "Content:", or every line after
            // "Drawer:" if no "Content:" follows; with no "Drawer:" line IndexOf gives -1 and the
            // result is null.
            return start < 0 ? null : lines.Skip(start + 1).TakeWhile(l => l != "Content:").ToArray();
        }

        private string field(string root)
        {
            return device.Text(root + "/editText_value");
        }

        private T local_scalar<T>(string dbfile, string sql)
        {
            using (sqlite3 db = sqlite3.open(local_path(dbfile)))
            {
                return db.query_scalar<T>(sql);
            }
        }

        [Fact]
        public void Launch_ShowsWelcome_ListsDbfilesInDrawer_OpensDrawerOnlyWithoutRememberedTable()
        {
            string screen = device.Screen();
            Assert.Equal("Welcome", device.Title);
            Assert.Contains("Welcome to the Lanvadex for SQL Server Test App", screen);
            Assert.Contains("[Sync] #syncButton", screen.Split('\n').Single(l => l.StartsWith("Action bar:")));
            // With nothing synced, the open drawer holds only these three fixed lines.
            Assert.Equal(new[] { "#drawer_contents:", "[Sync a New DBFile] #sync_new_button", "\"DBFiles\"" }, drawer());

            device.Tap("sync your DBFile");
            Assert.Contains("Dialog:", device.Screen());
            Assert.Equal("", field("dbNameRoot"));
            device.Tap("button2");

            server_exec("club", "CREATE TABLE members (id INTEGER PRIMARY KEY, name TEXT); CREATE TABLE fees (id INTEGER PRIMARY KEY, amount REAL);");
            sync_new("shop");
            sync_new("club");
            device.Relaunch();
            Assert.Equal("Welcome", device.Title);
            // After a relaunch the drawer lists club before shop, and fees before members, though
            // shop was synced first; each DBFile row has its own sync and delete buttons.
            Assert.Equal(new[] {
                "#drawer_contents:", "[Sync a New DBFile] #sync_new_button", "\"DBFiles\"",
                "\"club\" #nicename | [icon] #sync_button | [icon] #delete_button", "\"fees\" #text1", "\"members\" #text1",
                "\"shop\" #nicename | [icon] #sync_button | [icon] #delete_button", "\"items\" #text1",
            }, drawer());

            // The opened table is remembered: on the next launch the drawer stays closed and the
            // title names the DBFile and table.
            device.Tap("items");
            device.Relaunch();
            Assert.Null(drawer());
            Assert.Equal("shop > items", device.Title);
        }

        [Fact]
        public void SyncNew_OpensDialogWithSavedDefaults_SyncsAndSavesTheValues()
        {
            device.Tap("Sync a New DBFile");
            // Fields.Select(field) reads the boxes in Fields order, so each expected value lines
            // up with accountRoot, dbNameRoot, schemeRoot, userRoot and passRoot.
            Assert.Equal(new[] { "http://:8080", "", "{ \"scheme_type\": \"table\", \"table\": \"users\" }", "admin", "" }, Fields.Select(field));
            Assert.Contains("[x] Sign in #authCheckBox", device.Screen());
            foreach (string root in Fields)
            {
                device.Type(root + "/editText_value", "typed");
                device.Tap(root + "/button_clear");
                Assert.Equal("", field(root));
            }
            device.Tap("authCheckBox");
            Assert.DoesNotContain("#passRoot", device.Screen());
            device.Tap("authCheckBox");
            Assert.Contains("#passRoot", device.Screen());

            // Spaced differently from the default, this scheme lets the reopened dialog show
            // whether the typed text was saved as is.
            string scheme = "{\"scheme_type\": \"table\", \"table\": \"users\"}";
            device.Type("accountRoot/editText_value", "https://sync.example.org:8443");
            device.Type("dbNameRoot/editText_value", "shop");
            device.Type("schemeRoot/editText_value", scheme);
            device.Type("userRoot/editText_value", "admin");
            device.Type("passRoot/editText_value", "secret");
            device.Tap("button1");

            // Skip(3) drops the three fixed drawer lines, leaving shop's row and its items table.
            Assert.Equal(new[] { "\"shop\" #nicename | [icon] #sync_button | [icon] #delete_button", "\"items\" #text1" }, drawer().Skip(3));
            Assert.Equal(2L, local_scalar<long>("shop", "SELECT count(*) FROM items"));

            // Reopened, the dialog shows the values just used, except the database name, which
            // comes back empty.
            device.PickMenuItem("syncButton");
            Assert.Equal(new[] { "https://sync.example.org:8443", "", scheme, "admin", "secret" }, Fields.Select(field));
            Assert.Contains("[x] Sign in #authCheckBox", device.Screen());

            // club is synced with Sign in unchecked; the next dialog keeps that choice, showing
            // the box unchecked and no password field.
            server_exec("club", "CREATE TABLE members (id INTEGER PRIMARY KEY, name TEXT);");
            device.Tap("authCheckBox");
            device.Type("dbNameRoot/editText_value", "club");
            device.Tap("button1");
            Assert.True(File.Exists(local_path("club")));
            Assert.Contains("\"members\" #text1", drawer());

            device.Tap("Sync a New DBFile");
            Assert.Contains("[ ] Sign in #authCheckBox", device.Screen());
            Assert.DoesNotContain("#passRoot", device.Screen());
        }

        [Fact]
        public void SyncNew_WithoutNameOrWithWrongPassword_ShowsTheErrorAndKeepsNoFile()
        {
            device.Tap("Sync a New DBFile");
            device.Tap("button1");
            Assert.Contains("\"Missing Database Name\"", device.Screen());
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(local_path("shop"))));
            device.Back();

            // The failed sign-in shows the server's error and keeps no local file; a drawer length
            // of 3 means only the fixed lines remain.
            sync_new("shop", "wrong");
            Assert.Contains("\"712: authentication failed\"", device.Screen());
            Assert.False(File.Exists(local_path("shop")));
            Assert.Equal(3, drawer().Length);
        }

        [Fact]
        public void SyncExisting_FromDrawerRow_SendsLocalChangesAndFetchesServerChanges()
        {
            sync_new("shop");
            using (sqlite3 db = sqlite3.open(local_path("shop")))
            {
                db.exec("UPDATE items SET name = 'Plum' WHERE name = 'Pear';");
            }
            server_exec("shop", "INSERT INTO items (name) VALUES ('Fig');");

            device.Tap("sync_button");
            Assert.Equal("shop", field("dbNameRoot"));
            device.Tap("button1");

            Assert.Equal(1L, server_scalar<long>("shop", "SELECT count(*) FROM items WHERE name = 'Plum'"));
            Assert.Equal(1L, local_scalar<long>("shop", "SELECT count(*) FROM items WHERE name = 'Fig'"));
        }

        [Fact]
        public void Delete_FromDrawerRow_AfterConfirmation_CancelKeepsIt()
        {
            sync_new("shop");
            device.Tap("delete_button");
            Assert.Contains("Delete this DBFile from the device?", device.Screen());
            device.Tap("Cancel");
            Assert.True(File.Exists(local_path("shop")));
            Assert.Contains("\"items\" #text1", drawer());

            device.Tap("delete_button");
            device.Tap("button1");
            Assert.False(File.Exists(local_path("shop")));
            Assert.Equal(3, drawer().Length);
        }

        [Fact]
        public void AppIcon_OpensAndClosesDrawer_TitleFollows()
        {
            // The drawer is open at launch, so the first tap closes it and the second reopens it,
            // the title switching between Welcome and DBFiles.
            device.AppIcon();
            Assert.Null(drawer());
            Assert.Equal("Welcome", device.Title);
            device.AppIcon();
            Assert.NotNull(drawer());
            Assert.Equal("DBFiles", device.Title);

            sync_new("shop");
            device.Tap("items");
            Assert.Null(drawer());
            Assert.Equal("shop > items", device.Title);
            device.AppIcon();
            Assert.Equal("DBFiles", device.Title);
            device.AppIcon();
            Assert.Null(drawer());
            Assert.Equal("shop > items", device.Title);
        }
    }
}
