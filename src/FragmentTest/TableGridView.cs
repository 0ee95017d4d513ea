/*
 * Shows one database table as a grid: a row of header cells above a ListView whose rows come from
 * TableGridAdapter, both inside a horizontal scroll view. Data comes from a TableDataProvider that
 * requeries on a background task and raises events; this view posts those events back to the UI
 * thread to rebuild headers, sort arrows and rows. Each horizontal scroll or layout change
 * recomputes which header cells are on screen and passes that column range to the adapter. Double
 * taps open cell editors, long presses open context menus, and pinch gestures resize a chosen
 * column or all rows. Resume creates the provider and adapter that most other members rely on, and
 * Suspend cancels the current requery, detaches every handler it added and closes both.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using System.Collections.Generic;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Net;

using System.Threading;
using System.Threading.Tasks;

using zbase_xplat;
using System.Globalization;

using GestureDetector = Android.Views.GestureDetector;

namespace FragmentTest
{
	/// <summary>
	/// A FrameLayout whose only direct child is the horizontal scroll view; the header container
	/// and the grid parent that holds the list live inside the layout inflated into that scroll
	/// view.
	/// </summary>
	public class TableGridView : FrameLayout
	{
		/// <summary>
		/// Five density-independent pixels converted to pixels in Initialize, so on a display with
		/// density 2.0 it is 10 px; used as text padding in header cells.
		/// </summary>
		private int padding;
		/// <summary>
		/// Null until Resume creates it and again after Suspend; several handlers check it before
		/// use.
		/// </summary>
		private TableGridAdapter tga;
		private LinearLayout _ll_gridParent;
		private ListView mlv;
		private zHorizontalScrollView mHorizon;
		/// <summary>
		/// Header cells in the order they were added, without the divider views; each cell's Tag
		/// holds the column index that GetClickedColumn returns and RedrawHeaders compares with the
		/// sort column.
		/// </summary>
		private List<Android.Views.View> headerViews;
		/// <summary>
		/// Given to every header's sort indicator so RedrawHeaders can find it with FindViewById
		/// inside that one cell; the lookup is scoped to the cell, so the same Id on every cell
		/// does not clash.
		/// </summary>
		private int sortToggleID = 5643; //random, unique ID for the sort toggle textviews
		private int cellHighlightColorResID = Resource.Drawable.cell_highlight;

		private zbase_xplat.zbase.tbl tbl;
		private zbase_xplat.zbase.dbfile dbfile;

		/// <summary>
		/// X of the latest touch seen by OnInterceptTouchEvent; LongClick_Data needs it because the
		/// item long-click arguments give the row but no X position.
		/// </summary>
		private float lastTouchXCoord;
		private TableDataProvider _dataPro;
		/// <summary>
		/// The associated table and row id are only handed through to each TableDataProvider this
		/// view creates.
		/// </summary>
		private zbase.tbl _otherTableForAssoc;
		private byte[] _rowIdForAssoc;

		/// <summary>
		/// When set, headers get no sort indicator or click handlers, an empty extra header is
		/// placed first, and data long-press and double-tap editing are turned off.
		/// </summary>
		private bool _statsMode;
		private Task _queryTask;
		/// <summary>
		/// Replaced on every LoadTableData; header building and RedrawHeaders read this field and
		/// return early once it is cancelled, so a stopped requery does not leave half-built
		/// headers.
		/// </summary>
		private CancellationToken _cancellationToken_requery;
		private CancellationTokenSource _tokenSource_requery;
		/// <summary>
		/// Kept in a field so Suspend can remove the very delegate instance that Resume subscribed.
		/// </summary>
		private EventHandler<zbase.event_args> _change_rows;

		/// <summary>
		/// The XML-style constructors leave dbfile and tbl null; only the four-argument constructor
		/// supplies the table to show.
		/// </summary>
		public TableGridView(Context context) : base(context) {
			Initialize();
		}
		public TableGridView(Context context, IAttributeSet attrs) : base(context, attrs) {
			Initialize();
		}
		public TableGridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Initialize();
		}
		public TableGridView(Context context, 
		                     zbase.dbfile dbfile, 
		                     zbase.tbl tbl, 
		                     zbase.tbl otherTableForAssoc, 
		                     byte[] rowIdForAssoc) : base(context) {
			this.dbfile = dbfile;
			this.tbl = tbl;
			this._otherTableForAssoc = otherTableForAssoc;
			this._rowIdForAssoc = rowIdForAssoc;
			Initialize();
		}

		~TableGridView() {
		}

		/// <summary>
		/// Order matters: the layout must be inflated into the scroll view before FindViewById can
		/// find the grid container, and CreateListViewControl adds the list into that container.
		/// </summary>
		void Initialize() {
			LayoutInflater inflater = (LayoutInflater) this.Context.GetSystemService(Context.LayoutInflaterService);
                        this.mHorizon = new zHorizontalScrollView (this.Context);
			// OnScrollChanged of the scroll view calls back through Owner, so it must be set
			// before any scrolling happens.
			mHorizon.Owner = this;
			mHorizon.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			inflater.Inflate (Resource.Layout.TableGridViewHorizontalLayout, mHorizon);
			this.AddView (mHorizon);
			// The scale listener calls back into this view to start, apply and finish pinch
			// resizing.
			this.sgd = new ScaleGestureDetector (this.Context, new TableGridScaleListener (this));
			this.headerViews = new List<View> ();

			// Only double taps are handled by this detector; its listener forwards them to
			// OnDoubleTap.
			this.gestureDetector = new GestureDetector(new TableGridGestureListener(this));
			// The handler fires for every table in every file, so it compares real names and
			// ignores events for other tables; it also does nothing until an adapter exists.
			// Resume subscribes it and Suspend removes it.
			_change_rows = (object sender, zbase.event_args e) => {
				if(e.dbf.realname == dbfile.realname && tbl.realname == e.tbl.realname && tga != null) {
					// Dataprovider will have already updated the table object we are using;
					// we just need to reset the query and adapter.
					dbfile = e.dbf;
					tbl = e.tbl;
					// Starts a fresh requery with a new token; the provider's events then rebuild
					// headers and rows.
					LoadTableData();
				}
			};

			// ApplyDimension multiplies the 5 dip by the display density, as in the example on the
			// field.
			this.padding = (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, 5, this.Resources.DisplayMetrics);

		 	this._ll_gridParent = (LinearLayout)this.FindViewById(Resource.Id.ll_TableGridViewContainer);
			CreateListViewControl();
		}

		/// <summary>
		/// Each call makes a brand-new ListView and appends it to the grid parent, so ForceRedraw
		/// removes the old one first. Single choice mode lets DeleteRecord read
		/// CheckedItemPosition, and the long-press handler is attached only when not in stats mode
		/// at creation time.
		/// </summary>
		private void CreateListViewControl() {
			mlv = new ListView (this.Context);
			mlv.SetMinimumWidth (25);
			mlv.SetMinimumHeight (25);
			mlv.ChoiceMode = ChoiceMode.Single;
			mlv.SetSelector (Resource.Color.highlight_color);
			if (!_statsMode) {
				mlv.ItemLongClick += LongClick_Data;
			}
			mlv.Adapter = null; // detach the adapter
			this._ll_gridParent.AddView (mlv, new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		/// <summary>
		/// Adds or removes the data long-press handler on the current list; headers keep their old
		/// form until CreateHeaders runs again.
		/// </summary>
		public void SetStatsMode(bool b) {
			this._statsMode = b;
			if (b) {
				mlv.ItemLongClick -= LongClick_Data;
			} else {
				mlv.ItemLongClick += LongClick_Data;
			}
		}

		/// <summary>
		/// Cancels the current requery token so pending header and visibility work stops,
		/// unsubscribes the global row-change event and every provider event before closing the
		/// provider, then closes and detaches the adapter. Resume rebuilds both provider and
		/// adapter.
		/// </summary>
		public void Suspend() {
			_tokenSource_requery.Cancel();
			zbase.event_change_rows -= _change_rows;
			if (this._dataPro != null) {
				this._dataPro.event_need_to_redraw_data -= this.HandleRedrawData;
				this._dataPro.event_columns_changed -= this.HandleColumnsChanged;
				this._dataPro.event_need_to_redraw_headers -= this.HandleRedrawHeaders;
				this._dataPro.Close();
				_dataPro = null;
			}
			if (this.tga != null) {
				this.tga.Close ();
				mlv.Adapter = null; // causes the context menu mess to happen.
				tga = null;
			}
		}

		/// <summary>
		/// Creates the provider only when absent, subscribes its events and the global row-change
		/// event, builds and reopens the adapter, tells the hosting activity which table is open,
		/// and starts a requery. The context is cast to Activity1 here, so this view must be hosted
		/// by that activity.
		/// </summary>
		public void Resume() {
			if (this._dataPro == null) {
				this._dataPro = new TableDataProvider ((Activity)this.Context, dbfile, tbl,  _otherTableForAssoc, _rowIdForAssoc);
			}
			
			// Each Resume adds one subscription to each provider event and each Suspend removes
			// one.
			this.AddEventHandlers ();
			zbase.event_change_rows += _change_rows;

			if (this.tga == null) {
				this.tga = new TableGridAdapter ((Activity)this.Context, dbfile, _dataPro);
			}
			if (this.tga != null) {
				this.tga.Reopen ();
			}

			((Activity1)this.Context).SetCurrentlyOpenTable (dbfile, tbl);

			this.LoadTableData ();
		}

		/// <summary>
		/// Does nothing unless the view is shown at call time. After 300 ms it swaps in a new
		/// ListView bound to the same adapter, keeping the scroll position, and rechecks which
		/// columns are visible.
		/// </summary>
		public void ForceRedraw() {
			if (this.IsShown) {
				this.PostDelayed (delegate {
					// save scroll position from before resize'ing since if we don't detach the adapter the mlv will save it's own scroll position.
					var listViewState = mlv.OnSaveInstanceState();

					// Removing the old list first keeps the grid parent from holding two lists
					// after CreateListViewControl adds the new one.
					_ll_gridParent.RemoveView(mlv);
					CreateListViewControl();
					mlv.Adapter = tga;

					// restore list view scroll position that was saved before redrawing
					mlv.OnRestoreInstanceState (listViewState);
					CheckColumnVisibility (false /*forceRedraw*/, CancellationToken.None);
				}, 300L);
			}
		}

		// Slightly hacky since they have no connection to the UI thread.
		private void HandleRedrawData(object sender, EventArgs e) {
			// The provider raises this from the requery task started in LoadTableData, so the work
			// is posted to the UI thread. The adapter is attached on the first load because
			// CreateListViewControl leaves the list without one; later loads only notify it.
			this.Post (delegate {
				if(this.IsShown) {
					CheckColumnVisibility(true /*forceRedraw*/, CancellationToken.None);
					if(this.mlv.Adapter == null) {
						this.mlv.Adapter = tga;
					} else {
						tga.NotifyDataSetChanged ();
					}
				}
			});
		}
		/// <summary>
		/// Rebuilds every header cell on the UI thread when the provider reports a change in
		/// columns.
		/// </summary>
		private void HandleColumnsChanged(object sender, EventArgs e) {
			this.Post (delegate {
				this.CreateHeaders ();
			});
		}
		/// <summary>
		/// Updates the sort arrows, then rechecks visible columns since the arrow changes a header
		/// cell's width.
		/// </summary>
		private void HandleRedrawHeaders(object sender, EventArgs e) {
			this.Post (delegate {
				RedrawHeaders ();
				CheckColumnVisibility(false, CancellationToken.None);
			});
		}

		/// <summary>
		/// These three subscriptions are the ones Suspend removes; Resume is the only caller.
		/// </summary>
		private void AddEventHandlers() {
			this._dataPro.event_columns_changed += HandleColumnsChanged;
			this._dataPro.event_need_to_redraw_headers += HandleRedrawHeaders;
			this._dataPro.event_need_to_redraw_data += HandleRedrawData;
		}

		/// <summary>
		/// Replaces the token source and token fields, then runs Requery on a task with that token.
		/// If Suspend cancels the source before the task starts, the task does not run; once
		/// running, Requery receives the same token.
		/// </summary>
		public void LoadTableData() {
			_tokenSource_requery = new CancellationTokenSource ();
			_cancellationToken_requery = _tokenSource_requery.Token;

			_queryTask = Task.Factory.StartNew(delegate {
				_dataPro.Requery (_cancellationToken_requery);
			}, _cancellationToken_requery);
		}
			
		/// <summary>
		/// Builds one header cell: a horizontal layout holding an optional sort indicator followed
		/// by the column name, sized to the adapter's width for that column and followed by a 1 px
		/// divider. Clicks and long presses on either text view act on the whole cell. Needs tga to
		/// be set.
		/// </summary>
		void AddHeader (LinearLayout header, string name, int index) {
			if (this._cancellationToken_requery.IsCancellationRequested) {
				return;
			}
			LinearLayout llsub = new LinearLayout (this.Context);

			//actually show the text.
			TextView tvD = new TextView(this.Context);
			tvD.SetTextAppearance(this.Context, Android.Resource.Style.TextAppearanceMediumInverse);
			tvD.Text = name;
			tvD.SetLines (1);
			// Middle ellipsizing keeps both the start and the end of a long column name visible on
			// one line.
			tvD.Ellipsize = Android.Text.TextUtils.TruncateAt.Middle;
			tvD.SetPadding (padding, padding, 0, padding);
			TextView sortOrderIndicator = null;
			if (!_statsMode) {
				// need another text view since it shows the sort toggle even if there is a long text.
				sortOrderIndicator = new TextView (this.Context);
				sortOrderIndicator.SetTextAppearance (this.Context, Android.Resource.Style.TextAppearanceMediumInverse);
				sortOrderIndicator.SetLines (1);
				sortOrderIndicator.Id = this.sortToggleID;
				tvD.LongClickable = true;
				sortOrderIndicator.LongClickable = true;
				// Both text views route long presses and clicks to the same cell handlers, so a
				// tap anywhere on the text reaches the cell.
				tvD.LongClick += (object sender, LongClickEventArgs e) => {
					LongClickHeader (llsub);
				};
				sortOrderIndicator.LongClick += (object sender, LongClickEventArgs e) => {
					LongClickHeader (llsub);
				};
				tvD.Click += (object sender, EventArgs e) => {
					ClickHeader (llsub);
				};
				sortOrderIndicator.Click += (object sender, EventArgs e) => {
					ClickHeader (llsub);
				};
				// Added before the name, so the arrow sits at the left; RedrawHeaders gives it
				// padding only while it shows an arrow.
				llsub.AddView (sortOrderIndicator);
			}

			llsub.SetBackgroundResource (Resource.Drawable.cell_no_highlight);
			// The boxed int stored here is unboxed with int casts in ClickHeader, RedrawHeaders,
			// GetClickedColumn and LongClickHeader.
			llsub.Tag = index;

			LinearLayout.LayoutParams p = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			p.Gravity = GravityFlags.Fill;
			llsub.AddView (tvD, p);
			// Only the cell goes into headerViews, while the header container gets the cell and
			// its divider, so header children alternate between cell and divider.
			this.headerViews.Add (llsub);

			int width = this.tga.GetActualColumnWidth (index);
			header.AddView (llsub, new LinearLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent));
			View vertLine = new View(this.Context);
			vertLine.SetBackgroundResource(Resource.Drawable.vertical_scroll_center_piece);
			LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams (1, ViewGroup.LayoutParams.MatchParent); //1px width
			header.AddView (vertLine, lp);
		}
		
		/// <summary>
		/// Clears and rebuilds all header cells from the provider's columns. In stats mode an empty
		/// header takes index 0 and each provider column index is shifted by one, so provider
		/// column 0 gets Tag 1.
		/// </summary>
		void CreateHeaders() {
			if (this._cancellationToken_requery.IsCancellationRequested) {
				return; // we would be adding the headers twice due to a race condition.
			}
			LinearLayout header = (LinearLayout)base.FindViewById(Resource.Id.ll_TableGridViewHeaderContainer);
			if (header.ChildCount > 0) {
				header.RemoveAllViews ();
				headerViews.Clear ();
			}
			if (this._cancellationToken_requery.IsCancellationRequested) {
				return;
			}

			int offset = 0;
			if (_statsMode) {
				AddHeader (header, string.Empty, 0);
				offset = 1;
			}

			this._dataPro.IterateOverColumns ((int index, zbase.col col) => {
				AddHeader(header, col.nicename, index+offset);
			});

			// The visibility check is posted instead of called directly because the new cells have
			// zero width until laid out, and CheckColumnVisibility returns early at the first
			// zero-width cell.
			this.RequestLayout ();

			this.Post (delegate {
				CheckColumnVisibility(false, CancellationToken.None);
			});
		}
		
		/// <summary>
		/// Opens a context menu for the long-pressed cell, using the X of the latest touch to find
		/// the column. Image columns get no menu. The cell is highlighted, and both dismissing the
		/// menu and choosing an item notify the adapter so the rows redraw without the highlight.
		/// </summary>
		private void LongClick_Data(object sender, AdapterView.ItemLongClickEventArgs e) {
			if(!(e.View is TableGridViewRow)) {
				return;
			}
			TableGridViewRow row = (TableGridViewRow)e.View;
			// Returns -1 when the X position lies outside every header cell, and no menu is shown
			// then.
			int clickedColumn = this.GetClickedColumn (lastTouchXCoord);

			if(row != null && clickedColumn >= 0) {
				zbase.col column = this._dataPro.GetColumn (clickedColumn);
				if(column.type == "image") {
					return;
				}
				View clickedCell = row.GetChildForColumn (clickedColumn);
				clickedCell.SetBackgroundResource (cellHighlightColorResID);
				PopupMenu popup = new PopupMenu(this.Context, clickedCell);
				MenuInflater inflate = popup.MenuInflater;
				
				if(column.type != "image") {
					inflate.Inflate (Resource.Menu.table_grid_context, popup.Menu);
				}

				// Column types one and many add the select menu, while web, email and phone each
				// add their own link menu; any other type keeps only the base grid menu.
				switch(column.type) {
				case "one":
				case "many":
					inflate.Inflate (Resource.Menu.hyperlink_select, popup.Menu);
					break;
					
				case "web":
					inflate.Inflate (Resource.Menu.Hyperlink_web, popup.Menu);
					break;
				case "email":
					inflate.Inflate (Resource.Menu.hyperlink_email, popup.Menu);
					break;
				case "phone":
					inflate.Inflate (Resource.Menu.hyperlink_phone, popup.Menu);
					break;
					
				default:
					break;
				}
				popup.Show ();

				popup.DismissEvent += (sender2, dismissEvent) => {
					tga.NotifyDataSetChanged();
				};

				popup.MenuItemClick += (sender2, popupEvent) => {
					//HACK for when the column is resized it keeps the backgorund color of the cell always highlighted.
					tga.NotifyDataSetChanged ();
					
					try {
						if(popupEvent.Item.ItemId == Resource.Id.hyperlink_copy) {
							if (clickedCell is TextView) {
								Android.Content.ClipboardManager cm = (Android.Content.ClipboardManager)this.Context.GetSystemService(Context.ClipboardService);
								cm.PrimaryClip = ClipData.NewPlainText ("data", ((TextView)clickedCell).Text);
							}

						} else if(popupEvent.Item.ItemId == Resource.Id.hyperlink_open) {

							string url = ((TextView)clickedCell).Text;
							Intent i = new Intent (Android.Content.Intent.ActionView);
							Android.Net.Uri uri = Android.Net.Uri.Parse(url);
							if(uri.Scheme == null || uri.Scheme == String.Empty) {
								uri = Android.Net.Uri.Parse("http://" + url);
							}
							i.SetData(uri);
							this.Context.StartActivity(i);

						} else if(popupEvent.Item.ItemId == Resource.Id.hyperlink_email) {
							string email_address = ((TextView)clickedCell).Text;

							// ActionSend with the message/rfc822 type lets an email app pick up
							// the address given in ExtraEmail.
							Intent i = new Intent(Intent.ActionSend); 
							i.SetType("message/rfc822");
							i.PutExtra (Intent.ExtraEmail, new string[] { email_address });
							this.Context.StartActivity(i);
							
						} else if(popupEvent.Item.ItemId == Resource.Id.hyperlink_sms) {
							string phone_number = ((TextView)clickedCell).Text;

							// ActionSendto with an smsto URI opens a messaging app addressed to
							// the number in the cell.
							Intent i = new Intent (Intent.ActionSendto,
							                       Android.Net.Uri.FromParts ("smsto", phone_number, null));
							this.Context.StartActivity (i);
						} else if(popupEvent.Item.ItemId == Resource.Id.hyperlink_phone) {
							string phone_number = ((TextView)clickedCell).Text;

							// ActionDial opens the dialer with the number filled in, without
							// placing the call.
							Intent i = new Intent(Intent.ActionDial,
							                      Android.Net.Uri.FromParts("tel", phone_number, null));
							this.Context.StartActivity(i);
						}
					} catch(ActivityNotFoundException ex) {
						Log.Error("zbase", "Couldn't load external intent.", new object[] { ex });
						AlertDialog.Builder notFoundDlg = new AlertDialog.Builder(this.Context);
						notFoundDlg.SetMessage("Couldn't find an application installed to handle that operation.");
						notFoundDlg.SetTitle("Error");
						notFoundDlg.Show();
					}
				};
			}
		}

		/// <summary>
		/// Passes the cell's column index from its Tag to the provider's header-click handling.
		/// </summary>
		private void ClickHeader(LinearLayout clicked) {
			this._dataPro.column_header_clicked ((int)clicked.Tag);
		}

		/// <summary>
		/// Sets an up arrow on the sort column when descending and a down arrow when ascending;
		/// every other cell gets empty text and zero padding so its indicator takes no width. In
		/// stats mode there are no indicators, so nothing changes.
		/// </summary>
		private void RedrawHeaders() {
			if (this._cancellationToken_requery.IsCancellationRequested) {
				return;
			}
			if (!_statsMode) {
				foreach (LinearLayout headerPart in headerViews) {
					if ((int)headerPart.Tag == this._dataPro.SortColumn) {
						TextView text = headerPart.FindViewById<TextView> (sortToggleID);
						if (this._dataPro.SortDescending) {
							text.Text = "↑";
						} else {
							text.Text = "↓";
						}
						text.SetPadding (padding, padding, 0, padding);
					} else {
						TextView text = headerPart.FindViewById<TextView> (sortToggleID);
						text.Text = string.Empty;
						text.SetPadding (0, 0, 0, 0);
					}
				}
			}
		}

		/// <summary>
		/// Shows a filter dialog prefilled with the provider's current filter text. The Clear
		/// button only empties the field and leaves the dialog open; the Filter button, or the
		/// keyboard's Go or None action, passes the text to SetFilter.
		/// </summary>
		public void PromptForFilter() {
			AlertDialog.Builder dlgBuilder = new AlertDialog.Builder(this.Context);
			dlgBuilder.SetTitle(Resource.String.menu_item_filter);

			FrameLayout fl = new FrameLayout(this.Context);
			
			LayoutInflater inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
			inflater.Inflate (Resource.Layout.filter, fl);
			
			EditText inputET = fl.FindViewById<EditText>(Resource.Id.et_filter);
			Button clearBtn = fl.FindViewById<Button> (Resource.Id.btn_clear_filter);
			clearBtn.Click += (sender, e) => {
				inputET.Text = string.Empty;
			};
			inputET.Text = this._dataPro.GetNiceFilterText ();
			inputET.SetImeActionLabel (this.Context.Resources.GetString (Resource.String.menu_item_filter),
			                          Android.Views.InputMethods.ImeAction.Go);
			
			dlgBuilder.SetView(fl);
			dlgBuilder.SetPositiveButton(Resource.String.menu_item_filter, delegate {
				_dataPro.SetFilter(inputET.Text);
			});
			dlgBuilder.SetNegativeButton(Resource.String.cancel, (sender, e) => {});

			AlertDialog dlg = dlgBuilder.Create();
			if (inputET != null) {
				inputET.EditorAction += (sender, e) => {
					if (e.ActionId == Android.Views.InputMethods.ImeAction.None || e.ActionId == Android.Views.InputMethods.ImeAction.Go) {
						dlg.GetButton ((int)DialogButtonType.Positive).PerformClick();
					}
				};
			}
			dlg.Show();	
		}

		/// <summary>
		/// Values returned by FilterStatus.
		/// </summary>
		public static int FILTER_STATUS_NONE = 0;
		public static int FILTER_STATUS_SEARCH = 1;
		public static int FILTER_STATUS_FILTER = 2;

		/// <summary>
		/// Classifies the provider's Where text: with no provider or a null Where it is none, text
		/// wrapped in single quotes is a search made by SearchFor, and any other text counts as a
		/// filter. For example 'abc' in quotes gives SEARCH and abc without quotes gives FILTER.
		/// </summary>
		public int FilterStatus() {
			if(this._dataPro == null) {
				return FILTER_STATUS_NONE;
			}
			string filter = this._dataPro.Where;
			if(filter == null) {
				return FILTER_STATUS_NONE;
			}
			if(filter.StartsWith("'") && filter.EndsWith("'")) {
				return FILTER_STATUS_SEARCH;
			} else {
				return FILTER_STATUS_FILTER;
			}
		}

		/// <summary>
		/// Trim removes every leading and trailing quote, so 'abc' gives abc and ''abc'' also gives
		/// abc; text not wrapped in quotes gives an empty result.
		/// </summary>
		public String GetSearchQuery() {
			string filter = this._dataPro.Where;
			if(filter != null && filter.StartsWith("'") && filter.EndsWith("'")) {
				return filter.Trim("'".ToCharArray());
			} else {
				return string.Empty;
			}
		}

		/// <summary>
		/// Wrapping the text in single quotes is the marker FilterStatus and GetSearchQuery look
		/// for; null or empty input clears the filter.
		/// </summary>
		public void SearchFor(String str) {
			if(str != null && str.Length > 0) {
				this._dataPro.SetFilter("'" + str + "'");
			} else {
				this._dataPro.SetFilter(string.Empty);
			}
			tga.NotifyDataSetChanged ();
		}
		
		/// <summary>
		/// Maps the cell's drawing rect into the scroll view's content coordinates and compares it
		/// with the visible window from ScrollX to ScrollX plus Width. With ScrollX 300 and Width
		/// 480, a cell spanning 100 to 250 is left, a cell from 800 is right, and a cell spanning
		/// 250 to 350 is on screen even though only part of it shows. If the mapping throws, the
		/// cell counts as right.
		/// </summary>
		private int isOffScreenHorizontal(View child) {
			Rect offsetViewBounds = new Rect ();
			child.GetDrawingRect (offsetViewBounds);
			try {
				this.mHorizon.OffsetDescendantRectToMyCoords(child, offsetViewBounds);
			} catch (System.Exception e) {
				return SortToggle.OFFSCREEN_RIGHT;
			}
			
			if (offsetViewBounds.Right < this.mHorizon.ScrollX) {
				return SortToggle.OFFSCREEN_LEFT; // completely off the screen
			}
			if (offsetViewBounds.Left > (this.mHorizon.ScrollX + this.mHorizon.Width)) {
				return SortToggle.OFFSCREEN_RIGHT;
			}
			return SortToggle.ONSCREEN;
		}
		
		/// <summary>
		/// Scans header cells left to right for the first and last one on screen; cells to the left
		/// are skipped and the first cell to the right ends the scan. With cells 0 and 1 left, 2 to
		/// 4 on screen and 5 right, the range is 2 to 4. If no cell is on screen, first stays -1
		/// and last 0. The adapter and rows change only when forced or when the adapter reports the
		/// range differs.
		/// </summary>
		private void CheckColumnVisibility(bool forceRedraw, CancellationToken token) {
			if(token.IsCancellationRequested) {
				return;
			}
			int firstVisibleColumn = -1;
			int lastVisibleColumn = 0;
			for (int i = 0; i < this.headerViews.Count; i++) {
				View child = this.headerViews [i];
				if (child.Width == 0) { // not laid out yet; try again later.
					firstVisibleColumn = -1;
					lastVisibleColumn = 0;
					return;
				}
				
				int status = this.isOffScreenHorizontal (child);
				if (status == SortToggle.OFFSCREEN_LEFT) {
					continue; // too far left
				} else if (status == SortToggle.ONSCREEN) {
					if (firstVisibleColumn == -1) {
						firstVisibleColumn = i;
					}
					lastVisibleColumn = i;
				} else if (status == SortToggle.OFFSCREEN_RIGHT) {
					break; // too far right; stop looking
				}
			}
			
			if (this.tga != null) {
				if (forceRedraw || this.tga.NeedsColumnRefresh(firstVisibleColumn, lastVisibleColumn)) {
					if(token.IsCancellationRequested) {
						return;
					}
					this.tga.SetVisibleColumns (firstVisibleColumn, lastVisibleColumn);
					// the list has to be hidden while the rows are updated, otherwise it will not update each child's visibility.
					mlv.Visibility = ViewStates.Invisible;

					// if we did redraw, it has to go through and recompute the columns for each row.
					TableGridViewRow.columnAnalysisData sharedData = null;
					forEachGridRow(delegate(TableGridViewRow row) {
						tga.HandleColumnVisibility(row, false, ref sharedData);
					}, token);

					mlv.Visibility = ViewStates.Visible;

					this.previousLastVisibleColumn = lastVisibleColumn;
					this.previousFirstVisibleColumn = firstVisibleColumn;
				}
			}
		}

		int previousFirstVisibleColumn;
		int previousLastVisibleColumn;
		int previousYScrollPosition;
		
		/// <summary>
		/// Reruns the column visibility check on every horizontal scroll so the adapter always has
		/// the on-screen column range.
		/// </summary>
		private class zHorizontalScrollView : HorizontalScrollView {
			public TableGridView Owner;
			public zHorizontalScrollView(Context context) : base(context) {
		
			}
			public zHorizontalScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {

			}
			public zHorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) {

			}
			protected override void OnScrollChanged(int l, int t, int oldl, int oldt) {
				base.OnScrollChanged(l, t, oldl, oldt);
				this.Owner.CheckColumnVisibility (false, CancellationToken.None);
			}
		}
		
		/// <summary>
		/// Forwards double taps to the owning grid, then returns the base result.
		/// </summary>
		private class TableGridGestureListener : GestureDetector.SimpleOnGestureListener {
			private TableGridView owner;
			public TableGridGestureListener(TableGridView owner) {
				this.owner = owner;
			}
			
			public override bool OnDoubleTap (MotionEvent e)
			{
				this.owner.OnDoubleTap(e);
				return base.OnDoubleTap (e);
			}
		}

		#region touch events
		private ScaleGestureDetector sgd;
		private GestureDetector gestureDetector;
		/// <summary>
		/// Turns pinch gestures into resizing. Each scale event passes the current finger span
		/// divided by the span at gesture start, so the value is cumulative: fingers that start 200
		/// px apart and are now 300 px apart give 1.5, not the change since the last event.
		/// </summary>
		private class TableGridScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener {
			private  TableGridView owner;
			private float mInitialSpan;
			private float mScaleFactor;

			public TableGridScaleListener (TableGridView owner) {
				this.owner = owner;
			}
			
			public override bool OnScale (ScaleGestureDetector detector)
			{
				if (detector.ScaleFactor < 1.0f) { // zoom out
					this.mScaleFactor = detector.ScaleFactor * 0.9f;
				} else {
					this.mScaleFactor = detector.ScaleFactor * 1.1f;
				}
				this.owner.resizeColumn (detector.CurrentSpan / this.mInitialSpan);
				return true;
			}
			
			/// <summary>
			/// Records the starting span that OnScale divides by and lets the owner choose column
			/// or row resizing.
			/// </summary>
			public override bool OnScaleBegin (ScaleGestureDetector detector)
			{
				this.mInitialSpan = detector.CurrentSpan;
				this.mScaleFactor = detector.ScaleFactor;
				this.owner.startResizing ();
				return true;
			}
			
			/// <summary>
			/// Stores the new size, then passes -1 so no header stays highlighted and no column
			/// stays in resize mode.
			/// </summary>
			public override void OnScaleEnd (ScaleGestureDetector detector)
			{
				this.mScaleFactor = 0.0f;
				this.owner.FinishResizing ();
				this.owner.setResizingColumn (-1);
			}
		}
		
		/// <summary>
		/// Records X for long presses, then takes the event away from the children when a double
		/// tap is detected, a scale is in progress, or more than one finger is down, so the list
		/// does not scroll during a pinch.
		/// </summary>
		public override bool OnInterceptTouchEvent (MotionEvent ev)
		{
			lastTouchXCoord = ev.GetX ();
			if (this.gestureDetector.OnTouchEvent (ev)) {
				return true;
			}
			if (this.sgd.OnTouchEvent (ev) && this.sgd.IsInProgress) {
				return true;
			}
			if (ev.PointerCount > 1) {
				return true;
			}
			return base.OnInterceptTouchEvent (ev);
		}
		
		// This is specifically for scaling and double tap, 
		// single tap is intercepted by the child
		public override bool OnTouchEvent (MotionEvent e)
		{
			if (this.gestureDetector.OnTouchEvent (e))
				return true;
			if (this.sgd.OnTouchEvent(e) && this.tga != null && this.tga.getCurrentlyResizingColumn() >= 0 && this.sgd.IsInProgress) { // second condition because on mono for android it still seems to pass the touch events down.
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Row Y positions are relative to the list, which sits below the header, so the first
		/// header's height is added. With a header 60 px high and a row at Y 0 and 50 px high, a
		/// touch at Y 80 gives a row top of 60 and falls within 60 to 110, so that row is chosen.
		/// Returns null when no header exists or no row is under the touch.
		/// </summary>
		private TableGridViewRow GetClickedRow (MotionEvent e)
		{
			TableGridViewRow selected = null;
			for (int i = 0; i < this.mlv.ChildCount; i++) {
				View theChild = this.mlv.GetChildAt (i);
				if (theChild.GetType () == typeof(TableGridViewRow) && this.headerViews.Count > 0) {
					float rowTop = theChild.GetY () + this.headerViews [0].Height;
					if (e.GetY () < rowTop) {
						break;
					} else if (e.GetY () >= rowTop && e.GetY () <= rowTop + theChild.Height) {
						selected = (TableGridViewRow)theChild;
						break;
					}
				}
			}
			return selected;
		}
		
		/// <summary>
		/// Adds the horizontal scroll to the touch X before comparing with header positions. With
		/// ScrollX 200 and a touch at 100, the position is 300; a cell at X 250 that is 120 wide
		/// covers 250 to 370, so its Tag is returned. Both edges are inclusive, so on a shared edge
		/// the left cell wins.
		/// </summary>
		private int GetClickedColumn (float x)
		{
			for (int i = 0; i < this.headerViews.Count; i++) {
				View theChild = this.headerViews [i];
				float end = theChild.GetX ();
				float xActual = x + this.mHorizon.ScrollX;
				if (xActual < end) {
					break;
				}
				if (xActual >= end && xActual <= end + theChild.Width) {
					return (int)theChild.Tag;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Edits the tapped cell only outside stats mode and only when both a row and a column were
		/// hit; it always reports the tap as handled.
		/// </summary>
		public bool OnDoubleTap(MotionEvent e) {
			if(!_statsMode) {
				LinearLayout _selected = this.GetClickedRow (e);
				int selCol = this.GetClickedColumn (e.GetX ());
				if (_selected != null && selCol >= 0) {
					this.DoubleTapInGridRow (_selected, selCol);
				}
			}
			return true;
		}

		/// <summary>
		/// A column picked through the header menu means the pinch resizes that column's width;
		/// otherwise it resizes the height of all rows.
		/// </summary>
		public void startResizing() {
			if (this.tga.getCurrentlyResizingColumn() >= 0) {
				this.tga.startResizingColumnWidth();
			} else {
				this.tga.startResizingRowHeight();
			}
		}
		
		/// <summary>
		/// Stores the final width or row height through the provider, then rechecks visible columns
		/// because widths may have changed.
		/// </summary>
		public void FinishResizing() {
			if (this.tga.getCurrentlyResizingColumn() >= 0) {
				int column = this.tga.getCurrentlyResizingColumn ();
				this._dataPro.store_column_width (column, this._dataPro.GetColumnWidth(column));
			} else {
				this._dataPro.store_row_height(this._dataPro.GetRowHeight());
			}
			CheckColumnVisibility(false, CancellationToken.None);
		}

		/// <summary>
		/// Visits only the rows the list currently has as children, skipping any other view type,
		/// and checks the token before each row.
		/// </summary>
		public void forEachGridRow(Action<TableGridViewRow> callback, CancellationToken token) {
			// we don't implement ForEach because we don't necessarily need to iterate over all rows all the time.
			for (int i = 0; i < this.mlv.ChildCount; i++) {
				if(token.IsCancellationRequested) {
					return;
				}
				View theChild = this.mlv.GetChildAt (i);
				if (theChild.GetType () == typeof(TableGridViewRow)) {
					callback((TableGridViewRow)theChild);
				}
			}
		}

		/// <summary>
		/// Image rendering is turned off while sizes change and turned back on in finally even if
		/// resizing throws. For a column, the header cell is given the provider's new width so it
		/// stays aligned with the data cells.
		/// </summary>
		public void resizeColumn(float delta) {
			if (tga.getCurrentlyResizingColumn () >= 0) {
				int resize = tga.getCurrentlyResizingColumn ();

				tga.RenderingImages (false);
				try {
					tga.resizeColumn (resize, delta);
					(headerViews [resize]).LayoutParameters = new LinearLayout.LayoutParams (this._dataPro.GetActualColumnWidth (resize), LayoutParams.WrapContent);
					forEachGridRow ((TableGridViewRow row) => {
						row.ResizeColumn (resize);
					}, CancellationToken.None);
				} finally {
					tga.RenderingImages (true);
				}
			} else {
				tga.resizeRows (delta);

				tga.RenderingImages (false);
				try {
					forEachGridRow ((TableGridViewRow row) => {
						row.ResizeRow ();
					}, CancellationToken.None);
				} finally {
					tga.RenderingImages (true);
				}
			}
		}
		#endregion

		/// <summary>
		/// Highlights the header at the given index and clears every other one, so -1 clears them
		/// all, then tells the adapter which column is being resized.
		/// </summary>
		private void setResizingColumn(int position) {
			for(int i = 0; i < this.headerViews.Count; i++) {
				if(position == i) {
					this.headerViews[i].SetBackgroundResource(Resource.Drawable.cell_highlight);
				} else {
					this.headerViews[i].SetBackgroundResource(Resource.Drawable.cell_no_highlight);
				}
			}
			this.tga.setCurrentResizingColumn(position);
			this.Post(delegate {
				this.tga.NotifyDataSetChanged(); // redrawing the sorter took too long.
			});
		}
		
		/// <summary>
		/// Shows the header menu; choosing resize mode shows a hint and selects this cell's column
		/// for pinch resizing.
		/// </summary>
		private void LongClickHeader(LinearLayout ll) {
			int position = (int)ll.Tag;
			
			PopupMenu popup = new PopupMenu(this.Context, ll);
			MenuInflater inflate = popup.MenuInflater;
			inflate.Inflate (Resource.Menu.column_header_actions, popup.Menu);
			popup.Show ();
			popup.MenuItemClick += (sender2, popupEvent) => {
				if(popupEvent.Item.ItemId == Resource.Id.column_header_resize_mode) {
					Toast.MakeText(this.Context, Resource.String.instruct_double_tap, ToastLength.Short).Show();
					this.setResizingColumn(position);
				}
			};
		}

		/// <summary>
		/// Builds one argument per column, in provider column order, from the extras that
		/// InsertActivity returns under each column's real name. Images are scaled and stored as
		/// PNG bytes; a missing or undecodable image is stored as null.
		/// </summary>
		public void InsertRow(Intent data) {
			// A provider is made here when none exists, with the same arguments Resume uses.
			if (this._dataPro == null) {
				this._dataPro = new TableDataProvider ((Activity)this.Context, dbfile, tbl,  _otherTableForAssoc, _rowIdForAssoc);
			}
			this._dataPro.Requery (CancellationToken.None); // to make last/first inserted rows work.
			object[] args = new object[this._dataPro.GetColumnCount()];
			this._dataPro.IterateOverColumns((int index, zbase.col col) => {
				if(col.type == "image") {
					string file = data.GetStringExtra(col.realname);
					if(file != null) { // check to see if not empty image
						Bitmap bt = GridHelpers.ScaleImage(file);
						if(bt != null) {
							// The stream starts at the bitmap's byte count; the PNG format is
							// lossless, so the quality value 80 has no effect.
							using(MemoryStream ms = new MemoryStream (bt.ByteCount)) {
								bt.Compress (Bitmap.CompressFormat.Png, 80, ms);
								args[index] = ms.ToArray ();
							}
						}
					} else {
						args[index] = null;
						//works because default val for blob they can be null.
					}
				} else {
					// Other column types take the string extra under the column's real name, which
					// is null when the extra is absent.
					args[index] = data.GetStringExtra (col.realname);
				}
			});
			this._dataPro.AddRecord (args);
		}
		
		/// <summary>
		/// Starts InsertActivity with one parcelable per column (real name, definition and type)
		/// plus the real names of the file and table, using request code 0; the result goes back to
		/// the hosting activity.
		/// </summary>
		public void AddRecord() {
			Intent intent = new Intent (this.Context, typeof(InsertActivity));
			Bundle extras = new Bundle ();

			// pass in the column data to the insert activity.
			IList<IParcelable> columnArray = new List<IParcelable>();
			this._dataPro.IterateOverColumns ((int index, zbase.col col) => {
				columnArray.Add(new ColumnParcelable(col.realname, col.defin, col.type));
			});
			intent.PutParcelableArrayListExtra ("columns", columnArray);
			intent.PutExtra ("dbfile", this.dbfile.realname);
			intent.PutExtra ("table", this.tbl.realname);

			(this.Context as Activity).StartActivityForResult (intent, 0);
		}
		
		/// <summary>
		/// Uses the list's single checked position and returns when nothing is checked. The
		/// position is captured before the dialog, and on Yes the row is removed and the adapter
		/// notified on a later UI pass.
		/// </summary>
		public void DeleteRecord() {
			int position = this.mlv.CheckedItemPosition;
			if(position < 0) {
				return;
			}
			
			new AlertDialog.Builder(this.Context).SetIcon (Android.Resource.Drawable.IcDialogAlert)
				.SetTitle (Resource.String.alert)
				.SetMessage (Resource.String.delete_record_prompt)
				.SetPositiveButton (Resource.String.yes, delegate {
				this._dataPro.RemoveRow(position);
				this.Post (delegate {
					this.tga.NotifyDataSetChanged();
				});
			})
				.SetNegativeButton (Resource.String.cancel, (sender, e) => { }).Show ();
		}
		
		/// <summary>
		/// Checks in order: calculation columns, many columns, GridHelpers permission, and then bit
		/// value 64 in col.flags. The first failed check shows a short toast, most of them naming
		/// the column, and returns false.
		/// </summary>
		public bool is_editable(zbase.col col) {
			if (col.type == "calculation") {
				Toast.MakeText (this.Context, string.Format (this.Context.Resources.GetString (Resource.String.error_calculation_field_not_editable), col.nicename), ToastLength.Short).Show ();
				return false;
			}
			if (col.type == "many") {
				Toast.MakeText (this.Context, this.Context.Resources.GetString (Resource.String.coming_soon), ToastLength.Short).Show ();
				return false;
			}
			if (!GridHelpers.allowed_to_edit (col)) {
				Toast.MakeText (this.Context, string.Format (this.Context.Resources.GetString (Resource.String.new_permission_column_not_editable), col.nicename), ToastLength.Short).Show ();
				return false;
			}
			if ((col.flags & 64) == 64) {
				Toast.MakeText (this.Context, string.Format (this.Context.Resources.GetString (Resource.String.column_not_editable_because_renamed), col.nicename), ToastLength.Short).Show ();
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// For image columns, builds an inflated frame with an ImageView and buttons to take or
		/// choose a photo; for every other type, builds an EditText whose input type and action
		/// label follow the column type. The context must be an Activity because photo results are
		/// applied through RunOnUiThread.
		/// </summary>
		public static View CreateEditorForColType(Context context, string type) {
			View input = null;
			
			if (type == "image") {
				LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
				FrameLayout fl = new FrameLayout(context);
				inflater.Inflate (Resource.Layout.grid_image_input, fl);
				ImageView iv = fl.FindViewById<ImageView>(Resource.Id.iv_edit_image);
				Button takePhoto = fl.FindViewById<Button> (Resource.Id.btn_grid_takephoto);

				takePhoto.Click += delegate {
					var picker = new Xamarin.Media.MediaPicker(context);
					if (!picker.IsCameraAvailable) {
						Console.WriteLine("No camera!");
						return;
					}
					
					picker.TakePhotoAsync(new Xamarin.Media.StoreCameraMediaOptions {
						Name = "test.jpg", Directory = "MediaPickerSample"
					}).ContinueWith (task =>
                     {
						if (task.IsCanceled)
							return;
						// The photo is copied to a temp file and scaled on the continuation
						// thread; only the view updates run on the UI thread.
						string resultFilePath = task.Result.Path;
						var resultFile  = System.IO.Path.GetTempFileName(); // copy to accessible location; can't access "path" for some reason online (access denied -- must not be in our sandbox?)
						System.IO.File.Copy(resultFilePath, resultFile, true);
						resultFilePath = resultFile;
						var bt = GridHelpers.ScaleImage(resultFilePath); // scales the image if necessary, if it's too big.

						(context as Activity).RunOnUiThread(() => {
							// The temp file path stored in Tag is what the image save in
							// DoubleTapInGridRow reads; a Tag that is still null means no new
							// image was picked.
							fl.Tag = resultFilePath;
							if(bt != null) {
								iv.SetImageBitmap(bt);
							} else {
								iv.SetImageResource(Android.Resource.Color.Transparent);
							}
						});
					});
				};

				Button choosePhoto = fl.FindViewById<Button> (Resource.Id.btn_grid_choosephoto);
				choosePhoto.Click += delegate {
					var picker = new Xamarin.Media.MediaPicker(context);
					if (!picker.PhotosSupported) {
						Console.WriteLine("No photo support!");
						return;
					}
					
					picker.PickPhotoAsync().ContinueWith(t => {
						if (t.IsCanceled || t.IsFaulted)
							return;

						string resultFilePath = t.Result.Path;
						var resultFile  = System.IO.Path.GetTempFileName(); // copy to accessible location; can't access "path" for some reason online (access denied -- must not be in our sandbox?)
						System.IO.File.Copy(resultFilePath, resultFile, true);
						resultFilePath = resultFile;
						var bt = GridHelpers.ScaleImage(resultFilePath); // scales the image if necessary, if it's too big.

						(context as Activity).RunOnUiThread(() => {
							fl.Tag = resultFilePath;
							if(bt != null) {
								iv.SetImageBitmap(bt);
							} else {
								iv.SetImageResource(Android.Resource.Color.Transparent);
							}
						});
					});
				};

				input = fl;
			} else {
				EditText et = new EditText(context);
				// Integer gets signed numbers, real and decimal also allow a decimal point, phone
				// uses the phone keypad, and web and email use text variants.
				if(type == "integer") {
					et.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
				} else if(type =="real" || type == "decimal") {
					et.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal;
				} else if(type == "phone") {
					et.InputType = InputTypes.ClassPhone;
				} else if(type == "web") {
					et.InputType = InputTypes.TextVariationUri | InputTypes.ClassText;
				} else if(type == "email") {
					et.InputType = InputTypes.TextVariationEmailAddress | InputTypes.ClassText;
				}

				if(type != "text") { // Textarea text entry should have ENTER for NEWLINE and a global OK button.
					et.SetImeActionLabel (context.Resources.GetString (Resource.String.save),
					                      Android.Views.InputMethods.ImeAction.Go);
				}
				input = et;
			}
			
			return input;
		}
		
		/// <summary>
		/// Rejects columns that is_editable refuses, highlights the cell, and builds an editor for
		/// its type. Time, date and datetime columns go to picker dialogs instead; all other types
		/// get a dialog whose Save writes the new value by row id, requeries and redraws, while
		/// Cancel only redraws to clear the highlight.
		/// </summary>
		public void DoubleTapInGridRow(LinearLayout gridRow, int colIndex) {
			zbase.col col = this._dataPro.GetColumn (colIndex);
			if (!this.is_editable (col)) {
				return;
			}
			TableGridViewRow row = (TableGridViewRow)gridRow;
			// The row id is captured before any dialog opens, so Save writes to that record even
			// if the list later reuses this row view.
			long rowid = this._dataPro.GetRowID (row.Position);
			View clickedCell = row.GetChildForColumn (colIndex);
			clickedCell.SetBackgroundResource (cellHighlightColorResID);
			string header = string.Empty;
			string headerMessage = this.Context.Resources.GetString (Resource.String.update_column_with_name);
			View input = null;
			string[] choices = null;

			switch(col.type) {
			case "image":
				ViewGroup vg = (ViewGroup)CreateEditorForColType(this.Context, col.type);
				var iv = vg.FindViewById<ImageView>(Resource.Id.iv_edit_image);
				// Shows the stored image, passed through ScaleImage with 640 and 480; a missing or
				// undecodable image leaves the view transparent.
				byte[] img = this._dataPro.RenderAsImage(row.Position, colIndex);
				if (img != null) {
					Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeByteArray (img, 0, img.Length);
					Bitmap bt = GridHelpers.ScaleImage (bitmap, 640, 480);
					if (bt != null) {
						iv.SetImageBitmap (bt);
					} else {
						iv.SetImageResource (Android.Resource.Color.Transparent);
					}
				} else {
					iv.SetImageResource (Android.Resource.Color.Transparent);
				}
				input = vg;
				break;
			
			default:
				// The message is filled with the localized word for value and the column's display
				// name.
				header = string.Format (headerMessage, this.Context.Resources.GetString (Resource.String.value), col.nicename);
				input = CreateEditorForColType(this.Context, col.type);
				((EditText)input).Text = ((TextView)clickedCell).Text;
				break;
			}

			if (col.type == "time") {
				//create the editor when saving.
				this.EditTime(row.Position, colIndex, ((TextView)clickedCell).Text);
			} else if (col.type == "date" || col.type == "datetime") {
				//create the editor when saving.
				this.EditDateTime(row.Position, colIndex, ((TextView)clickedCell).Text);
			} else {
				AlertDialog.Builder alert = new AlertDialog.Builder(this.Context);
				alert.SetTitle(Resource.String.enter_new_value);
								
				if(header != string.Empty) {
					alert.SetMessage(header);
				}

				alert.SetView(input);
				alert.SetPositiveButton(Resource.String.save, delegate {
					if(input is EditText) {
						this._dataPro.UpdateCell(rowid, colIndex, ((EditText)input).Text);
					} else if (input is ListView) {
						int position = ((ListView)input).CheckedItemPosition;
						if(position >= 0) {
							this._dataPro.UpdateCell (rowid, colIndex, choices [position]);
						}
					} else if(col.type == "image" && input.Tag != null) {
						//going to save the image
						var iv = ((FrameLayout)input).FindViewById<ImageView>(Resource.Id.iv_edit_image);

						// An image is saved only when the user picked a new one: with none picked
						// the Tag is null and the cell is left unchanged, as it is when the picked
						// file does not decode.
						Bitmap actualBitmap = GridHelpers.ScaleImage((string)input.Tag);
						if(actualBitmap != null) {
							using(MemoryStream ms = new MemoryStream ()) {
								actualBitmap.Compress (Bitmap.CompressFormat.Png, 80, ms);
								byte[] imageData = ms.ToArray ();
								this._dataPro.UpdateCell (rowid, colIndex, imageData);
							}
						}
					}
					// Requery runs on the UI thread with no token, so the adapter sees the saved
					// value when notified.
					this._dataPro.Requery (CancellationToken.None);
					this.tga.NotifyDataSetChanged();
				});
				
				alert.SetNegativeButton(Resource.String.cancel, delegate {
					this.tga.NotifyDataSetChanged();
				});
				
				AlertDialog dlg = alert.Create();
				// Go or None submits the dialog for every editor except text, where Enter must
				// stay a newline.
				if(input is EditText && col.type != "text") {
					EditText _edit = (EditText)input;
					_edit.EditorAction += (sender, e) => {
						if (e.ActionId == Android.Views.InputMethods.ImeAction.None || e.ActionId == Android.Views.InputMethods.ImeAction.Go) {
							dlg.GetButton ((int)DialogButtonType.Positive).PerformClick ();
						}
					};
				}
				dlg.Show();
			}
		}
		
		/// <summary>
		/// Seeds a date picker from the cell: datetime columns parse the provider's raw text with
		/// zbase.parse_datetime, date columns parse the shown text with the invariant culture, and
		/// any failure falls back to now. Date columns store year-month-day with zero-padded
		/// fields; datetime columns open a second dialog for the time.
		/// </summary>
		public void EditDateTime(int row, int colIndex, string displayedValue) {
			zbase.col col = this._dataPro.GetColumn (colIndex);
			long rowid = this._dataPro.GetRowID (row);
			DateTime dt = DateTime.Now;
			try {
				if (col.type == "datetime") {
					string dtString = _dataPro.RenderAsText (row, colIndex, true);
					dt = zbase.parse_datetime (dtString);
				} else {
					Console.WriteLine("date: " + displayedValue);
					dt = DateTime.Parse(displayedValue, CultureInfo.InvariantCulture);
				}
			} catch(Exception e) {
				dt = DateTime.Now;
			}
			AlertDialog.Builder alert = new AlertDialog.Builder(this.Context);
			DatePicker datePicker = new DatePicker(this.Context);
			datePicker.DateTime = dt;
			alert.SetView(datePicker);
			alert.SetPositiveButton(Android.Resource.String.Ok, delegate {
				System.DateTime dtDate = datePicker.DateTime;
				if (col.type == "date") {
					this._dataPro.UpdateCell (rowid, colIndex, new System.DateTime (dtDate.Year, dtDate.Month, dtDate.Day).ToString("yyyy-MM-dd"));
					this.tga.NotifyDataSetChanged();
				} else if (col.type == "datetime") {
					AlertDialog.Builder alert2 = new AlertDialog.Builder(this.Context);
					TimePicker timePicker = new TimePicker(this.Context);
					// The picker shows a 12-hour clock, but CurrentHour is still 0 to 23, which is
					// why the saved value can use the 24-hour HH field.
					timePicker.SetIs24HourView (Java.Lang.Boolean.False);
					timePicker.CurrentHour = new Java.Lang.Integer(dt.Hour);
					timePicker.CurrentMinute = new Java.Lang.Integer(dt.Minute);
					alert2.SetView (timePicker);
					alert2.SetPositiveButton (Android.Resource.String.Ok, delegate {
						// Seconds are always zero; the stored text has zero-padded date, 24-hour
						// time and three fraction digits.
						DateTime newDateTime = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, (int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0, DateTimeKind.Local);
						this._dataPro.UpdateCell (rowid, colIndex, newDateTime.ToString ("yyyy-MM-dd HH:mm:ss.fff"));
						this.tga.NotifyDataSetChanged();
					});
					alert2.SetNegativeButton (Android.Resource.String.Cancel, delegate {
						this.tga.NotifyDataSetChanged();
					});
					alert2.Create().Show();
				}
			});
				
			alert.SetNegativeButton(Android.Resource.String.Cancel, delegate {
				this.tga.NotifyDataSetChanged();
			});
			alert.Create().Show();
		}
		
		/// <summary>
		/// Seeds a time picker from the shown text, falling back to now if it does not parse. Only
		/// the time of day is saved, with zero seconds and seven fraction digits: a picked 2 PM and
		/// 5 minutes is stored as 14:05:00.0000000.
		/// </summary>
		public void EditTime(int row, int colIndex, string displayedValue) {
			zbase.col col = this._dataPro.GetColumn (colIndex);
			long rowid = this._dataPro.GetRowID (row);
			DateTime dt = DateTime.Now;
			try {
				Console.WriteLine("date: " + displayedValue);
				dt = DateTime.Parse(displayedValue, CultureInfo.InvariantCulture);
			} catch(Exception e) {
				dt = DateTime.Now;
			}

			AlertDialog.Builder alert = new AlertDialog.Builder(this.Context);
			TimePicker timePicker = new TimePicker(this.Context);
			timePicker.SetIs24HourView (Java.Lang.Boolean.False);
			timePicker.CurrentHour = new Java.Lang.Integer(dt.Hour);
			timePicker.CurrentMinute = new Java.Lang.Integer(dt.Minute);
			alert.SetView (timePicker);
			alert.SetPositiveButton (Android.Resource.String.Ok, delegate {
				// The DateTime.MinValue date part only makes the value constructible; the format
				// writes nothing but the time.
				DateTime dateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, (int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0, DateTimeKind.Local);
				this._dataPro.UpdateCell(rowid, colIndex, dateTime.ToString("HH:mm:ss.fffffff"));
				this.tga.NotifyDataSetChanged();
			});
			alert.SetNegativeButton (Android.Resource.String.Cancel, delegate {
				this.tga.NotifyDataSetChanged();
			});
			alert.Create().Show();
		}
	}

}
