/*
 * Lets a column's name, definition and type travel through an Android Parcel. WriteToParcel writes
 * the three strings, and the exported creator rebuilds an instance from them in the same order.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Util;

namespace FragmentTest
{
	public class ColumnParcelable : Java.Lang.Object, IParcelable
	{
		public ColumnParcelable (string _name, string _defin, string _type)
		{
			this.name = _name;
			this.defin = _defin;
			this.type = _type;
		}

		/// <summary>
		/// Exposes the static CREATOR field that Android looks up when it unparcels this type; each
		/// call returns a new creator.
		/// </summary>
		[Java.Interop.ExportField ("CREATOR")]
		public static ColumnParcelableCreator InititalizeCreator ()
		{
			return new ColumnParcelableCreator ();
		}

		public string name { get; set; }

		public string defin { get; set; }

		public string type { get; set; }

		/// <summary>
		/// CreateFromParcel reads in this same order (name, defin, type), so reordering either side
		/// swaps the values.
		/// </summary>
		public void WriteToParcel (Parcel dest, [GeneratedEnum]ParcelableWriteFlags flags)
		{
			dest.WriteString (this.name);
			dest.WriteString (this.defin);
			dest.WriteString (this.type);
		}

		public int DescribeContents ()
		{
			return 0;
		}
	}

	public class ColumnParcelableCreator : Java.Lang.Object, IParcelableCreator
	{
		public ColumnParcelableCreator ()
		{
		}

		public Java.Lang.Object CreateFromParcel (Parcel source)
		{
			return new ColumnParcelable (source.ReadString (), source.ReadString (), source.ReadString ());
		}

		public Java.Lang.Object[] NewArray (int size)
		{
			return new Java.Lang.Object[size];
		}
	}

}
