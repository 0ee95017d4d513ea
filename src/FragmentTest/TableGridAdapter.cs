/*
 * Adapts a TableDataProvider to an Android list, so each list position becomes one
 * TableGridViewRow whose cells the adapter builds, fills and sizes for the current visible column
 * range. Column widths and row height are stored in the provider. The adapter only scales them
 * during a resize: a start call snapshots the initial size, and later calls multiply that snapshot
 * by a factor. A column resize must run setCurrentResizingColumn, then startResizingColumnWidth,
 * then resizeColumn. While any column is being resized, image cells are dimmed instead of decoded.
 * Close makes GetView stop touching the provider until Reopen.
 */
using System;


using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Util;


namespace FragmentTest
{
    public class TableGridAdapter : BaseAdapter<long>
    {
        public const string CellType_Image = "image";
        public const string CellType_Text = "text";
        public const string CellType_Checkmark = "checkmark";

        protected Activity context;
        public const int MIN_COLUMN_WIDTH = 40;
        /// <summary>
        /// Index of the column being resized, or -1 when none; that column's cells get the
        /// highlighted background, and while this is 0 or more every image cell stays dimmed and
        /// undecoded.
        /// </summary>
        private int currentlyResizing = -1;
        private int mInitialWidth;
        private int mInitialHeight;
        protected int mPadding;
        public int Selection = -1;
        /// <summary>
        /// Last row passed through HandleColumnVisibility; detectRowHeight measures the laid-out
        /// height of this row.
        /// </summary>
        LinearLayout mLastUsedGridRow;
        protected TableDataProvider _dataPro;
        private bool bStopRendering = false;
        /// <summary>
        /// Visible column range set by SetVisibleColumns; firstVisibleColumn drives
        /// computeSpacerWidth, and NeedsColumnRefresh compares new ranges against both ends.
        /// </summary>
        int firstVisibleColumn;
        int lastVisibleColumn;

        /// <summary>
        /// resizeRows refuses heights of 30 or less, and GetRowHeightActual falls back to
        /// WrapContent when the stored height is below 30.
        /// </summary>
        int minHeight = 30;

        bool bRenderingImages = true;

        public TableGridAdapter(Activity context, zbase_xplat.zbase.dbfile dbfile, TableDataProvider dataPro)
        {
            this.context = context;

            _dataPro = dataPro;

            // Cell padding of 5 dp converted to pixels once, using the activity's display metrics.
            mPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, context.Resources.DisplayMetrics);
        }
        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }

        public void Close()
        {
            bStopRendering = true;
        }

        public void Reopen()
        {
            bStopRendering = false;
        }

        /// <summary>
        /// The indexer hands back the position itself; row identity comes from GetItemId through
        /// the provider.
        /// </summary>
        public override long this[int position]
        {
            get { return position; }
        }

        public override long GetItemId(int position)
        {
            return this._dataPro.GetRowID(position);
        }

        public override int Count
        {
            // A null provider reports zero rows, so the list shows nothing instead of failing.
            get { return this._dataPro == null ? 0 : this._dataPro.Count; }
        }

        public int getCurrentlyResizingColumn()
        {
            return this.currentlyResizing;
        }

        public void setCurrentResizingColumn(int position)
        {
            this.currentlyResizing = position;
        }

        public void resizeColumn(int position, float factor)
        {
            // Scales the width captured by startResizingColumnWidth rather than the current width,
            // so repeated calls with a growing factor don't compound; e.g. initial 200 with factor
            // 1.5 requests 300. setColumnWidth drops results of 40 or less.
            setColumnWidth(position, (int)(mInitialWidth * factor));
        }

        public void startResizingColumnWidth()
        {
            // Reads the width of currentlyResizing, so setCurrentResizingColumn must be called
            // first.
            mInitialWidth = this._dataPro.GetColumnWidth(currentlyResizing);
        }


        public void detectRowHeight()
        {
            // Acts only after the last used row has been laid out with a nonzero height.
            if (mLastUsedGridRow != null && mLastUsedGridRow.Height > 0)
            {
                // Converts pixels back to density-independent units before storing; e.g. 120 px at
                // density 2.0 stores 60.
                this._dataPro.SetRowHeight((int)((mLastUsedGridRow.Height) / context.Resources.DisplayMetrics.Density));
                
                // NotifyDataSetChanged is posted to the UI thread so the list rebinds its rows
                // with the new height.
                context.RunOnUiThread (() => {
                    Android.Util.Log.Verbose ("NotifyDataSetChanged", "from detectRowHeight"); 
                    NotifyDataSetChanged ();
                });
            }

        }

        public void RenderingImages(bool b)
        {
            bRenderingImages = b;
        }

        public void startResizingRowHeight()
        {
            // With no stored height yet, measures one from the last row before taking the
            // snapshot.
            if (this._dataPro.GetRowHeight() <= 0)
                detectRowHeight();
            mInitialHeight = this._dataPro.GetRowHeight();
        }

        public void resizeRows(float factor)
        {
            // Example: an initial height of 60 with factor 0.4 gives 24, which is not above
            // minHeight 30, so the stored height stays unchanged.
            int newRowHeight = (int)(mInitialHeight * factor);
            if (newRowHeight > minHeight)
                this._dataPro.SetRowHeight(newRowHeight);
        }

        public void setColumnWidth(int position, int width)
        {
            // Widths of MIN_COLUMN_WIDTH or less are ignored, so a column can't be shrunk to 40 or
            // below.
            if (width > MIN_COLUMN_WIDTH)
            {
                this._dataPro.SetColumnWidth(position, width);
            }
        }

        public virtual int GetActualColumnWidth(int colIndex)
        {
            return this._dataPro.GetActualColumnWidth(colIndex);
        }

        public int computeSpacerWidth()
        {
            int width = 0;
            // Adds the width of each column left of the visible range plus 1 per column; e.g.
            // firstVisibleColumn 2 with widths 100 and 150 gives 252.
            for (int i = 0; i < firstVisibleColumn; i++)
            {
                width += GetActualColumnWidth(i) + 1;
            }
            return width;
        }

        public virtual string GetCellType(int colIndex)
        {
            return this._dataPro.GetColumnType(colIndex);
        }


        /// <summary>
        /// Returns 1 when the image fits the requested box, otherwise the larger of the rounded
        /// height and width ratios; e.g. a 1000 wide, 600 high image into 200 by 200 gives ratios 3
        /// and 5, so 5.
        /// </summary>
        public static int calculateInSampleSize(
            BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int hRatio = (int)System.Math.Round((double)height / reqHeight);
                int wRatio = (int)System.Math.Round((double)width / reqWidth);

                inSampleSize = hRatio > wRatio ? hRatio : wRatio;
            }

            return inSampleSize;
        }

        public static Bitmap decodeSampledBitmapFromByteArray(byte[] inputArray, int reqWidth, int reqHeight)
        {

            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options ();
            // This first decode only fills OutWidth and OutHeight, so the sample size is chosen
            // before any full-size pixels are allocated.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeByteArray (inputArray, 0, inputArray.Length, options);

            // Calculate inSampleSize
            options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;

            return BitmapFactory.DecodeByteArray (inputArray, 0, inputArray.Length, options);
        }

        public virtual View CreateCell(int row, int column, View viewToReuse)
        {
            zbase_xplat.zbase.col col = _dataPro.GetColumn(column);
            // A new cell's view is picked by column type: an ImageView for image columns, and a
            // TextView for every other type, including checkmark.
            if (viewToReuse == null)
            {
                if (col.type == TableGridAdapter.CellType_Image)
                {
                    ImageView imageView = new ImageView(context);
                    imageView.SetPadding(mPadding, mPadding, mPadding, mPadding);
                    imageView.LayoutParameters = new LinearLayout.LayoutParams(GetActualColumnWidth(column), LinearLayout.LayoutParams.MatchParent);
                    viewToReuse = imageView;
                }
                else
                {
                    TextView textView = new TextView(context);
                    textView.SetTextAppearance(context, Android.Resource.Style.TextAppearanceMedium);
                    textView.SetPadding(mPadding, mPadding, mPadding, mPadding);
                    textView.LayoutParameters = new LinearLayout.LayoutParams(GetActualColumnWidth(column), LinearLayout.LayoutParams.MatchParent);
                    viewToReuse = textView;
                }
            }

            if (col.type != TableGridAdapter.CellType_Image)
            {
                TextView textView = (TextView)viewToReuse;

                // Each bind sets its own text appearance, Large for checkmarks and Medium for
                // other text, because views are reused between binds.
                if (col.type == TableGridAdapter.CellType_Checkmark)
                {
                    if (this._dataPro.IsChecked (row, column))
                        textView.Text = "✔";
                    else
                        textView.Text = String.Empty;
                    textView.SetTextAppearance (context, Android.Resource.Style.TextAppearanceLarge);
                }
                else
                {
                    string renderedAsText = this._dataPro.RenderAsText (row, column, false);

                    if (renderedAsText != null)
                    {
                        textView.Text = renderedAsText;
                    }
                    else
                    {
                        textView.Text = String.Empty;
                    }

                    // Numeric column types are right-aligned; any other type is left-aligned.
                    switch (col.type)
                    {
                        case "integer":
                        case "real":
                        case "decimal":
                            textView.Gravity = GravityFlags.Right;
                            break;
                        default:
                            textView.Gravity = GravityFlags.Left;
                            break;
                    }
                    textView.SetTextAppearance (context, Android.Resource.Style.TextAppearanceMedium);
                }
            }
            else
            {
                ImageView imageView = ((ImageView)viewToReuse);
                // While images are switched off or any column is being resized, image cells skip
                // decoding and are drawn at 65% opacity, keeping whatever bitmap they last showed.
                if (!this.bRenderingImages || currentlyResizing >= 0)
                {
                    imageView.Alpha = 0.65f;
                }
                else
                {
                    byte[] bytes = this._dataPro.RenderAsImage(row, column);

                    imageView.Alpha = 1.0f;

                    if (bytes != null && bytes.Length > 0)
                    {
                        Bitmap bitmap;

                        // Decodes at a sample size fitted to the column width and the provider's
                        // actual row height; a null decode or empty bytes clear the image to
                        // transparent.
                        bitmap = decodeSampledBitmapFromByteArray (bytes, GetActualColumnWidth (column), this._dataPro.GetRowHeightActual ());

                        if (bitmap != null)
                        {
                            imageView.SetImageBitmap (bitmap);
                        }
                        else
                        {
                            imageView.SetImageResource (Android.Resource.Color.Transparent);
                        }
                    }
                    else
                    {
                        imageView.SetImageResource (Android.Resource.Color.Transparent);
                    }

                }

            }

            // Every cell of the column under resize gets the clicked-cell background; all others
            // are reset to transparent, which also clears it from reused views.
            if (column == currentlyResizing)
            {
                viewToReuse.SetBackgroundResource(Resource.Drawable.lv_cell_clicked);
            }
            else
            {
                viewToReuse.SetBackgroundResource(Android.Resource.Color.Transparent);
            }

            // A cell bound before any row height is known triggers measurement from the last used
            // row.
            if (this._dataPro.GetRowHeight() <= 0)
            {
                this.detectRowHeight();
            }

            // Width and height are reapplied even on reused views, so a column resize takes effect
            // without recreating cells.
            viewToReuse.LayoutParameters.Width = GetActualColumnWidth(column);
            viewToReuse.LayoutParameters.Height = LinearLayout.LayoutParams.MatchParent;

            return viewToReuse;
        }

        public virtual int GetColumnCount()
        {
            return this._dataPro.GetColumnCount();
        }

        public virtual void SetVisibleColumns(int firstVisibleColumn, int lastVisibleColumn)
        {
            if (null != _dataPro)
            {
                int columnCount = GetColumnCount ();

                if (columnCount > 0)
                {
                    // Clamps the end of the range to the last column index; e.g. 5 columns and a
                    // requested last of 9 give 4. The start is only clamped to be at least 0.
                    this.lastVisibleColumn = Math.Min (lastVisibleColumn, Math.Max (columnCount - 1, 0));
                }
                else 
                {
                    this.lastVisibleColumn = 0;
                }
            }
            else 
            {
                this.lastVisibleColumn = 0;
            }
            this.firstVisibleColumn = Math.Max (0, firstVisibleColumn);
        }

        public bool NeedsColumnRefresh(int firstVisibleColumn, int lastVisibleColumn)
        {
            // True only when the new range reaches past the stored one on either side; shrinking
            // the range needs no refresh.
            return (firstVisibleColumn < this.firstVisibleColumn)
                || (lastVisibleColumn > this.lastVisibleColumn);
        }

        private TableDataProvider GetDataProvider()
        {
            return this._dataPro;
        }

        public void HandleColumnVisibility(LinearLayout gridRow, bool bRefreshAllCellValues, ref TableGridViewRow.columnAnalysisData data)
        {
            // Remembered for detectRowHeight before the row updates its own cells.
            this.mLastUsedGridRow = gridRow;
            ((TableGridViewRow)gridRow).HandleColumnVisibility(this.firstVisibleColumn, this.lastVisibleColumn, bRefreshAllCellValues, ref data);
        }

        /// <summary>
        /// Returns the provider's pixel height only when the stored height is at least minHeight;
        /// otherwise WrapContent lets the row size itself.
        /// </summary>
        public int GetRowHeightActual()
        {
            if (this._dataPro.GetRowHeight() >= minHeight)
            {
                return this._dataPro.GetRowHeightActual();
            }
            else
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // After Close, the row is handed back without reading the data provider.
            if (bStopRendering)
            {
                return convertView ?? new TableGridViewRow(context, this);
            }

            View view = convertView;
            if (view == null)
            {
                view = new TableGridViewRow(context, this);
            }

            TableGridViewRow gridRow = (TableGridViewRow)view;
            gridRow.Position = position;

            // Every normal GetView asks the row to refresh all cell values, starting with no
            // analysis data.
            TableGridViewRow.columnAnalysisData data = null;
            HandleColumnVisibility((LinearLayout)view, true, ref data);
            return view;
        }
    }
}
