#pragma warning disable 1591

namespace NORDELIX.Soft.App.Droid
{
	// Aapt-generated file in Xamarin.Android.Build.Tasks/13.2.2.120
	/// <summary>
	/// Aapt-generated file.  
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}

}
#pragma warning restore 1591
