/*
 * Shows a fixed HTML welcome page in a WebView and sets the activity title to "Welcome". The
 * nested web client catches the page's one link, whose href is "syncnow", and turns it into a call
 * to the hosting activity's SyncDB, so tapping it starts a sync without any navigation. The
 * fragment also asks for an options menu but adds no items of its own.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Graphics;

namespace FragmentTest
{
	public class EmptyDetailsFragment : Fragment
	{
		/// <summary>
		/// Static HTML loaded as raw data rather than from a URL. Its only anchor uses href
		/// 'syncnow', which must stay identical to the string that CustomWebViewClient compares
		/// against, or the link will do nothing.
		/// </summary>
		private static string m_stringWelcome = 
"<html><body>" +
"<h1>Welcome to the Lanvadex for SQL Server Test App</h1>" +
"<p>This app provides an environment to sync, explore, and edit your SQL Server data " +
"on a mobile device." +
"It is not meant to be the user interface that you would provide to your users." +
"</p>" +
"<p>If this is your first time, you will need to <a href='syncnow'>sync your DBFile</a>" +
" to this device." +
"</p>" +
"<h2>Usage</h2>" +
"<ul>" +
"<li>The <b>Sync a New DBFile</b> button on the Action Bar will start a sync with " +
"the ZSS Server.  The first use of this may take a while as the entire database (as " +
"exposed in a DBFILE in ZSS Manager) is downloaded.  Subsequent uses should be quicker " +
"as only the (local and remote) changes are exchanged.</li>" +
"<li>The DRAWER can be opened using the app icon (or sliding in from the left edge of " +
"the screen).  " +
"It contains a list of the DBFiles that have been synced to this device, with a list of " +
"the tables in the dbfile.  " +
"Clicking on one of the tables will open a grid view of the rows and columns in " +
"that table. " +
"Each DBFile in the drawer has a button to sync its changes back to the ZSS server.  " +
"There is also a button " +
" to delete the local database file." +
"</li>" +
"<li>When viewing the grid view of table data, you can:" +
"<ul>" +
"<li><b>Double-tap</b> a cell to edit it.</li>" +
"<li><b>Long-press</b> a cell to copy its contents.</li>" +
"<li><b>Pinch</b> to change the height of each row.</li>" +
"<li><b>Tap a column header</b> to change sort by that column.</li>" +
"<li><b>Long-press a column header</b> to change its width, using a pinch gesture.</li>" +
"<li>Use the <b>Add</b> button in the Action Bar to add a new row.</li>" +
"<li>Use the <b>Delete</b> button in the Action Bar to delete a row.</li>" +
"<li>Use the <b>Filter</b> button to bring up a dialog to enter a simple Where clause " +
"to limit the number of rows shown. Some possible filters are \"id > 5\" or " +
"\"name = 'Robert'\". " +
"To clear the filter, bring up the Filter dialog again, and delete the filter text. " +
"</li>" +
"</ul>" +
"</li>" +
"<li>When inserting a new row, any columns that are left blank will get the default " +
"value for that column.</li>" +
"</ul>" +
"<p>For this app, all binary columns are treated as images.  This is not a limitation " +
"inherent to Lanvadex, but a presentation choice made for this app.</p>" +
"</body></html>";

		public EmptyDetailsFragment() : base()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Without this, Android never calls OnCreateOptionsMenu for this fragment.
			this.SetHasOptionsMenu(true);
		}

		public override View OnCreateView (
			LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The last argument is false because the fragment manager attaches the returned view
			// to the container itself.
			var view = inflater.Inflate(Resource.Layout.EmptyDetails, container, false);

			var wv = view.FindViewById<WebView>(Resource.Id.emptyDetailsWeb);
			
			// The client must be set before LoadData, so that link taps on the loaded page go
			// through ShouldOverrideUrlLoading.
			wv.SetWebViewClient (new CustomWebViewClient ());
			wv.Settings.JavaScriptEnabled = false;
			wv.LoadData(EmptyDetailsFragment.m_stringWelcome, "text/html", null);
			
			return view;
		}
		
		private class CustomWebViewClient : WebViewClient
		{
			/// <summary>
			/// The URL string is compared by exact equality, so the tap only triggers a sync when
			/// the WebView reports it as exactly "syncnow".
			/// </summary>
			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				if (url == "syncnow") {
					// The cast assumes the fragment sits in an Activity1. Any other host would
					// throw InvalidCastException here.
					var context = (Activity1) (view.Context);
					context.SyncDB (string.Empty);
				} 
				// Returning true for every URL, matched or not, stops the WebView from ever
				// navigating away from the welcome page.
				return true;
			}
		}

		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater menuInflater)
		{
			base.OnCreateOptionsMenu (menu, menuInflater);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			Activity.Title = "Welcome";
		}
	}
}
