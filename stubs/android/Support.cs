// Stand-in for the Android host: Xamarin.Android.Support.v4 (DrawerLayout, ActionBarDrawerToggle, NotificationCompat, TaskStackBuilder).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		IDrawerListener listener;
		bool laidOut;

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal bool IsOpen { get; private set; }
		internal View Drawer { get { return children.FirstOrDefault(c => c.layoutGravity != GravityFlags.NoGravity); } }

		public void SetDrawerListener(IDrawerListener listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// The gravity argument is ignored and the one drawer child is opened; Android opens the
		/// drawer whose gravity matches and throws if there is none.
		/// </summary>
		public void OpenDrawer(GravityFlags gravity)
		{
			Move(true);
		}

		public void CloseDrawers()
		{
			Move(false);
		}

		void Move(bool open)
		{
			if (IsOpen == open || Drawer == null)
				return;
			IsOpen = open;
			Device.Relayout();
			if (laidOut && listener != null)
				PostDelayed(() => {
					if (IsOpen == open) {
						if (open)
							listener.OnDrawerOpened(Drawer);
						else
							listener.OnDrawerClosed(Drawer);
					}
				}, 250);
		}

		internal override void DoLayout()
		{
			laidOut = true;
			foreach (var c in Shown())
				c.Place(c == Drawer && !IsOpen ? -c.measuredWidth : 0, 0);
		}

		public interface IDrawerListener
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
		}
	}
}

namespace Android.Support.V4.App
{
	public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
	{
		readonly Android.Support.V4.Widget.DrawerLayout drawer;

		public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			Device.Res.Check(drawerImageRes);
			activity.Resources.GetString(openDrawerContentDescRes);
			activity.Resources.GetString(closeDrawerContentDescRes);
			drawer = drawerLayout;
		}

		public ActionBarDrawerToggle(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual void OnDrawerClosed(View drawerView)
		{
		}

		public virtual void OnDrawerOpened(View drawerView)
		{
		}

		public void SyncState()
		{
		}

		public void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId != Android.Resource.Id.Home)
				return false;
			if (drawer.IsOpen)
				drawer.CloseDrawers();
			else
				drawer.OpenDrawer(GravityFlags.Left);
			return true;
		}
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			public Builder SetSmallIcon(int icon)
			{
				notification.Icon = icon;
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			/// <summary>
			/// The intent is dropped, so the built notification has no content intent, unlike
			/// Android's.
			/// </summary>
			public Builder SetContentIntent(PendingIntent intent)
			{
				return this;
			}

			public Notification Build()
			{
				return new Notification { Title = notification.Title, Text = notification.Text, Icon = notification.Icon };
			}
		}
	}

	public class TaskStackBuilder : Java.Lang.Object
	{
		Intent next;

		public static TaskStackBuilder Create(Context context)
		{
			return new TaskStackBuilder();
		}

		public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
		{
			return this;
		}

		public TaskStackBuilder AddNextIntent(Intent nextIntent)
		{
			next = nextIntent;
			return this;
		}

		/// <summary>
		/// requestCode and flags are ignored; only the last AddNextIntent survives, since
		/// AddParentStack adds nothing, whereas Android builds a back stack of parent activities.
		/// </summary>
		public PendingIntent GetPendingIntent(int requestCode, int flags)
		{
			return new PendingIntent { Intent = next, Kind = "activity" };
		}
	}
}
