// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass): there is no JVM, each call is logged and returns the default value or the test's answer (a Java object field is a further logging proxy).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string _className;
		/// <summary>Stand-in setting: what Call&lt;T&gt; answers for a method name (else the default value).</summary>
		public static readonly System.Collections.Generic.Dictionary<string, object> answers = new System.Collections.Generic.Dictionary<string, object>();

		public AndroidJavaObject(string className) { _className = className; }

		void Log(string what, string name, object[] args)
		{
			Debug.Log("AndroidJava " + what + " " + _className + "." + name + "(" + string.Join(", ", args ?? new object[0]) + ")");
		}

		public void Call(string methodName, params object[] args) { Log("Call", methodName, args); }

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			Log("Call", methodName, args);
			object a;
			return answers.TryGetValue(methodName, out a) ? (ReturnType)a : default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			Log("GetStatic", fieldName, null);
			// A Java object (say the current activity) is a further logging proxy, so calls on it are seen too.
			if (typeof(FieldType) == typeof(AndroidJavaObject))
			{
				return (FieldType)(object)new AndroidJavaObject(_className + "." + fieldName);
			}
			return default(FieldType);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
