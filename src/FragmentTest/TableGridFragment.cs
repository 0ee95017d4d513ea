/*
 * Shows one table of a synced database file in a TableGridView, or its statistics when stats mode
 * is set. NewInstance packs the database file name, table names, mode and association row id into
 * the Arguments bundle. OnCreateView then starts a background task that resolves those names to
 * dbfile and tbl objects, and a UI-thread continuation builds the grid into the frame. OnResume
 * and OnPause forward Resume and Suspend to the grid, and the bSuspending flag covers a pause that
 * happens before the grid exists. Menu actions and activity results act only once dbfile, tbl and
 * the grid are all set. SortToggle holds per-column sort state.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace FragmentTest
{
        public class TableGridFragment : Fragment, View.IOnTouchListener
        {
                /// <summary>
                /// dbfile and tbl stay null until the background lookup finds them. Every later
                /// action checks both before using the grid.
                /// </summary>
                zbase_xplat.zbase.dbfile dbfile;
                zbase_xplat.zbase.tbl tbl;
				/// <summary>
				/// Stays null when no association table name was passed or when that table is not
				/// found.
				/// </summary>
				zbase_xplat.zbase.tbl _otherTableForAssoc;
				byte[] _rowIdForAssoc;
				Android.OS.Handler mHandler;
				View contentView;
				bool statsMode;
				/// <summary>
				/// True between OnPause and OnResume, so a grid created during a pause is not
				/// resumed early.
				/// </summary>
				bool bSuspending;

				TableGridView tgv;

                public TableGridFragment()
                        : base()
                {
						mHandler = new Handler();
                }

				/// <summary>
				/// dbfile and tbl must not be null, because their realname fields are read
				/// directly. otherTableForAssoc may be null and is then stored as a null string.
				/// Only names are stored, so the objects are looked up again when the view is
				/// created.
				/// </summary>
				public static TableGridFragment NewInstance(bool statsOnly, zbase_xplat.zbase.dbfile dbfile, zbase_xplat.zbase.tbl tbl, zbase_xplat.zbase.tbl otherTableForAssoc, byte[] rowIdForAssoc)
				{
					var frag = new TableGridFragment();
					
					var args = new Bundle();
					args.PutBoolean("statsMode", statsOnly);
					args.PutString("dbfile.realname", dbfile.realname);
					args.PutString("tbl.realname", tbl.realname);
					string otherTableRealname = null;
					if (otherTableForAssoc != null) {
						otherTableRealname = otherTableForAssoc.realname;
					}
					args.PutString("otherTableForAssoc.realname", otherTableRealname);
					args.PutByteArray("rowIdForAssoc", rowIdForAssoc);
					frag.Arguments = args;
					
					return frag;
				}

                public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
                {
						contentView = inflater.Inflate(Resource.Layout.TableFragment, container, false);
						
						LoadTableInfoInBg ();
                        return contentView;
                }
				
				void LoadTableInfoInBg ()
				{
					var dbFileRealName = this.Arguments.GetString ("dbfile.realname");
					var tblRealName = this.Arguments.GetString ("tbl.realname");
					// The null default means no association table was given.
					var otherTblRealName = this.Arguments.GetString ("otherTableForAssoc.realname", null);
					statsMode = this.Arguments.GetBoolean ("statsMode", false);
					_rowIdForAssoc = this.Arguments.GetByteArray ("rowIdForAssoc");

					System.Threading.Tasks.Task.Factory.StartNew(() => {
						
						// The database file is matched by realname across all listed files. If
						// none matches, the task ends and no grid is shown.
						var dbfiles = zbase_xplat.zbase.list_dbfiles();
						foreach (var d in dbfiles) {
							if (d.realname == dbFileRealName) {
								this.dbfile = d;
								break;
							}
						}
						if (this.dbfile == null) {
							return;
						}
						// The database is opened and disposed separately for each table lookup, so
						// no connection outlives the task.
						using (var db = zbase_xplat.zbase.open (zbase_xplat.zbase.get_path_for (dbfile.realname))) {
							this.tbl = GridHelpers.find_tbl (db, tblRealName);
						}
						if (this.tbl == null) {
							return;
						}
						if (otherTblRealName != null) {
							using (var db = zbase_xplat.zbase.open (zbase_xplat.zbase.get_path_for (dbfile.realname))) {
								this._otherTableForAssoc = GridHelpers.find_tbl (db, otherTblRealName);
							}
						}
					}).ContinueWith(task => {
						// If the task faulted after tbl was already found, for example while
						// looking up the association table, the alert is shown and the grid below
						// is still built.
						if (task.IsFaulted && this.Activity != null) {
							this.Activity.RunOnUiThread(() => GridHelpers.AlertException(this.Activity, task.Exception.InnerException));
						}
						// The continuation runs even when the lookup returned early, so tbl is
						// checked again here, and the fragment may have left its activity since.
						if (this.tbl != null && !task.IsCanceled && this.Activity != null) {
							Activity.RunOnUiThread(() => {
								this.ResetTitle ();
								var frame = contentView.FindViewById<Android.Widget.FrameLayout>(Resource.Id.tableGridViewFrame);
								tgv = new TableGridView(this.Activity, dbfile, tbl, this._otherTableForAssoc, this._rowIdForAssoc);
								if (statsMode) {
									tgv.SetStatsMode(true);
								}
								// Clearing the frame first means that a repeated load leaves only
								// one grid in it.
								frame.RemoveAllViews();
								frame.AddView(tgv);
								// A fragment paused meanwhile resumes the grid in OnResume.
								if (!bSuspending) {
									tgv.Resume();
								}
								
								// Rebuilds the menu now that tbl is known, so the grid actions are
								// in place.
								this.Activity.InvalidateOptionsMenu ();
							});
						}
					});
				}

                public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
                {
                        // TableActions is always added. Stats mode then adds TablesStatsActions,
                        // and grid mode adds TablesGridActions.
                        menuInflater.Inflate(Resource.Menu.TableActions, menu);
						if (statsMode) {
							menuInflater.Inflate(Resource.Menu.TablesStatsActions, menu);
						} else {
							menuInflater.Inflate(Resource.Menu.TablesGridActions, menu);
						}
                        base.OnCreateOptionsMenu(menu, menuInflater);
                }

                public void ResetTitle()
                {
                        // In stats mode the title is the StatsFor string, a space and the table's
                        // nicename. Otherwise a database file "Sales" with table "Orders" gives
                        // "Sales > Orders".
                        if (dbfile != null && tbl != null)
                        {
								if (statsMode) {
									this.Activity.Title = 
										this.Activity.Resources.GetString(Resource.String.StatsFor)
											+ " " + tbl.nicename;
								} else {
									this.Activity.Title = dbfile.nicename + " > " + tbl.nicename;
								}
                        }
                }
                
                public override void OnResume()
                {
						bSuspending = false;
                        Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
                        if ((dbfile != null) && (tbl != null))
                        {
                                ResetTitle();
                                if (tgv != null) {
									tgv.Resume ();
								}
                        }
                        base.OnResume();
                }

                
                public override void OnPause()
                {
						bSuspending = true;

                        if ((dbfile != null) && (tbl != null))
                        {
                                if (tgv != null) {
									tgv.Suspend ();	
								}
						}
                        
                        base.OnPause();
                }
                public bool OnTouch(View v, MotionEvent e)
                {
                        if (tgv != null) {
								// Until the grid is built, this returns false, so the touch is not
								// consumed.
								return tgv.OnTouchEvent(e);
						} else {
							return false;
						}
                }

                public override void OnCreate(Bundle savedInstanceState)
                {
					base.OnCreate(savedInstanceState);
                    SetHasOptionsMenu(true);
                }

                public override bool OnOptionsItemSelected(IMenuItem item)
                {
                        // Only AddRecord has sqlite3_exception caught and shown as an alert.
                        // Exceptions from the other grid actions propagate. Every path still falls
                        // through to the base call.
                        if ((item.ItemId == Resource.Id.add_record) && (dbfile != null) && (tbl != null) && (tgv != null))
                        {
                            try {
								tgv.AddRecord();
							} catch (z_sqlite3.sqlite3_exception se) {
								GridHelpers.AlertException(this.Activity, se);
							}
                        }
                        if ((item.ItemId == Resource.Id.delete_record) && (dbfile != null) && (tbl != null) && (tgv != null))
                        {
                                tgv.DeleteRecord();
                        }
                        if ((item.ItemId == Resource.Id.filter) && (dbfile != null) && (tbl != null) && (tgv != null))
                        {
                        		tgv.PromptForFilter();
                        }
                        // This branch needs no grid. It passes the same database file, table and
                        // association values to the activity's LoadNewTableFragment.
                        if ((item.ItemId == Resource.Id.table) && (dbfile != null) && (tbl != null))
                        {
								((Activity1)(this.Activity)).LoadNewTableFragment (dbfile, tbl, this._otherTableForAssoc, this._rowIdForAssoc);
                        }
                        return base.OnOptionsItemSelected(item);
                }
                
                public override void OnActivityResult (int requestCode, Result resultCode, Intent data)
                {
                        base.OnActivityResult(requestCode, resultCode, data);
                        // Any request code with an Ok result hands the returned Intent to
                        // InsertRow.
                        if ((resultCode == Result.Ok)
                                && (dbfile != null)
                                && (tbl != null)
								&& (tgv != null))
                        {
                                tgv.InsertRow(data);
                        }
               }

                public void Redraw()
                {
						if (tgv != null) {
								tgv.ForceRedraw();
						}
                }

        }
		
		public class SortToggle : Java.Lang.Object
		{
			/// <summary>
			/// These are static fields rather than constants. ONSCREEN is never assigned, so it
			/// holds 0.
			/// </summary>
			public static int OFFSCREEN_LEFT = 1;
			public static int OFFSCREEN_RIGHT = 2;
			public static int ONSCREEN;
			
			/// <summary>
			/// A new toggle starts with descending sort set, not sorted and OFFSCREEN_RIGHT.
			/// </summary>
			public bool bSortingDesc = true;
			public int OnScreenStatus = OFFSCREEN_RIGHT;
			public bool bSorted = false;
		}
}
