/*
 * Gives each test a fresh temporary root holding a server folder and an app data folder. The
 * constructor publishes the server folder through an environment variable, seeds two SQLite
 * databases there and launches a device. Dispose stops the device, restores the saved variables
 * and deletes the root. The helpers read or write the server databases directly and drive the
 * app's sync dialog.
 */
using System;
using System.IO;
using Android.Host;
using z_sqlite3;

namespace Tests
{
    /// <summary>
    /// The app launched on the stand-in device, with its own data folder and a server folder that
    /// holds auth.db (admin, secret) and shop.db, whose items table has a column of each type.
    /// </summary>
    public abstract class AppFixture : IDisposable
    {
        /// <summary>
        /// Dispose writes these captured values back, even when the variables were unset.
        /// </summary>
        private readonly string _old_home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _old_root = Environment.GetEnvironmentVariable("LANVADEX_SERVER_ROOT");
        /// <summary>
        /// A new GUID for each instance keeps fixtures from sharing folders.
        /// </summary>
        protected readonly string root = Path.Combine(Path.GetTempPath(), "app_" + Guid.NewGuid().ToString("N"));
        protected readonly string server;
        protected Device device;

        protected AppFixture()
        {
            server = Path.Combine(root, "server");
            Directory.CreateDirectory(server);
            NativeEnv.Set("LANVADEX_SERVER_ROOT", server);
            server_exec("auth", "CREATE TABLE users (user TEXT, password TEXT); INSERT INTO users VALUES ('admin', 'secret');");
            server_exec("shop", "CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT NOT NULL, price DECIMAL(10,2) DEFAULT 1.5, born DATE, seen DATETIME, at TIME, ok BIT, pic BLOB, site WEB, mail EMAIL, tel PHONE);"
                + "INSERT INTO items (name, price, born, seen, at, ok, site, mail, tel) VALUES ('Apple', 2.5, '2020-01-02', '2020-01-02 03:04:05.000', '03:04:05.000', 1, 'example.org/shop', 'a@b.c', '555');"
                + "INSERT INTO items (name, price) VALUES ('Pear', 3);");
            device = new Device(Path.Combine(root, "appdata"));
            device.Launch();
        }

        public virtual void Dispose()
        {
            // The device is stopped first, while its data folder under root still exists.
            device.Dispose();
            Environment.SetEnvironmentVariable("HOME", _old_home);
            NativeEnv.Set("LANVADEX_SERVER_ROOT", _old_root);
            Directory.Delete(root, true);
        }

        protected void server_exec(string dbfile, string sql)
        {
            // Each call opens its own connection and closes it on return, so no handle stays open
            // between test steps.
            using (sqlite3 db = sqlite3.open(Path.Combine(server, dbfile + ".db")))
            {
                db.exec(sql);
            }
        }

        protected T server_scalar<T>(string dbfile, string sql)
        {
            using (sqlite3 db = sqlite3.open(Path.Combine(server, dbfile + ".db")))
            {
                return db.query_scalar<T>(sql);
            }
        }

        protected string local_path(string dbfile)
        {
            // This is where the app keeps a synced copy; for example, "shop" gives
            // <appdata>/Documents/dbfiles/shop.db.
            return Path.Combine(device.DataFolder, "Documents", "dbfiles", dbfile + ".db");
        }

        /// <summary>
        /// Syncs a new dbfile through the sync dialog, as a person would.
        /// </summary>
        protected void sync_new(string dbfile, string password = "secret")
        {
            // The steps run in order: open the dialog, fill the server address, dbfile name and
            // password fields by their id paths, then tap button1.
            device.Tap("Sync a New DBFile");
            device.Type("accountRoot/editText_value", "http://localhost");
            device.Type("dbNameRoot/editText_value", dbfile);
            device.Type("passRoot/editText_value", password);
            device.Tap("button1");
        }
    }
}
