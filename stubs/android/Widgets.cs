// Stand-in for the Android host: Android.Widget, Android.Webkit, Android.Text and Android.Database as Xamarin presents them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Text
{
	[Flags]
	public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationUri = 0x10, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationFilter = 0xb0, NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, TextFlagNoSuggestions = 0x80000 }

	public static class TextUtils
	{
		public enum TruncateAt { Start, Middle, End, Marquee }
	}
}

namespace Android.Text.Method
{
	public interface ITransformationMethod
	{
	}

	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
	}
}

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged()
		{
		}
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}
	}

	public class WebView : View
	{
		internal string Html = "";
		WebViewClient client;

		public WebView(Context context) : base(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		public void SetWebViewClient(WebViewClient client)
		{
			this.client = client;
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			Html = data ?? "";
			Device.Relayout();
		}

		internal IEnumerable<KeyValuePair<string, string>> Links {
			get { return Regex.Matches(Html, "<a\\s[^>]*href=['\"]([^'\"]*)['\"][^>]*>(.*?)</a>").Select(m => new KeyValuePair<string, string>(Regex.Replace(m.Groups[2].Value, "<[^>]+>", ""), m.Groups[1].Value)); }
		}

		internal void Follow(string url)
		{
			if (client == null || !client.ShouldOverrideUrlLoading(this, url))
				LoadData("", "text/html", null);
		}

		internal IEnumerable<string> Lines {
			get {
				var s = Regex.Replace(Html, "<a\\s[^>]*>(.*?)</a>", "[$1]");
				s = Regex.Replace(s, "<li\\b[^>]*>", "\n- ");
				s = Regex.Replace(s, "</?(p|h\\d|ul|ol|br|div)\\b[^>]*>", "\n");
				s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]+>", ""));
				return s.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
			}
		}

		internal override int ContentHeight()
		{
			return Lines.Count() * Device.Dp(24);
		}
	}
}

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

	public enum ToastLength { Short = 0, Long = 1 }

	public interface ICheckable
	{
		bool Checked { get; set; }
		void Toggle();
	}

	public class TextView : View
	{
		string text = "";
		internal int lines = 1;
		internal ImeAction imeAction;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string Text {
			get { return text; }
			set {
				if (text != (value ?? "")) {
					text = value ?? "";
					Device.Relayout();
				}
			}
		}

		internal string Hint;
		public GravityFlags Gravity { get; set; }
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public InputTypes InputType { get; set; }
		public ITransformationMethod TransformationMethod { get; set; }

		public event EventHandler<EditorActionEventArgs> EditorAction;

		public void SetText(int resid)
		{
			Text = Resources.GetString(resid);
		}

		public void SetHint(int resid)
		{
			Hint = Resources.GetString(resid);
		}

		public void SetLines(int lines)
		{
			this.lines = lines;
		}

		/// <summary>
		/// An empty body in this stub, unlike Android, where this applies the text size, colour and
		/// style from the given style resource.
		/// </summary>
		public void SetTextAppearance(Context context, int resid)
		{
		}

		/// <summary>
		/// The label is ignored in this stub, unlike Android, which shows it on the keyboard's
		/// action key; only the action id is kept, and PressAction later reports it.
		/// </summary>
		public void SetImeActionLabel(string label, ImeAction actionId)
		{
			imeAction = actionId;
		}

		internal void PressAction()
		{
			EditorAction?.Invoke(this, new EditorActionEventArgs(false, imeAction));
		}

		internal override int ContentWidth()
		{
			return Device.Dp(8) * (text.Length == 0 ? (Hint ?? "").Length : text.Split('\n').Max(l => l.Length));
		}

		internal override int ContentHeight()
		{
			return Device.Dp(24) * Math.Max(lines, text.Count(c => c == '\n') + 1);
		}

		internal override void Apply(Attrs a)
		{
			base.Apply(a);
			text = a.Text("text") ?? "";
			Hint = a.Text("hint");
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId)
			{
				Handled = handled;
				ActionId = actionId;
			}

			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			minWidth = Device.Dp(48);
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal override bool FocusableInTouchMode { get { return true; } }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context)
		{
		}

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked {
			get { return isChecked; }
			set {
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public override bool PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
			return true;
		}

		internal override void Apply(Attrs a)
		{
			base.Apply(a);
			isChecked = a["checked"] == "true";
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ImageView : View
	{
		internal Bitmap bitmap;

		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public void SetImageBitmap(Bitmap bm)
		{
			bitmap = bm;
			Device.Relayout();
		}

		/// <summary>
		/// The resource id is only checked here, and any bitmap is cleared, so the view measures as
		/// zero by zero. Android instead shows the drawable that the id names.
		/// </summary>
		public void SetImageResource(int resId)
		{
			Device.Res.Check(resId);
			bitmap = null;
		}

		internal override int ContentWidth()
		{
			return bitmap?.Width ?? 0;
		}

		internal override int ContentHeight()
		{
			return bitmap?.Height ?? 0;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Clickable = true;
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
			minWidth = minHeight = Device.Dp(48);
		}
	}

	public class DatePicker : View
	{
		public DatePicker(Context context) : base(context)
		{
		}

		public DateTime DateTime { get; set; } = DateTime.Today;
	}

	public class TimePicker : View
	{
		internal int hour, minute;

		public TimePicker(Context context) : base(context)
		{
		}

		public Java.Lang.Integer CurrentHour {
			get { return new Java.Lang.Integer(hour); }
			set { hour = (int)value; }
		}

		public Java.Lang.Integer CurrentMinute {
			get { return new Java.Lang.Integer(minute); }
			set { minute = (int)value; }
		}

		/// <summary>
		/// An empty body in this stub, unlike Android, where the picker switches between 12-hour
		/// and 24-hour display.
		/// </summary>
		public void SetIs24HourView(Java.Lang.Boolean is24HourView)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
		{
		}

		internal void MeasureScrolling(int ws, int hs, int childWs, int childHs)
		{
			int w = 0, h = 0;
			foreach (var c in Shown()) {
				c.DoMeasure(ChildSpec(childWs, 0, c.LpWidth), ChildSpec(childHs, 0, c.LpHeight));
				w = Math.Max(w, c.measuredWidth);
				h = Math.Max(h, c.measuredHeight);
			}
			measuredWidth = Resolve(ws, w);
			measuredHeight = Resolve(hs, h);
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal override void DoMeasure(int ws, int hs)
		{
			MeasureScrolling(ws, hs, ws, 0);
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context)
		{
		}

		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
		{
		}

		internal int MaxScroll { get { return Math.Max(0, (children.Count > 0 ? children[0].width : 0) - width); } }

		internal override void DoMeasure(int ws, int hs)
		{
			MeasureScrolling(ws, hs, 0, hs);
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
		{
		}

		public Orientation Orientation { get; set; }

		internal override void Apply(Attrs a)
		{
			base.Apply(a);
			Orientation = a["orientation"] == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
		}

		internal override ViewGroup.LayoutParams DefaultParams()
		{
			return new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		internal override void DoMeasure(int ws, int hs)
		{
			bool vertical = Orientation == Orientation.Vertical;
			int mainSpec = vertical ? hs : ws, padMain = vertical ? padTop + padBottom : padLeft + padRight, used = 0, cross = 0;
			float weights = 0;
			var weighted = new List<View>();
			foreach (var c in Shown()) {
				float weight = (c.LayoutParameters as LayoutParams)?.Weight ?? 0;
				int lpMain = vertical ? c.LpHeight : c.LpWidth;
				if (weight > 0 && lpMain == 0 && (mainSpec & (3 << 30)) == Exactly) {
					weighted.Add(c);
					weights += weight;
					continue;
				}
				if (lpMain == 0 && weight > 0)
					lpMain = LayoutParams.WrapContent;
				int w = vertical ? c.LpWidth : lpMain, h = vertical ? lpMain : c.LpHeight;
				c.DoMeasure(ChildSpec(ws, padLeft + padRight + (vertical ? 0 : used), w), ChildSpec(hs, padTop + padBottom + (vertical ? used : 0), h));
				used += vertical ? c.measuredHeight : c.measuredWidth;
				cross = Math.Max(cross, vertical ? c.measuredWidth : c.measuredHeight);
			}
			int free = Math.Max(0, (mainSpec & 0x3fffffff) - padMain - used);
			foreach (var c in weighted) {
				int share = (int)(free * ((LayoutParams)c.LayoutParameters).Weight / weights);
				if (vertical)
					c.DoMeasure(ChildSpec(ws, padLeft + padRight, c.LpWidth), share | Exactly);
				else
					c.DoMeasure(share | Exactly, ChildSpec(hs, padTop + padBottom, c.LpHeight));
				used += share;
				cross = Math.Max(cross, vertical ? c.measuredWidth : c.measuredHeight);
			}
			measuredWidth = Resolve(ws, Math.Max(minWidth, (vertical ? cross : used) + padLeft + padRight));
			measuredHeight = Resolve(hs, Math.Max(minHeight, (vertical ? used : cross) + padTop + padBottom));
			foreach (var c in Shown()) {
				if (vertical && c.LpWidth == LayoutParams.MatchParent && c.measuredWidth != measuredWidth - padLeft - padRight)
					c.DoMeasure((measuredWidth - padLeft - padRight) | Exactly, c.measuredHeight | Exactly);
				else if (!vertical && c.LpHeight == LayoutParams.MatchParent && c.measuredHeight != measuredHeight - padTop - padBottom)
					c.DoMeasure(c.measuredWidth | Exactly, (measuredHeight - padTop - padBottom) | Exactly);
			}
		}

		/// <summary>
		/// Children are stacked from the top-left padding corner. LayoutParams.Gravity and the
		/// layout's own Gravity are ignored here, unlike Android, which aligns each child within
		/// the cross axis by gravity.
		/// </summary>
		internal override void DoLayout()
		{
			int pos = Orientation == Orientation.Vertical ? padTop : padLeft;
			foreach (var c in Shown()) {
				if (Orientation == Orientation.Vertical) {
					c.Place(padLeft, pos);
					pos += c.measuredHeight;
				} else {
					c.Place(pos, padTop);
					pos += c.measuredWidth;
				}
			}
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public GravityFlags Gravity { get; set; }
			public float Weight { get; set; }
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		internal void RaiseItemClick(View view, int position, long id)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
		}

		internal bool RaiseItemLongClick(View view, int position, long id)
		{
			var e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, e);
			return ItemLongClick != null && e.Handled;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}
	}

	public class ListView : AdapterView
	{
		readonly Observer observer;
		IListAdapter adapter;
		bool changed;
		int limit, checkedPosition = -1;
		long checkedId;

		public ListView(Context context) : base(context)
		{
			observer = new Observer { Owner = this };
		}

		public IListAdapter Adapter {
			get { return adapter; }
			set {
				adapter?.UnregisterDataSetObserver(observer);
				adapter = value;
				adapter?.RegisterDataSetObserver(observer);
				changed = true;
				if (value == null)
					RemoveAllViews();
				Device.Relayout();
			}
		}

		public ChoiceMode ChoiceMode { get; set; }
		public int DividerHeight { get; set; } = 1;
		public int CheckedItemPosition { get { return ChoiceMode == ChoiceMode.Single ? checkedPosition : -1; } }

		/// <summary>
		/// The id is only checked in this stub; Android sets the drawable that highlights the
		/// pressed or selected row.
		/// </summary>
		public void SetSelector(int resID)
		{
			Device.Res.Check(resID);
		}

		public IParcelable OnSaveInstanceState()
		{
			return new SavedState { Position = checkedPosition, ItemId = checkedId };
		}

		public void OnRestoreInstanceState(IParcelable state)
		{
			checkedPosition = ((SavedState)state).Position;
			checkedId = ((SavedState)state).ItemId;
		}

		internal override ViewGroup.LayoutParams DefaultParams()
		{
			return new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}

		internal override void DoMeasure(int ws, int hs)
		{
			int max = (hs & (3 << 30)) == 0 ? int.MaxValue : hs & 0x3fffffff, w = 0, h = 0;
			if (adapter != null && (changed || max > limit && children.Count < adapter.Count)) {
				changed = false;
				var old = new List<View>(children);
				foreach (var o in old)
					o.parent = null;
				children.Clear();
				for (int pos = 0; pos < adapter.Count && h < max && pos < 500; pos++) {
					var v = adapter.GetView(pos, pos < old.Count ? old[pos] : null, this);
					if (v == null)
						break;
					if (v.LayoutParameters == null)
						v.LayoutParameters = DefaultParams();
					v.parent = this;
					children.Add(v);
					v.DoMeasure(ChildSpec(ws, 0, v.LpWidth), v.LpHeight >= 0 ? v.LpHeight | Exactly : 0);
					h += v.measuredHeight + DividerHeight;
				}
				limit = h;
				ApplyChecked();
			}
			h = 0;
			foreach (var c in children) {
				c.DoMeasure(ChildSpec(ws, 0, c.LpWidth), c.LpHeight >= 0 ? c.LpHeight | Exactly : 0);
				w = Math.Max(w, c.measuredWidth);
				h += c.measuredHeight + DividerHeight;
			}
			measuredWidth = Resolve(ws, Math.Max(minWidth, w));
			measuredHeight = Resolve(hs, Math.Max(minHeight, h));
		}

		internal override void DoLayout()
		{
			int y = 0;
			foreach (var c in children) {
				c.Place(0, y);
				y += c.measuredHeight + DividerHeight;
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			var row = children.FirstOrDefault(c => e.GetY() >= c.top && e.GetY() < c.top + c.height);
			if (e.Action == MotionEventActions.Up && row != null)
				PerformItemClick(row);
			return true;
		}

		internal void PerformItemClick(View row)
		{
			int pos = children.IndexOf(row);
			if (ChoiceMode == ChoiceMode.Single) {
				checkedPosition = pos;
				checkedId = adapter.GetItemId(pos);
				ApplyChecked();
			}
			RaiseItemClick(row, pos, adapter.GetItemId(pos));
		}

		internal bool PerformItemLongClick(View row)
		{
			int pos = children.IndexOf(row);
			return RaiseItemLongClick(row, pos, adapter.GetItemId(pos));
		}

		void ApplyChecked()
		{
			for (int i = 0; i < children.Count; i++)
				if (children[i] is ICheckable c && ChoiceMode == ChoiceMode.Single)
					c.Checked = i == checkedPosition;
		}

		sealed class Observer : DataSetObserver
		{
			public ListView Owner;

			public override void OnChanged()
			{
				Owner.changed = true;
				if (Owner.checkedPosition >= 0 && Owner.adapter is BaseAdapter b && b.HasStableIds)
					Owner.checkedPosition = Enumerable.Range(0, b.Count).FirstOrDefault(p => b.GetItemId(p) == Owner.checkedId, -1);
				Device.Relayout();
			}
		}

		sealed class SavedState : Java.Lang.Object, IParcelable
		{
			public int Position;
			public long ItemId;

			public int DescribeContents()
			{
				return 0;
			}

			/// <summary>
			/// An empty body here, unlike Android, where the view's state is written into the
			/// parcel; in this stub, state survives only as this same object passed back to
			/// OnRestoreInstanceState.
			/// </summary>
			public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
			{
			}
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }
		public virtual bool HasStableIds { get { return false; } }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			foreach (var o in observers.ToList())
				o.OnChanged();
		}

		public void RegisterDataSetObserver(DataSetObserver observer)
		{
			observers.Add(observer);
		}

		public void UnregisterDataSetObserver(DataSetObserver observer)
		{
			observers.Remove(observer);
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly int resource, textViewResourceId;
		readonly IList<T> objects;

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			this.resource = resource;
			this.textViewResourceId = textViewResourceId;
			this.objects = objects;
		}

		public override int Count { get { return objects.Count; } }

		public T GetItem(int position)
		{
			return objects[position];
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? new LayoutInflater(context).Inflate(resource, parent, false);
			var text = textViewResourceId == 0 ? (TextView)view : view.FindViewById<TextView>(textViewResourceId);
			text.Text = objects[position].ToString();
			return view;
		}
	}

	public class Toast : Java.Lang.Object
	{
		internal string Text;

		/// <summary>
		/// The duration is ignored in both overloads of this stub, unlike Android, which uses it to
		/// decide how long the toast stays visible; Show and Cancel just report the toast to the
		/// device.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast { Text = text };
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return new Toast { Text = context.Resources.GetString(resId) };
		}

		public void Show()
		{
			Device.Current.Toast(this, true);
		}

		public void Cancel()
		{
			Device.Current.Toast(this, false);
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		readonly Context context;
		readonly Menu menu = new Menu();
		Window window;

		/// <summary>
		/// The anchor is ignored in this stub. Android places the popup next to the anchor view,
		/// while here Show opens the items as a separate vertical list window.
		/// </summary>
		public PopupMenu(Context context, View anchor)
		{
			this.context = context;
		}

		public IMenu Menu { get { return menu; } }
		public MenuInflater MenuInflater { get { return new MenuInflater(); } }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		public event EventHandler<DismissEventArgs> DismissEvent;

		public void Show()
		{
			var list = new LinearLayout(context) { Orientation = Orientation.Vertical };
			foreach (var item in menu.Items.Where(i => i.Visible)) {
				var t = new TextView(context) { Text = item.Title, Id = item.ItemId };
				t.Click += (s, e) => {
					MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
					Dismiss();
				};
				list.AddView(t);
			}
			window = Device.Current.Open(list, context, "Popup", Dismiss);
		}

		public void Dismiss()
		{
			if (window == null)
				return;
			Device.Current.Close(window);
			window = null;
			DismissEvent?.Invoke(this, new DismissEventArgs(this));
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}

		public class DismissEventArgs : EventArgs
		{
			public DismissEventArgs(PopupMenu menu)
			{
				Menu = menu;
			}

			public PopupMenu Menu { get; }
		}
	}
}
