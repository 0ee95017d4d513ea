/*
 * Supplies the Android side of zb_raw_datasource's three platform hooks: it runs actions on the UI
 * thread of the given Activity, shows errors in an AlertDialog built inside that posted action,
 * and converts density-independent sizes to pixels.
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
    class Android_raw_datasource : zbase_xplat.zb_raw_datasource
    {
        Activity _context;

        public Android_raw_datasource(Activity context, zbase_xplat.zbase.dbfile dbfile, zbase_xplat.zbase.tbl tbl, zbase_xplat.zbase.tbl assoc_tbl_to, byte[] assoc_id_to)
            : base(dbfile, tbl, assoc_tbl_to, assoc_id_to)
        {
                _context = context;
        }

        protected override void PostToUI(System.Action action)
        {
            _context.RunOnUiThread(action);
        }

        protected override void AlertError(string title, string message)
        {
            PostToUI(()=>
            {
                AlertDialog.Builder dialog = new AlertDialog.Builder(_context);
                dialog.SetMessage(message);
                dialog.SetTitle(title);
                dialog.Show();
            });
        }

        protected override int TranslateDimension(int ScreenIndependentDimension)
        {
            // ApplyDimension with Dip multiplies by the display density, so 40 at density 2.0
            // gives 80 pixels; the cast truncates any fraction.
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, ScreenIndependentDimension, Application.Context.Resources.DisplayMetrics);
        }
    }
}
