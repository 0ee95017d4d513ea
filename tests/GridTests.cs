/*
 * Drives the table grid of shop's items table on the device: opening it, sorting, filtering,
 * adding, deleting, editing cells, long-press actions, resizing and rotation. xUnit builds a new
 * instance for each test, so the constructor syncs shop and opens items before each one. grid
 * reads the header and rows from the screen text, local reads values straight from the local shop
 * file, and reopen, filter and pick_datetime repeat common tap sequences. Many tests check the
 * grid and then the stored data, so a view change and its storage are tested together.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;
using z_sqlite3;

namespace Tests
{
    /// <summary>
    /// The table grid's jobs, driven on the device as a person would, on shop.db's items table
    /// (Pear above Apple: the grid starts sorted by id, descending).
    /// </summary>
    [Collection("process")]
    public class GridTests : AppFixture
    {
        /// <summary>
        /// Runs before each test, so every test starts on the items grid of a freshly synced shop.
        /// </summary>
        public GridTests()
        {
            sync_new("shop");
            device.Tap("items");
        }

        /// <summary>
        /// The grid as the screen shows it: the headers, then one line per row, without quotes.
        /// </summary>
        private string[] grid()
        {
            string[] lines = device.Screen().Split('\n');
            // The header line's leading spaces, pad, mark the grid's level in the screen tree.
            int h = Array.FindIndex(lines, l => l.TrimStart().StartsWith("#ll_TableGridViewHeaderContainer: "));
            string pad = lines[h].Substring(0, lines[h].Length - lines[h].TrimStart().Length);
            // Takes lines from the header on while they sit at exactly pad's indent, stopping at
            // the first deeper or shallower line, then strips pad, the header prefix and the
            // quotes; a header line thus becomes "↑ id | name".
            return lines.Skip(h).TakeWhile(l => l.StartsWith(pad) && !l.StartsWith(pad + " "))
                .Select(l => l.Substring(pad.Length).Replace("#ll_TableGridViewHeaderContainer: ", "").Replace("\"", "")).ToArray();
        }

        private T local<T>(string sql)
        {
            using (sqlite3 db = sqlite3.open(local_path("shop")))
            {
                return db.query_scalar<T>(sql);
            }
        }

        private void reopen()
        {
            // Goes back through the drawer so the grid is rebuilt from what the app saved.
            device.AppIcon();
            device.Tap("items");
        }

        private void filter(string condition)
        {
            device.PickMenuItem("Filter");
            device.Type("et_filter", condition);
            device.Tap("button1");
        }

        private void pick_datetime(string date, string time)
        {
            device.Type("DatePicker", date);
            device.Tap("button1");
            device.Type("TimePicker", time);
            device.Tap("button1");
        }

        [Fact]
        public void Open_ShowsTitleSortedHeadersAndCellsByType_ScrollBringsOtherColumns()
        {
            Assert.Equal("shop > items", device.Title);
            Assert.DoesNotContain("Drawer:", device.Screen());
            Assert.Equal(new[] { "↑ id | name", "2 | Pear", "1 | Apple" }, grid());

            // Each scroll brings other columns into view; empty cells show as nothing between the
            // separators.
            device.Scroll(810);
            Assert.Equal(new[] { "price | born", "3.00 | ", "2.50 | 2020-01-02" }, grid());
            device.Scroll(890);
            Assert.Equal(new[] { "seen | at | ok", " |  | ", "2020-01-02 03:04:05 | 03:04:05 | ✔" }, grid());
            device.Scroll(5000);
            Assert.Equal(new[] { "mail | tel", " | ", "a@b.c | 555" }, grid());

            server_exec("club", "CREATE TABLE fees (amount REAL); INSERT INTO fees VALUES (1234.5);");
            // Under de-DE the REAL value is still expected as "1234.5", not "1234,5"; finally
            // resets the default culture so later tests are unaffected.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                device.AppIcon();
                sync_new("club");
                device.AppIcon();
                device.Tap("fees");
                Assert.Equal(new[] { "↑ amount", "1234.5" }, grid());
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void TapHeader_SortsByIt_AgainReverses_KeptWhenReopened()
        {
            device.Tap("name");
            // A first tap on a column shows ↓ with rows ascending, a second shows ↑ with rows
            // descending; tapping another column moves the sort there, starting again at ↓.
            Assert.Equal(new[] { "id | ↓ name", "1 | Apple", "2 | Pear" }, grid());
            device.Tap("name");
            Assert.Equal(new[] { "id | ↑ name", "2 | Pear", "1 | Apple" }, grid());
            device.Tap("id");
            Assert.Equal(new[] { "↓ id | name", "1 | Apple", "2 | Pear" }, grid());

            reopen();
            Assert.Equal(new[] { "↓ id | name", "1 | Apple", "2 | Pear" }, grid());
        }

        [Fact]
        public void Filter_ShowsMatchingRows_QuotedSearchesEveryColumn_InvalidKeepsOld_EmptyClears()
        {
            filter("id > 1");
            Assert.Equal(new[] { "↑ id | name", "2 | Pear" }, grid());
            device.PickMenuItem("Filter");
            Assert.Equal("id > 1", device.Text("et_filter"));
            // A quoted condition searches every column, so 'b.c' matches Apple through its mail
            // cell; Enter applies it like button1.
            device.Type("et_filter", "'b.c'");
            device.Enter("et_filter");
            Assert.Equal(new[] { "↑ id | name", "1 | Apple" }, grid());

            // An invalid filter shows an error, and after Back both the rows and the dialog's text
            // are still those of the last valid filter.
            filter("nosuch > 1");
            Assert.Contains("\"Invalid filter\"", device.Screen());
            device.Back();
            Assert.Equal(new[] { "↑ id | name", "1 | Apple" }, grid());
            device.PickMenuItem("Filter");
            Assert.Equal("'b.c'", device.Text("et_filter"));
            device.Tap("button2");

            // An empty filter shows all rows again, and the cleared filter is kept across a
            // reopen.
            filter("");
            Assert.Equal(new[] { "↑ id | name", "2 | Pear", "1 | Apple" }, grid());
            reopen();
            Assert.Equal(3, grid().Length);
        }

        [Fact]
        public void Add_ShowsEachColumnsEditor_StoresTheRowWithDefaults_AFailedInsertKeepsTheScreen()
        {
            device.PickMenuItem("Add");
            Assert.Equal("Insert a new row", device.Title);
            string screen = device.Screen().Replace("\"", "");
            foreach (string column in new[] { "id | integer", "price | decimal", "seen | datetime", "ok | checkmark", "pic | image", "tel | phone" })
            {
                Assert.Contains("Column: " + column, screen);
            }

            device.Tap("EditText#4");
            device.Type("DatePicker", "2021-03-04");
            device.Tap("button1");
            device.Tap("EditText#5");
            pick_datetime("2021-05-06", "14:05");
            // Reopening the datetime editor starts at the chosen date; button2 then closes it
            // without changing the field.
            device.Tap("EditText#5");
            Assert.Contains("{date 2021-05-06}", device.Screen());
            device.Tap("button2");
            device.Tap("EditText#6");
            device.Type("TimePicker", "07:08");
            device.Tap("button1");
            device.Tap("Take Photo");
            device.Tap("Insert New Row");
            Assert.Equal("Insert a new row", device.Title);
            // The failed insert keeps the insert screen and its typed values, and nothing is
            // stored.
            Assert.Contains("NOT NULL constraint failed: items.name", device.Screen());
            device.Back();
            Assert.Equal("2021-05-06 14:05:00.000", device.Text("EditText#5"));
            Assert.Equal(2, local<long>("SELECT count(*) FROM items"));

            device.Type("EditText#2", "Kiwi");
            device.PickMenuItem("Insert");
            Assert.Equal("shop > items", device.Title);
            Assert.Equal(new[] { "↑ id | name", "3 | Kiwi", "2 | Pear", "1 | Apple" }, grid());
            // price, never typed here, is stored as 1.5, and the time keeps seven fractional
            // digits; (length(pic) > 0) yields 1 when a picture was stored.
            Assert.Equal("Kiwi|1.5|2021-03-04|2021-05-06 14:05:00.000|07:08:00.0000000|1",
                local<string>("SELECT name || '|' || price || '|' || born || '|' || seen || '|' || at || '|' || (length(pic) > 0) FROM items WHERE id = 3"));
        }

        [Fact]
        public void Delete_AsksForTheSelectedRow_YesRemovesIt_CancelKeepsIt_NothingSelectedDoesNothing()
        {
            device.PickMenuItem("Delete");
            // With no row selected, Delete opens no dialog.
            Assert.DoesNotContain("Dialog:", device.Screen());

            device.Tap("Pear");
            // The selected row is marked with a leading "* ".
            Assert.Equal("* 2 | Pear", grid()[1]);
            device.PickMenuItem("Delete");
            Assert.Contains("\"Delete the selected row?\"", device.Screen());
            device.Tap("button2");
            Assert.Equal(3, grid().Length);

            device.PickMenuItem("Delete");
            device.Tap("button1");
            Assert.Equal(new[] { "↑ id | name", "1 | Apple" }, grid());
            Assert.Equal("Apple", local<string>("SELECT group_concat(name) FROM items"));

            device.PickMenuItem("Delete");
            Assert.DoesNotContain("Dialog:", device.Screen());
        }

        [Fact]
        public void Delete_AfterResorting_RemovesTheSelectedRowNotTheOneNowInItsPlace()
        {
            device.Tap("Apple");
            device.Tap("name");
            // The selection stays on Apple when resorting moves it to the top, and Delete removes
            // Apple rather than the row now in its former place.
            Assert.Equal(new[] { "id | ↓ name", "* 1 | Apple", "2 | Pear" }, grid());
            device.PickMenuItem("Delete");
            device.Tap("button1");
            Assert.Equal("Pear", local<string>("SELECT group_concat(name) FROM items"));
        }

        [Fact]
        public void DoubleTap_OpensTheEditorForTheType_SaveStores_CancelChangesNothing()
        {
            device.DoubleTap("Apple");
            Assert.Contains("\"New value for name:\"", device.Screen());
            Assert.Equal("Apple", device.Text("EditText"));
            device.Type("EditText", "Banana");
            device.Tap("button1");
            device.DoubleTap("Pear");
            device.Type("EditText", "Plum");
            device.Tap("button2");
            // Only the saved edit shows; Pear is marked selected after its cancelled edit.
            Assert.Equal(new[] { "↑ id | name", "* 2 | Pear", "1 | Banana" }, grid());

            device.Scroll(810);
            device.DoubleTap("2.50");
            device.Type("EditText", "4.567");
            // 4.567 is stored and shown as 4.57.
            device.Tap("button1");
            device.Scroll(890);
            device.DoubleTap("2020-01-02 03:04:05");
            Assert.Contains("{date 2020-01-02}", device.Screen());
            pick_datetime("2023-04-05", "16:17");
            device.DoubleTap("03:04:05");
            device.Type("TimePicker", "08:09");
            device.Tap("button1");
            Assert.Equal(new[] { "seen | at | ok", " |  | ", "* 2023-04-05 16:17:00 | 08:09:00 | ✔" }, grid());

            string picture = Path.Combine(root, "picture.png");
            using (SKBitmap bitmap = new SKBitmap(4, 3))
            using (FileStream file = File.Create(picture))
            {
                // A real 4×3 PNG, so the image editor can show its size.
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            device.GalleryPicture = picture;
            device.Scroll(900);
            device.DoubleTap("ImageView#2");
            device.Tap("Choose Photo");
            Assert.Equal("(image 4x3) #iv_edit_image", device.Screen().Split('\n').Single(l => l.Contains("#iv_edit_image")).Trim());
            device.Tap("button1");
            Assert.Equal("Banana|4.57|2023-04-05 16:17:00.000|08:09:00.0000000|1",
                local<string>("SELECT name || '|' || price || '|' || seen || '|' || at || '|' || (length(pic) > 0) FROM items WHERE id = 1"));
            Assert.Equal("Pear", local<string>("SELECT name FROM items WHERE id = 2"));

            byte[] stored = local<byte[]>("SELECT pic FROM items WHERE id = 1");
            // A file that is not a picture is chosen and confirmed, and the stored picture bytes
            // must stay unchanged.
            File.WriteAllText(picture, "not a picture");
            device.DoubleTap("ImageView#2");
            device.Tap("Choose Photo");
            device.Tap("button1");
            Assert.Equal(stored, local<byte[]>("SELECT pic FROM items WHERE id = 1"));
        }

        [Fact]
        public void LongPress_CopiesTheCell_HandsWebEmailAndPhoneCellsToOtherApps()
        {
            device.LongPress("Apple");
            device.Tap("Copy");
            Assert.Equal("Apple", device.Clipboard);

            device.Scroll(5000);
            device.LongPress("a@b.c");
            device.Tap("Send Email");
            device.LongPress("555");
            device.Tap("Call");
            device.LongPress("555");
            device.Tap("Send SMS");
            device.Scroll(-700);
            device.LongPress("example.org/shop");
            Assert.Contains("\"Open in Browser\" #hyperlink_open", device.Screen());
            device.Tap("Open in Browser");
            // HandedOn lists the intents handed to other apps, in the order they were sent.
            Assert.Equal(new[] {
                "android.intent.action.SEND type=message/rfc822 android.intent.extra.EMAIL=a@b.c",
                "android.intent.action.DIAL tel:555", "android.intent.action.SENDTO smsto:555",
                "android.intent.action.VIEW http://example.org/shop",
            }, device.HandedOn);
        }

        [Fact]
        public void Pinch_ResizesTheChosenColumn_OrElseEveryRow_BothKeptWhenReopened()
        {
            int height = device.Find("Apple").Height;
            device.LongPress("name");
            device.Tap("Resize");
            // After Resize is chosen, a pinch narrows the name column enough for price to come
            // into view while row height stays the same.
            device.Pinch("name", 0.5f);
            Assert.Equal("↑ id | name | price", grid()[0]);
            Assert.Equal(height, device.Find("Apple").Height);

            // A pinch without Resize scales the height of every row and leaves column widths
            // alone.
            device.Pinch("Apple", 2);
            Assert.Equal(2 * height, device.Find("Apple").Height);
            Assert.Equal("↑ id | name | price", grid()[0]);

            reopen();
            Assert.Equal(new[] { "↑ id | name | price", "2 | Pear | 3.00", "1 | Apple | 2.50" }, grid());
            Assert.Equal(2 * height, device.Find("Apple").Height);
        }

        [Fact]
        public void Rotate_KeepsTheGridItsRowsAndItsScroll()
        {
            device.Tap("Pear");
            device.Scroll(810);
            string[] before = grid();
            Assert.Equal(new[] { "price | born", "* 3.00 | ", "2.50 | 2020-01-02" }, before);

            device.Rotate();
            // The other orientation shows more columns; rotating back restores the columns,
            // selection and title.
            Assert.Equal(new[] { "price | born | seen | at", "* 3.00 |  |  | ", "2.50 | 2020-01-02 | 2020-01-02 03:04:05 | 03:04:05" }, grid());
            device.Rotate();
            Assert.Equal(before, grid());
            Assert.Equal("shop > items", device.Title);
        }
    }
}
