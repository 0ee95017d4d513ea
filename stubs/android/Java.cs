// Stand-in for the Android host: Java.Lang, Java.Interop, Android.Runtime and Android.OS as Xamarin presents them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Java.Lang
{
	public class Object
	{
		internal object Value;

		public Object()
		{
		}

		/// <summary>
		/// Both arguments are ignored and no Java instance is bound, whereas Xamarin uses this
		/// constructor to wrap an existing Java reference under the given ownership.
		/// </summary>
		protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public override string ToString()
		{
			return Value != null ? Value.ToString() : base.ToString();
		}

		public static implicit operator Object(int value)
		{
			return new Object { Value = value };
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new Object { Value = value };
		}

		public static explicit operator int(Object value)
		{
			return (int)value.Value;
		}

		public static explicit operator string(Object value)
		{
			return value == null ? null : (string)value.Value;
		}
	}

	public sealed class Integer : Object
	{
		public Integer(int value)
		{
			Value = value;
		}
	}

	public sealed class Boolean : Object
	{
		public static readonly Boolean False = new Boolean { Value = false };
	}

	public sealed class Class : Object
	{
		internal Type Type;

		public static Class FromType(Type type)
		{
			return new Class { Type = type };
		}
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportFieldAttribute : Attribute
	{
		public ExportFieldAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Android.OS
{
	public interface IParcelable
	{
		int DescribeContents();
		void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
	}

	public interface IParcelableCreator
	{
		Java.Lang.Object CreateFromParcel(Parcel source);
		Java.Lang.Object[] NewArray(int size);
	}

	[Flags]
	public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

	public sealed class Parcel
	{
		readonly Queue<object> items = new Queue<object>();

		public void WriteString(string val)
		{
			items.Enqueue(val);
		}

		public string ReadString()
		{
			return (string)items.Dequeue();
		}

		internal static object Cross(object value)
		{
			if (value is IParcelable p) {
				var parcel = new Parcel();
				p.WriteToParcel(parcel, ParcelableWriteFlags.None);
				var creator = value.GetType().GetMethods().First(m => m.IsStatic && m.GetCustomAttributes(typeof(Java.Interop.ExportFieldAttribute), false).Length > 0);
				return ((IParcelableCreator)creator.Invoke(null, null)).CreateFromParcel(parcel);
			}
			if (value is IList<IParcelable> list)
				return list.Select(i => (IParcelable)Cross(i)).ToList();
			return value is Array a ? a.Clone() : value;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

		public void PutBoolean(string key, bool value)
		{
			Map[key] = value;
		}

		public void PutString(string key, string value)
		{
			Map[key] = value;
		}

		public void PutByteArray(string key, byte[] value)
		{
			Map[key] = value;
		}

		public bool GetBoolean(string key, bool defaultValue)
		{
			return Map.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
		}

		public string GetString(string key)
		{
			return GetString(key, null);
		}

		public string GetString(string key, string defaultValue)
		{
			return Map.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		}

		public byte[] GetByteArray(string key)
		{
			return Map.TryGetValue(key, out var v) ? v as byte[] : null;
		}

		internal Bundle Crossed()
		{
			var b = new Bundle();
			foreach (var kv in Map)
				b.Map[kv.Key] = Parcel.Cross(kv.Value);
			return b;
		}
	}

	public class Handler : Java.Lang.Object
	{
		public bool PostDelayed(Action action, long delayMillis)
		{
			Device.Loop.Post(action, delayMillis);
			// Always returns true; Android returns false when the message could not be queued,
			// usually because the looper is exiting.
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			Device.Loop.Remove(action);
		}
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime()
		{
			return Environment.TickCount64;
		}
	}
}
