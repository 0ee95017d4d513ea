/*
 * A horizontally scrolled grid row that keeps only the visible columns as children of
 * _visibleContent, alternating cell and divider. A left spacer stands in for the columns scrolled
 * off. HandleColumnVisibility works out which children fall outside the new range, returns them to
 * per-type pools and removes them. It then refreshes the kept cells and adds new ones on either
 * side through the adapter's CreateCell, reusing pooled views. The adapter also supplies widths,
 * row height and spacer width.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace FragmentTest
{
	public class TableGridViewRow : LinearLayout, ICheckable
	{
		private TableGridAdapter mAdapter;
		private LinearLayout _visibleContent;


		private View _leftSpacer;


		public TableGridViewRow (Context context, TableGridAdapter adapter) : base (context)
		{
			this.mAdapter = adapter;
			Initialize ();
		}
		public TableGridViewRow (Context context, Android.Util.IAttributeSet attrs) : base (context, attrs)
		{
			Initialize ();
		}
		public TableGridViewRow (Context context, Android.Util.IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initialize ();
		}
		private void Initialize ()
		{
			LayoutInflater inflater = (LayoutInflater)Context.GetSystemService (Context.LayoutInflaterService);
			inflater.Inflate (Resource.Layout.gridview_row_template, this);
			_visibleContent = FindViewById<LinearLayout> (Resource.Id.visibleContent);
			_leftSpacer = FindViewById<View> (Resource.Id.leftSpacer);
		}


		/// <summary>
		/// Pools of views detached from this row, grouped by kind; GetReusableCell and GetDivider
		/// take from them.
		/// </summary>
		private List<TextView> _reusableTextCells = new List<TextView> ();

		private List<ImageView> _reusableImageCells = new List<ImageView> ();

		private List<View> _reusableDividers = new List<View> ();

		public int Position;

		private bool mChecked = false;

		public bool Checked {
			get { return this.mChecked; }
			set{ setChecked (value); }
		}

		public void Toggle ()
		{
			setChecked (!this.mChecked);
		}

		/**
		 * Change the checked state of the view
		 * 
		 * @param checked The new checked state
		 * 
		 */
		public void setChecked (bool isChecked)
		{
			this.mChecked = isChecked;
			// Checked rows get the selectTable colour and unchecked rows get
			// primary_dark_material_dark_gray, replacing any other background.
			this.SetBackgroundResource (isChecked ? Resource.Color.selectTable : Resource.Color.primary_dark_material_dark_gray);
		}

		/// <summary>
		/// Scans cells in child order and stops once a tag exceeds colIndex, which relies on tags
		/// increasing from left to right. Untagged dividers are skipped, and null means the column
		/// is not shown.
		/// </summary>
		public View GetChildForColumn (int colIndex)
		{
			for (int i = 0; i < _visibleContent.ChildCount; ++i)
			{
				View child = _visibleContent.GetChildAt (i);
				if (child.Tag != null)
				{
					int tag = (int)child.Tag;
					if (colIndex < tag)
					{
						// we've gone too far
						break;
					}
					if (tag == colIndex)
					{
						return child;
					}
				}
			}
			return null;
		}

		public void ResizeColumn (int colIndex)
		{
			View cell = GetChildForColumn (colIndex);
			// Replaces the cell's layout parameters with the adapter's actual column width at full
			// row height. Every image child is then set to 0.65 alpha.
			cell.LayoutParameters = new LinearLayout.LayoutParams (mAdapter.GetActualColumnWidth (colIndex), LayoutParams.MatchParent);
			for (int i = 0; i < _visibleContent.ChildCount; ++i)
			{
				View child = _visibleContent.GetChildAt (i);
				if (child.GetType () == typeof (ImageView))
				{
					((ImageView)child).Alpha = 0.65f;
				}
			}
		}

		public void ResizeRow ()
		{
			int rowHeight = mAdapter.GetRowHeightActual ();
			if (rowHeight > 0)
			{
				_visibleContent.LayoutParameters = new LinearLayout.LayoutParams (LayoutParams.MatchParent, rowHeight);
			}
			for (int i = 0; i < _visibleContent.ChildCount; ++i)
			{
				View child = _visibleContent.GetChildAt (i);
				if (child.GetType () == typeof (ImageView))
				{
					((ImageView)child).Alpha = 0.65f;
				}
			}
		}

		/// <summary>
		/// Takes the oldest pooled view for the column's cell type: image cells come from the image
		/// pool and every other type from the text pool. It returns null when that pool is empty,
		/// and CreateCell then receives the null.
		/// </summary>
		private View GetReusableCell (int colIndex)
		{
			View reusableCell = null;
			switch (mAdapter.GetCellType (colIndex))
			{
				case "image":
					if (_reusableImageCells.Count > 0)
					{
						reusableCell = _reusableImageCells [0];
						_reusableImageCells.RemoveAt (0);
					}
					break;
				case "checkmark":
				case "text":
				default:
					if (_reusableTextCells.Count > 0)
					{
						reusableCell = _reusableTextCells [0];
						_reusableTextCells.RemoveAt (0);
					}
					break;
			}

			return reusableCell;
		}
		private View GetDivider ()
		{
			View reusableDivider = null;
			if (_reusableDividers.Count > 0)
			{
				reusableDivider = _reusableDividers [0];
				_reusableDividers.RemoveAt (0);
			}
			else
			{
				reusableDivider = new View (Context);
				// New dividers are 1 pixel wide, as tall as the row, and use the tablegrid_divider
				// colour.
				reusableDivider.LayoutParameters = new ViewGroup.LayoutParams (1, LayoutParams.MatchParent);
				reusableDivider.SetBackgroundResource (Resource.Color.tablegrid_divider);
			}
			return reusableDivider;
		}

		/// <summary>
		/// The result of scanning the current children against a visible column range. It holds
		/// column tags and child indices, with -1 marking that none was found.
		/// </summary>
		public class columnAnalysisData
		{
			public int newWidth;

			public int rowHeightActual;

			public int leftmostRemainingColumnIndex;
			public int rightmostRemainingColumnIndex;

			public int countOfViewsToRemoveFromLeft;
			public int lowerIndexOfViewsToRemoveFromRight;
			public int rightmostColumnToAdd;
		}
	

		/// <summary>
		/// Reshapes the row for columns firstVisibleColumn through lastVisibleColumn. When bounds
		/// is null, the children are analysed and the result is handed back through the ref. A
		/// non-null bounds skips the analysis and is applied to this row's children as given.
		/// </summary>
		public void HandleColumnVisibility (int firstVisibleColumn, int lastVisibleColumn, bool bRefreshAllCellValues, ref columnAnalysisData bounds)
		{
			// hide updating of rows
			Visibility = ViewStates.Invisible;


			if (bounds == null)
			{
				bounds = new columnAnalysisData ();

				// first we need to resize our spacer
				bounds.newWidth = mAdapter.computeSpacerWidth ();
				bounds.rowHeightActual = mAdapter.GetRowHeightActual ();
				bounds.leftmostRemainingColumnIndex = lastVisibleColumn + 1;
				bounds.rightmostRemainingColumnIndex = -1;
				bounds.countOfViewsToRemoveFromLeft = 0;
				bounds.lowerIndexOfViewsToRemoveFromRight = -1;


				// figure out which cells need to be removed
				bool removeAfter = true;
				bool stillUsingAnyView = true;

				// Example: children c2, divider, c3, divider with range 3 to 5. The scan counts
				// two children to drop on the left, sets leftmost and rightmost remaining to 3,
				// and leaves rightmostColumnToAdd at 2, below the range.
				for (int i = 0; i < _visibleContent.ChildCount; ++i)
				{
					View child = _visibleContent.GetChildAt (i);
					if (child.Tag != null)
					{
						int tag = (int)child.Tag;
						if (tag >= firstVisibleColumn &&
						tag <= lastVisibleColumn)
						{
							stillUsingAnyView = false;
							removeAfter = false;
						}
						if (tag >= firstVisibleColumn &&
						!removeAfter)
						{
							bounds.rightmostRemainingColumnIndex = tag;
						}
						if (tag >= firstVisibleColumn)
						{
							if (bounds.leftmostRemainingColumnIndex == lastVisibleColumn + 1)
							{
								bounds.leftmostRemainingColumnIndex = tag;
							}
							if (tag > lastVisibleColumn &&
							!removeAfter)
							{
								bounds.lowerIndexOfViewsToRemoveFromRight = i;
								removeAfter = true;
							}
						}
					}
					if (removeAfter && stillUsingAnyView)
					{
						// this view lies before the first visible column
						bounds.countOfViewsToRemoveFromLeft++;
					}
				}
				// New columns on the left run from just before the leftmost kept cell down to
				// firstVisibleColumn. The start is capped at lastVisibleColumn when that cell lies
				// past the range.
				bounds.rightmostColumnToAdd = bounds.leftmostRemainingColumnIndex - 1;
				if (bounds.rightmostColumnToAdd > lastVisibleColumn)
				{
					bounds.rightmostColumnToAdd = lastVisibleColumn;
				}

				// When no in-range cell is found, every child is dropped and the left-side loop
				// rebuilds the whole range.
				if (bounds.rightmostRemainingColumnIndex == -1)
				{
					// there is no current content right now
					bounds.countOfViewsToRemoveFromLeft = _visibleContent.ChildCount;
				}
			}



			if (_leftSpacer.LayoutParameters == null)
			{
				_leftSpacer.LayoutParameters = new LinearLayout.LayoutParams(bounds.newWidth, LayoutParams.MatchParent);
			}
			else
			{
				_leftSpacer.LayoutParameters.Width = bounds.newWidth;
			}
			if (bounds.rowHeightActual > 0)
			{
				if (_visibleContent.LayoutParameters == null)
				{
					_visibleContent.LayoutParameters = new LinearLayout.LayoutParams (LayoutParams.MatchParent, bounds.rowHeightActual);
				}
				else
				{
					_visibleContent.LayoutParameters.Height = bounds.rowHeightActual;
				}
			}



			// Children about to be removed first go back to the pools by exact runtime type:
			// TextView, ImageView, and anything else as a divider.
			for (int i = 0; i < _visibleContent.ChildCount; ++i)
			{
				View child = _visibleContent.GetChildAt (i);
				if ((i < bounds.countOfViewsToRemoveFromLeft) ||
					(bounds.lowerIndexOfViewsToRemoveFromRight > 0 && i >= bounds.lowerIndexOfViewsToRemoveFromRight))
				{
					if (child.GetType () == typeof (TextView))
					{
						_reusableTextCells.Add ((TextView)child);
					}
					else if (child.GetType () == typeof (ImageView))
					{
						_reusableImageCells.Add ((ImageView)child);
					}
					else
					{
						_reusableDividers.Add (child);
					}
				}
			}

			// The right-side children are removed first so their stored index is still valid;
			// removing the left ones first would shift it.
			if (bounds.lowerIndexOfViewsToRemoveFromRight != -1)
			{
				_visibleContent.RemoveViews (bounds.lowerIndexOfViewsToRemoveFromRight, _visibleContent.ChildCount - bounds.lowerIndexOfViewsToRemoveFromRight);
			}
			if (bounds.countOfViewsToRemoveFromLeft > 0)
			{
				_visibleContent.RemoveViews (0, bounds.countOfViewsToRemoveFromLeft);
			}
			// Each kept cell is passed back to CreateCell as its own reuse view, so its value is
			// redrawn in place. The loop stops at the first tag past the kept range.
			if (bRefreshAllCellValues)
			{
				if (bounds.leftmostRemainingColumnIndex >= 0 &&
					bounds.rightmostRemainingColumnIndex != -1)
				{
					for (int i = 0; i < _visibleContent.ChildCount; ++i)
					{
						View child = _visibleContent.GetChildAt (i);
						if (child.Tag != null)
						{
							var tag = (int)child.Tag;
							if (tag > bounds.rightmostRemainingColumnIndex)
							{
								break;
							}
							else if (tag >= bounds.leftmostRemainingColumnIndex && tag <= bounds.rightmostRemainingColumnIndex)
							{
								// this is a column we've kept
								child = mAdapter.CreateCell (Position, tag, child);
								if (child == null)
								{
									// this is a bad state, probably because the table is being deleted or whatever
									return;
								}
								child.Tag = tag;
							}
						}
					}
				}

			}

			// Columns to the right of the last kept one, up to lastVisibleColumn, are appended,
			// each followed by a divider.
			if (bounds.rightmostRemainingColumnIndex != -1)
			{
				if (bounds.rightmostRemainingColumnIndex + 1 <= lastVisibleColumn)
				{
					for (int i = bounds.rightmostRemainingColumnIndex + 1; i <= lastVisibleColumn; ++i)
					{
						View reusableCell = GetReusableCell (i);
						View cell = mAdapter.CreateCell (this.Position, i, reusableCell);
						if (cell == null)
						{
							// this is a bad state, probably because the table is being deleted or whatever
							return;
						}
						else
						{
							cell.Tag = i;
							_visibleContent.AddView (cell);
							_visibleContent.AddView (GetDivider ());
						}
					}
				}
			}
			// Inserting the divider and then the cell at index 0 keeps each cell before its
			// divider. For example, children c3, divider with range 1 to 3 add column 2 and then
			// column 1, giving c1, d, c2, d, c3, d.
			for (int i = bounds.rightmostColumnToAdd; i >= firstVisibleColumn; --i)
			{
				View reusableCell = GetReusableCell (i);
				View reusableDivider = GetDivider ();
				View cell = mAdapter.CreateCell (Position, i, reusableCell);
				if (cell == null)
				{
					// this is a bad state, probably because the table is being deleted or whatever
					return;
				}
				else
				{
					cell.Tag = i;
					_visibleContent.AddView (reusableDivider, 0);
					_visibleContent.AddView (cell, 0);
				}
			}

			Visibility = ViewStates.Visible;
		}
		/// <summary>
		/// Logs each child's index and its column tag (or -1 when untagged), plus the text of text
		/// cells, under the Columns log tag.
		/// </summary>
		private void outputCurrentChildren (LinearLayout visibleContent)
		{
			for (int i = 0; i < visibleContent.ChildCount; ++i)
			{
				View child = visibleContent.GetChildAt (i);
				if (child.GetType () == typeof (TextView))
				{
					Android.Util.Log.Verbose ("Columns", string.Format ("Index {0} is column {2} -- a TextView: {1}", i, ((TextView)child).Text, child.Tag == null ? -1 : child.Tag));
				}
				else if (child.GetType () == typeof (ImageView))
				{
					Android.Util.Log.Verbose ("Columns", string.Format ("Index {0} is column {1} -- an ImageView.", i, child.Tag == null ? -1 : child.Tag));
				}
				else
				{
					Android.Util.Log.Verbose ("Columns", string.Format ("Index {0} is divider", i));
				}
			}
		}

	}
}
