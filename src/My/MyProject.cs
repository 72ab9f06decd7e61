using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace errorChecker.My
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	[GeneratedCode("MyTemplate", "8.0.0.0")]
	internal static class MyProject
	{
		private static readonly MyApplication application = new MyApplication();

		[DebuggerHidden()]
		public static MyApplication Application
		{
			get { return application; }
		}
	}
}
