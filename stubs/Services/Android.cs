// Stand-in for UnityEngine.AndroidJavaClass / AndroidJNI: calls on the VK token activity go to its stand-in; other classes do nothing.
namespace UnityEngine
{
	public class AndroidJavaClass
	{
		readonly string className;

		public AndroidJavaClass(string className)
		{
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Call(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			var result = Call(methodName, args);
			return result is T ? (T)result : default(T);
		}

		object Call(string methodName, object[] args)
		{
			return className == VkTokenActivity.className ? VkTokenActivity.CallStatic(methodName, args) : null;
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}
}
