#pragma warning disable 1591

namespace AirCombat3D {
	
	
	/// <summary>
	///  Fake class to satisfy compilation requirements.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		/// <summary>
		///  Fake class to satisfy compilation requirements.
		/// </summary>
		public partial class String {
			public const int ApplicationName = 2130903041;
			public const int Hello = 2130903040;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		/// <summary>
		///  Fake class to satisfy compilation requirements.
		/// </summary>
		public partial class Drawable {
			public const int Icon = 2130837504;
			public const int Splash = 2130837505;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		/// <summary>
		///  Fake class to satisfy compilation requirements.
		/// </summary>
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		/// <summary>
		///  Fake class to satisfy compilation requirements.
		/// </summary>
		public partial class Style {
			public const int Theme_Splash = 2130968576;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
