// Stand-in for Unity's JNI bridge: the Android device is not rebuilt. Each call is printed with its class, member and
// arguments; value results are default (0 is GP_ConnectionResultCode.SUCCESS) and object results new objects.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private readonly string _className;
		private readonly object[] _args;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
			_args = args;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Print<T>(methodName, args);
		}

		public override string ToString()
		{
			return _className + "(" + string.Join(", ", _args) + ")";
		}

		protected T Print<T>(string member, object[] args)
		{
			Console.WriteLine("[JNI] " + _className + "." + member + "(" + string.Join(", ", args) + ")");
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(_className + "." + member);
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Print<object>(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Print<T>(methodName, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Print<T>(fieldName, new object[0]);
		}
	}
}
