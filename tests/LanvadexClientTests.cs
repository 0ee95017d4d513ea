/*
 * Calls the sync client's static methods directly on a local SQLite file, while a temporary server
 * folder holds the SQLite files the syncs read and write. Each test gets a fresh folder with
 * auth.db holding one login and shop.db holding two items, and HOME and LANVADEX_SERVER_ROOT are
 * pointed there until Dispose restores them and deletes the folder. Tests change local and server
 * files with Exec between calls, then compare both sides with Items and Scalar. Fails checks the
 * code, text and details carried by each LanvadexException.
 */
using System;
using System.IO;
using Lanvadex;
using Xunit;
using z_sqlite3;

namespace Tests
{
    /// <summary>
    /// Tests in the "process" collection do not run in parallel, which these need because they
    /// change environment variables shared by the whole process.
    /// </summary>
    [Collection("process")]
    public class LanvadexClientTests : IDisposable
    {
        private const string Url = "https://sync.example.com/";
        private const string Scheme = "{\"scheme_type\": \"table\", \"table\": \"logins\"}";
        private readonly string dir, server, shop, local, oldHome, oldRoot;

        public LanvadexClientTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "lanvadex_" + Guid.NewGuid().ToString("N"));
            server = Path.Combine(dir, "server");
            shop = Path.Combine(server, "shop.db");
            local = Path.Combine(dir, "local.db");
            Directory.CreateDirectory(server);
            // The client hands the Personal folder ($HOME/Documents) to the library, which wants it to exist.
            Directory.CreateDirectory(Path.Combine(dir, "Documents"));
            oldHome = Environment.GetEnvironmentVariable("HOME");
            oldRoot = Environment.GetEnvironmentVariable("LANVADEX_SERVER_ROOT");
            Environment.SetEnvironmentVariable("HOME", dir);
            // Set through NativeEnv.Set, unlike HOME, and restored the same way in Dispose.
            NativeEnv.Set("LANVADEX_SERVER_ROOT", server);
            Exec(Path.Combine(server, "auth.db"), "CREATE TABLE logins(user TEXT, password TEXT)", "INSERT INTO logins VALUES('ann', 'secret')");
            Exec(shop, "CREATE TABLE items(id INTEGER PRIMARY KEY, name TEXT UNIQUE, qty INTEGER)",
                "INSERT INTO items VALUES(1, 'apple', 3)", "INSERT INTO items VALUES(2, 'pear', 5)");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            NativeEnv.Set("LANVADEX_SERVER_ROOT", oldRoot);
            Directory.Delete(dir, true);
        }

        private void Sync()
        {
            LanvadexClient.Sync(local, null, Url, "shop", Scheme, "ann", "secret");
        }

        private bool SyncQuarantine(long qid)
        {
            return LanvadexClient.SyncQuarantine(local, null, qid, Url, "shop", Scheme, "ann", "secret");
        }

        private static void Exec(string file, params string[] sql)
        {
            using (var db = sqlite3.open(file))
            {
                foreach (var s in sql)
                {
                    db.exec(s);
                }
            }
        }

        private static T Scalar<T>(string file, string sql)
        {
            using (var db = sqlite3.open(file))
            {
                return db.query_scalar<T>(sql);
            }
        }

        private static string Items(string file)
        {
            using (var db = sqlite3.open(file))
            {
                // Each row becomes "id,name,qty", joined by ";" in id order, such as
                // "1,apple,3;2,pear,5".
                return string.Join(";", db.query_one_column<string>("SELECT id || ',' || name || ',' || qty FROM items ORDER BY id"));
            }
        }

        private static LanvadexException Fails(LanvadexResult code, string text, Action call)
        {
            // ThrowsAny also accepts exceptions derived from LanvadexException; the exception is
            // returned so callers can check its details further.
            var e = Assert.ThrowsAny<LanvadexException>(call);
            Assert.Equal((int)code, e.ErrorCode);
            Assert.Equal(text, e.ErrorString);
            Assert.False(string.IsNullOrEmpty(e.ErrorDetails));
            return e;
        }

        [Fact]
        public void Sync_BringsServerTablesAndSendsLocalChanges()
        {
            Sync();
            Assert.Equal("1,apple,3;2,pear,5", Items(local));

            Exec(local, "INSERT INTO items VALUES(3, 'plum', 7)", "UPDATE items SET qty = 4 WHERE id = 1", "DELETE FROM items WHERE id = 2");
            Sync();
            // The local insert, update and delete all reached the server.
            Assert.Equal("1,apple,4;3,plum,7", Items(shop));

            Exec(shop, "UPDATE items SET name = 'quince' WHERE id = 3", "CREATE TABLE notes(body TEXT)", "INSERT INTO notes VALUES('hi')");
            Sync();
            Assert.Equal("1,apple,4;3,quince,7", Items(local));
            Assert.Equal("hi", Scalar<string>(local, "SELECT group_concat(body) FROM notes"));

            Exec(local, "INSERT INTO notes VALUES('yo')");
            Exec(shop, "DROP TABLE items");
            // The local notes row is sent up while the server's dropped items table is removed
            // locally.
            Sync();
            Assert.Equal("hi,yo", Scalar<string>(shop, "SELECT group_concat(body) FROM notes"));
            Assert.Equal(0L, Scalar<long>(local, "SELECT count(*) FROM sqlite_master WHERE name = 'items'"));
        }

        [Fact]
        public void QuarantineSinceLastSync_HoldsChangesAsideUnderNewIds()
        {
            Sync();
            Exec(local, "INSERT INTO items VALUES(3, 'plum', 7)", "DELETE FROM items WHERE id = 1");
            // Quarantining returns the new id and puts the local table back to its last synced
            // state; the next call returns 2.
            Assert.Equal(1L, LanvadexClient.QuarantineSinceLastSync(local, null));
            Assert.Equal("1,apple,3;2,pear,5", Items(local));

            Exec(local, "UPDATE items SET qty = 9 WHERE id = 2");
            Assert.Equal(2L, LanvadexClient.QuarantineSinceLastSync(local, null));
            Assert.Equal("1,apple,3;2,pear,5", Items(local));
            Assert.Equal("1,apple,3;2,pear,5", Items(shop));

            // Syncing quarantine 2 sends only its change, qty 9, and returns false here, where
            // nothing is left out.
            Assert.False(SyncQuarantine(2));
            Assert.Equal("1,apple,3;2,pear,9", Items(shop));
        }

        [Fact]
        public void SyncQuarantine_LeavesOutRejectedRows()
        {
            Sync();
            Exec(local, "INSERT INTO items VALUES(3, 'plum', 7)", "INSERT INTO items VALUES(4, 'fig', 1)", "UPDATE items SET qty = 6 WHERE id = 2");
            long qid = LanvadexClient.QuarantineSinceLastSync(local, null);
            Exec(shop, "INSERT INTO items VALUES(10, 'fig', 2)");
            // Local fig clashes with the server's fig on the UNIQUE name; the call returns true,
            // the other changes are applied and fig 4 is left out, leaving local and server equal.
            Assert.True(SyncQuarantine(qid));
            Assert.Equal("1,apple,3;2,pear,6;3,plum,7;10,fig,2", Items(shop));
            Assert.Equal(Items(shop), Items(local));
            // A quarantine that was already synced can't be synced again.
            Fails(LanvadexResult.InvalidArg, "invalid argument", () => SyncQuarantine(qid));

            Exec(local, "DELETE FROM items WHERE id = 10");
            Assert.False(SyncQuarantine(LanvadexClient.QuarantineSinceLastSync(local, null)));
            Assert.Equal("1,apple,3;2,pear,6;3,plum,7", Items(shop));
            Assert.Equal(Items(shop), Items(local));
        }

        [Fact]
        public void DeleteQuarantine_DropsHeldChanges()
        {
            Sync();
            Exec(local, "INSERT INTO items VALUES(3, 'plum', 7)");
            long qid = LanvadexClient.QuarantineSinceLastSync(local, null);
            LanvadexClient.DeleteQuarantine(local, null, qid);
            // A deleted quarantine can't be synced, and the next plain sync has nothing to send.
            Fails(LanvadexResult.InvalidArg, "invalid argument", () => SyncQuarantine(qid));
            Sync();
            Assert.Equal("1,apple,3;2,pear,5", Items(shop));
            Assert.Equal("1,apple,3;2,pear,5", Items(local));
        }

        [Fact]
        public void Failures_CarryCodeTextAndDetails()
        {
            Fails(LanvadexResult.AuthenticationFailed, "authentication failed", () => LanvadexClient.Sync(local, null, Url, "shop", Scheme, "ann", "wrong"));
            Fails(LanvadexResult.DbfileNotFound, "dbfile not found", () => LanvadexClient.Sync(local, null, Url, "nosuch", Scheme, "ann", "secret"));
            Fails(LanvadexResult.InvalidDbfileName, "invalid dbfile name", () => LanvadexClient.Sync(local, null, Url, "Shop-1", Scheme, "ann", "secret"));
            Fails(LanvadexResult.InvalidAuthSchemeString, "invalid auth scheme string", () => LanvadexClient.Sync(local, null, Url, "shop", "{\"scheme_type\": \"basic\"}", "ann", "secret"));
            // Pointing the server root at a folder that does not exist makes the client report a
            // network connection failure; the next line restores it.
            NativeEnv.Set("LANVADEX_SERVER_ROOT", Path.Combine(dir, "missing"));
            Fails(LanvadexResult.NetworkConnectionFailed, "network connection failed", Sync);
            NativeEnv.Set("LANVADEX_SERVER_ROOT", server);

            Sync();
            Exec(local, "INSERT INTO items VALUES(3, 'plum', 1)", "INSERT INTO items VALUES(4, 'fig', 1)");
            Exec(shop, "INSERT INTO items VALUES(10, 'fig', 2)");
            byte[] before = File.ReadAllBytes(shop);
            var e = Fails(LanvadexResult.UniqueConstraintViolation, "unique constraint violation", Sync);
            Assert.Contains("UNIQUE constraint failed: items.name", e.ErrorDetails);
            // The unique violation leaves shop.db byte-for-byte unchanged, so the plum insert that
            // came with it is not applied either.
            Assert.Equal(before, File.ReadAllBytes(shop));
        }
    }
}
