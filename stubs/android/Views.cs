// Stand-in for the Android host: Android.Views, Android.Util and Android.Views.Animations as Xamarin presents them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Util
{
	public interface IAttributeSet
	{
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}

	public static class TypedValue
	{
		/// <summary>
		/// Sp is scaled by Density here, while Android uses ScaledDensity for Sp, which follows the
		/// user's font size.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}

	/// <summary>
	/// Both methods discard their messages; Android writes them to logcat.
	/// </summary>
	public static class Log
	{
		public static void Verbose(string tag, string msg)
		{
		}

		public static void Error(string tag, string format, params object[] args)
		{
		}
	}
}

namespace Android.Views.Animations
{
	public enum RepeatMode { Restart = 1, Reverse = 2 }

	public class Animation : Java.Lang.Object
	{
		public RepeatMode RepeatMode { get; set; }
		public int RepeatCount { get; set; }
		public long Duration { get; set; }
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id)
		{
			var x = Device.Res.Xml(id);
			// Only duration is read; repeatMode and repeatCount in the XML are ignored, and
			// RepeatMode stays 0, which is neither Restart nor Reverse, whereas Android defaults
			// to restart.
			return new Animation { Duration = (long?)Attrs.Android(x, "duration") ?? 0 };
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}

namespace Android.Views
{
	[Flags]
	public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Fill = 119, Start = 8388611, End = 8388613 }

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, PointerDown = 5, PointerUp = 6 }

	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float[] xs, ys;

		internal MotionEvent(MotionEventActions action, long time, float[] xs, float[] ys)
		{
			Action = action;
			EventTime = time;
			this.xs = xs;
			this.ys = ys;
		}

		public MotionEventActions Action { get; }
		public long EventTime { get; }
		public int PointerCount { get { return xs.Length; } }

		public float GetX()
		{
			return xs[0];
		}

		public float GetY()
		{
			return ys[0];
		}

		public float GetX(int pointerIndex)
		{
			return xs[pointerIndex];
		}

		public float GetY(int pointerIndex)
		{
			return ys[pointerIndex];
		}
	}

	public class View : Java.Lang.Object
	{
		internal const int Exactly = 1 << 30, AtMost = 2 << 30;
		internal ViewGroup parent;
		internal Window window;
		internal View focused;
		internal GravityFlags layoutGravity;
		internal int left, top, width, height, measuredWidth, measuredHeight, minWidth, minHeight, padLeft, padTop, padRight, padBottom, scrollX;
		ViewStates visibility;
		ViewGroup.LayoutParams layoutParams;
		EventHandler click;
		EventHandler<LongClickEventArgs> longClick;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs is Attrs a)
				Apply(a);
		}

		public View(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs)
		{
		}

		public Context Context { get; }
		public Resources Resources { get { return Context.Resources; } }
		/// <summary>
		/// Id defaults to 0, while Android's default is -1 (no id), so FindViewById(0) here returns
		/// the first view that was given no id.
		/// </summary>
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public float Alpha { get; set; } = 1;
		internal bool Clickable;
		public bool LongClickable { get; set; }
		public int Width { get { return width; } }
		public int Height { get { return height; } }
		public int MeasuredHeight { get { return measuredHeight; } }
		public int ScrollX { get { return scrollX; } }
		internal virtual bool FocusableInTouchMode { get { return false; } }
		internal bool IsFocused { get { return Root.focused == this; } }

		public ViewStates Visibility {
			get { return visibility; }
			set {
				if (visibility != value) {
					visibility = value;
					Device.Relayout();
				}
			}
		}

		public ViewGroup.LayoutParams LayoutParameters {
			get { return layoutParams; }
			set { layoutParams = value; Device.Relayout(); }
		}

		public event EventHandler Click {
			add { click += value; Clickable = true; }
			remove { click -= value; }
		}

		public event EventHandler<LongClickEventArgs> LongClick {
			add { longClick += value; LongClickable = true; }
			remove { longClick -= value; }
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public bool IsShown {
			get {
				var v = this;
				for (; v.parent != null; v = v.parent)
					if (v.visibility != ViewStates.Visible)
						return false;
				return v.visibility == ViewStates.Visible && v.window != null && v.window.Shown;
			}
		}

		internal View Root {
			get {
				var v = this;
				while (v.parent != null)
					v = v.parent;
				return v;
			}
		}

		public float GetX()
		{
			return left;
		}

		public float GetY()
		{
			return top;
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			padLeft = left;
			padTop = top;
			padRight = right;
			padBottom = bottom;
			Device.Relayout();
		}

		public void SetMinimumWidth(int minWidth)
		{
			this.minWidth = minWidth;
		}

		public void SetMinimumHeight(int minHeight)
		{
			this.minHeight = minHeight;
		}

		/// <summary>
		/// Only checks that the resource exists; no background is drawn.
		/// </summary>
		public void SetBackgroundResource(int resid)
		{
			Device.Res.Check(resid);
		}

		public void RequestLayout()
		{
			Device.Relayout();
		}

		public bool Post(Action action)
		{
			Device.Loop.Post(action, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Device.Loop.Post(action, delayMillis);
			return true;
		}

		/// <summary>
		/// Any visible view takes focus here; Android returns false for a view that is not
		/// focusable.
		/// </summary>
		public bool RequestFocus()
		{
			if (visibility != ViewStates.Visible)
				return false;
			var root = Root;
			var old = root.focused;
			if (old != this) {
				root.focused = this;
				old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
				FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			}
			return true;
		}

		public virtual bool PerformClick()
		{
			if (click == null)
				return false;
			click(this, EventArgs.Empty);
			return true;
		}

		internal bool PerformLongClick()
		{
			if (longClick == null)
				return false;
			var e = new LongClickEventArgs(true);
			longClick(this, e);
			return e.Handled;
		}

		/// <summary>
		/// An Up clicks with no check for an earlier Down or for the pointer still being inside the
		/// view, and a long press is never detected; Android clicks only a view that was pressed
		/// and released within its bounds.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable && !LongClickable && !FocusableInTouchMode)
				return false;
			if (e.Action == MotionEventActions.Up) {
				if (FocusableInTouchMode && !IsFocused)
					RequestFocus();
				else
					PerformClick();
			}
			return true;
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		internal void ScrollTo(int x)
		{
			int old = scrollX;
			scrollX = x;
			if (old != x)
				OnScrollChanged(x, 0, old, 0);
		}

		public void GetDrawingRect(Rect outRect)
		{
			outRect.Left = scrollX;
			outRect.Top = 0;
			outRect.Right = scrollX + width;
			outRect.Bottom = height;
		}

		public View FindViewById(int id)
		{
			return Find(v => v.Id == id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		internal virtual View Find(Func<View, bool> match)
		{
			return match(this) ? this : null;
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			DoMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & 0x3fffffff) | (int)mode;
			}
		}

		internal static int Resolve(int spec, int content)
		{
			int size = spec & 0x3fffffff, mode = spec & (3 << 30);
			return mode == Exactly ? size : mode == AtMost ? Math.Min(content, size) : content;
		}

		internal static int ChildSpec(int spec, int padding, int lp)
		{
			int size = Math.Max(0, (spec & 0x3fffffff) - padding), mode = spec & (3 << 30);
			if (lp >= 0)
				return lp | Exactly;
			if (mode == 0)
				return 0;
			return size | (lp == ViewGroup.LayoutParams.MatchParent && mode == Exactly ? Exactly : AtMost);
		}

		internal int LpWidth { get { return layoutParams?.Width ?? ViewGroup.LayoutParams.WrapContent; } }
		internal int LpHeight { get { return layoutParams?.Height ?? ViewGroup.LayoutParams.WrapContent; } }

		internal virtual void DoMeasure(int ws, int hs)
		{
			measuredWidth = Resolve(ws, Math.Max(minWidth, padLeft + padRight + ContentWidth()));
			measuredHeight = Resolve(hs, Math.Max(minHeight, padTop + padBottom + ContentHeight()));
		}

		internal virtual int ContentWidth()
		{
			return 0;
		}

		internal virtual int ContentHeight()
		{
			return 0;
		}

		internal void Place(int x, int y)
		{
			left = x;
			top = y;
			width = measuredWidth;
			height = measuredHeight;
			DoLayout();
		}

		internal virtual void DoLayout()
		{
		}

		internal virtual void Apply(Attrs a)
		{
			var id = a["id"];
			if (id != null)
				Id = Device.Res.Id(id);
			var vis = a["visibility"];
			if (vis != null)
				visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			var g = a["layout_gravity"];
			if (g != null)
				layoutGravity = g.Contains("start") || g.Contains("left") ? GravityFlags.Start : g.Contains("end") || g.Contains("right") ? GravityFlags.End : GravityFlags.NoGravity;
			if (a["background"] is string bg && bg.StartsWith("@"))
				Device.Res.Id(bg);
			minHeight = a.Dimension("minHeight", 0);
			var tag = a["tag"];
			if (tag != null)
				Tag = tag;
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}

	/// <summary>
	/// Android's ViewGroup is abstract; this one is concrete and behaves like a frame, stacking
	/// every visible child at the padding origin.
	/// </summary>
	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
		{
		}

		public int ChildCount { get { return children.Count; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public void AddView(View child)
		{
			AddView(child, -1, null);
		}

		public void AddView(View child, int index)
		{
			AddView(child, index, null);
		}

		public void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		internal void AddView(View child, int index, LayoutParams @params)
		{
			// Android throws Java.Lang.IllegalStateException with this message; a catch for that
			// type will not see this InvalidOperationException.
			if (child.parent != null || child.window != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (@params != null)
				child.LayoutParameters = @params;
			else if (child.LayoutParameters == null)
				child.LayoutParameters = DefaultParams();
			child.parent = this;
			children.Insert(index < 0 ? children.Count : index, child);
			Device.Relayout();
		}

		internal virtual LayoutParams DefaultParams()
		{
			return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		public void RemoveView(View view)
		{
			if (children.Remove(view))
				Detach(view);
		}

		public void RemoveViews(int start, int count)
		{
			foreach (var v in children.GetRange(start, count))
				Detach(v);
			children.RemoveRange(start, count);
		}

		public void RemoveAllViews()
		{
			RemoveViews(0, children.Count);
		}

		void Detach(View v)
		{
			v.parent = null;
			if (focused != null && (focused == v || focused.Root == v))
				focused = null;
			Device.Relayout();
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		public void OffsetDescendantRectToMyCoords(View descendant, Rect rect)
		{
			for (var v = descendant; v != this; v = v.parent) {
				if (v == null || v.parent == null)
					throw new ArgumentException("parameter must be a descendant of this view");
				rect.Left += v.left - v.scrollX;
				rect.Right += v.left - v.scrollX;
				rect.Top += v.top;
				rect.Bottom += v.top;
			}
		}

		internal override View Find(Func<View, bool> match)
		{
			if (match(this))
				return this;
			foreach (var c in children) {
				var r = c.Find(match);
				if (r != null)
					return r;
			}
			return null;
		}

		internal IEnumerable<View> Shown()
		{
			return children.Where(c => c.Visibility != ViewStates.Gone);
		}

		internal override void DoMeasure(int ws, int hs)
		{
			int w = 0, h = 0;
			foreach (var c in Shown()) {
				c.DoMeasure(ChildSpec(ws, padLeft + padRight, c.LpWidth), ChildSpec(hs, padTop + padBottom, c.LpHeight));
				w = Math.Max(w, c.measuredWidth);
				h = Math.Max(h, c.measuredHeight);
			}
			measuredWidth = Resolve(ws, Math.Max(minWidth, w + padLeft + padRight));
			measuredHeight = Resolve(hs, Math.Max(minHeight, h + padTop + padBottom));
			foreach (var c in Shown())
				if (c.LpWidth == LayoutParams.MatchParent || c.LpHeight == LayoutParams.MatchParent)
					c.DoMeasure(c.LpWidth == LayoutParams.MatchParent ? (measuredWidth - padLeft - padRight) | Exactly : c.measuredWidth | Exactly,
						c.LpHeight == LayoutParams.MatchParent ? (measuredHeight - padTop - padBottom) | Exactly : c.measuredHeight | Exactly);
		}

		internal override void DoLayout()
		{
			foreach (var c in Shown())
				c.Place(padLeft, padTop);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		static Dictionary<string, Type> types;
		readonly Context context;

		internal LayoutInflater(Context context)
		{
			this.context = context;
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var x = Device.Res.Xml(resource);
			// Android throws an inflate error for a merge root unless root is non-null and
			// attachToRoot is true; here attachToRoot is ignored and the children are still added.
			if (x.Name.LocalName == "merge") {
				foreach (var e in x.Elements())
					root.AddView(Create(e, root));
				return root;
			}
			var v = Create(x, root);
			if (root == null || !attachToRoot)
				return v;
			root.AddView(v);
			return root;
		}

		View Create(XElement e, ViewGroup parent)
		{
			var name = e.Name.LocalName;
			// Only the layout attribute of the include tag is used; Android also applies its id
			// and layout_width and layout_height to the included root.
			if (name == "include")
				return Inflate(Device.Res.Id((string)e.Attribute("layout")), parent, false);
			if (types == null)
				types = typeof(View).Assembly.GetTypes().Concat(Device.App.GetTypes())
					.Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).GroupBy(t => t.FullName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
			var key = name.ToLowerInvariant();
			var type = types.GetValueOrDefault(key) ?? types.GetValueOrDefault("android.widget." + key) ?? types.GetValueOrDefault("android.views." + key)
				?? types.GetValueOrDefault("android.webkit." + key) ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
			var a = new Attrs(e);
			var v = (View)Activator.CreateInstance(type, context, a);
			v.LayoutParameters = parent is LinearLayout ? new LinearLayout.LayoutParams(a.Dimension("layout_width", -2), a.Dimension("layout_height", -2), (float?)a.Android("layout_weight") ?? 0)
				: new ViewGroup.LayoutParams(a.Dimension("layout_width", -2), a.Dimension("layout_height", -2));
			if (v is ViewGroup g)
				foreach (var c in e.Elements())
					g.AddView(Create(c, g));
			return v;
		}
	}

	public interface IMenu
	{
		IMenuItem FindItem(int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		IMenuItem SetVisible(bool visible);
	}

	public class MenuInflater : Java.Lang.Object
	{
		internal MenuInflater()
		{
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var e in Device.Res.Xml(menuRes).Descendants().Where(d => d.Name.LocalName == "item")) {
				var a = new Attrs(e);
				var show = a["showAsAction"] ?? "";
				((Menu)menu).Items.Add(new MenuItem {
					ItemId = a["id"] != null ? Device.Res.Id(a["id"]) : 0,
					Title = a.Text("title") ?? "",
					OnBar = show.Contains("always") || show.Contains("ifRoom"),
					Visible = a["visible"] != "false"
				});
			}
		}
	}

	public sealed class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener listener;
		long lastUp = long.MinValue / 2;

		public GestureDetector(IOnGestureListener listener)
		{
			this.listener = listener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up)
				lastUp = e.EventTime;
			if (e.Action != MotionEventActions.Down)
				return false;
			// On a second Down within 300 ms of the last Up only OnDoubleTap runs, while Android
			// calls OnDown as well; no scroll, fling or single-tap callbacks are ever made.
			if (e.EventTime - lastUp < 300 && listener is IOnDoubleTapListener d) {
				lastUp = long.MinValue / 2;
				return d.OnDoubleTap(e);
			}
			return listener.OnDown(e);
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
		}

		public interface IOnDoubleTapListener
		{
			bool OnDoubleTap(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e)
			{
				return false;
			}

			public virtual bool OnDoubleTap(MotionEvent e)
			{
				return false;
			}
		}
	}

	public sealed class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener listener;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
			this.listener = listener;
		}

		public float CurrentSpan { get; private set; }
		public float ScaleFactor { get; private set; } = 1;
		public bool IsInProgress { get; private set; }

		public bool OnTouchEvent(MotionEvent e)
		{
			float span = e.PointerCount < 2 ? 0 : (float)Math.Sqrt(Math.Pow(e.GetX(1) - e.GetX(0), 2) + Math.Pow(e.GetY(1) - e.GetY(0), 2));
			if (e.Action == MotionEventActions.PointerDown && !IsInProgress) {
				CurrentSpan = span;
				ScaleFactor = 1;
				IsInProgress = listener.OnScaleBegin(this);
			} else if (e.Action == MotionEventActions.Move && IsInProgress && e.PointerCount > 1) {
				ScaleFactor = span / CurrentSpan;
				// The previous span is replaced even when OnScale returns false; Android keeps it
				// in that case, so the next ScaleFactor is measured from the last span the
				// listener accepted.
				CurrentSpan = span;
				listener.OnScale(this);
			} else if (e.Action != MotionEventActions.Move && e.Action != MotionEventActions.Down && IsInProgress) {
				IsInProgress = false;
				listener.OnScaleEnd(this);
			}
			return true;
		}

		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector)
			{
				return false;
			}

			public virtual bool OnScaleBegin(ScaleGestureDetector detector)
			{
				return true;
			}

			public virtual void OnScaleEnd(ScaleGestureDetector detector)
			{
			}
		}
	}
}
