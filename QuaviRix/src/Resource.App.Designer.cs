#pragma warning disable 1591

namespace QuaviRix
{
	
	/// <summary>
	/// The app's own resource ids, strings and layouts (Resources/), and the Styleable arrays that
	/// Resource.Styleable.Designer.cs fills. Values follow the ranges of
	/// Resource.UpdateIdValues.Designer.cs, past its last id.
	/// </summary>
	public partial class Resource
	{
		
		/// <summary>
		/// Ids of the views in Resources/layout.
		/// </summary>
		public partial class Id
		{
			
			public const int TextView = 2131230936;
			
			public const int new_devices = 2131230937;
			
			public const int tooShortMsg = 2131230938;
			
			public const int buttonBACKSPACE = 2131230939;
			
			public const int button0 = 2131230940;
			
			public const int button1 = 2131230941;
			
			public const int button2 = 2131230942;
			
			public const int button3 = 2131230943;
			
			public const int button4 = 2131230944;
			
			public const int button5 = 2131230945;
			
			public const int button6 = 2131230946;
			
			public const int button7 = 2131230947;
			
			public const int button8 = 2131230948;
			
			public const int button9 = 2131230949;
			
			public const int codeView = 2131230950;
			
			public const int deviceView = 2131230951;
			
			public const int buttonScan = 2131230952;
			
			public const int buttonScanOldMode = 2131230953;
			
			public const int buttonBondedDevices = 2131230954;
			
			public const int buttonSend = 2131230955;
			
			public const int resultView = 2131230956;
			
			private Id()
			{
			}
		}
		
		/// <summary>
		/// Layouts in Resources/layout.
		/// </summary>
		public partial class Layout
		{
			
			public const int BTDeviceListDialog = 2131427375;
			
			public const int Custom_text_view = 2131427376;
			
			public const int activity_main = 2131427377;
			
			private Layout()
			{
			}
		}
		
		/// <summary>
		/// Strings in Resources/values/strings.xml.
		/// </summary>
		public partial class String
		{
			
			public const int SelectDevice = 2131689579;
			
			public const int NoDevicesFound = 2131689580;
			
			public const int scanning = 2131689581;
			
			public const int CodeTooShort = 2131689582;
			
			public const int CodeIncorrectLength = 2131689583;
			
			public const int Paste = 2131689584;
			
			public const int ClipboardIsEmpty = 2131689585;
			
			public const int Radio_Group_Title = 2131689586;
			
			public const int button_ok = 2131689587;
			
			public const int button_cancel = 2131689588;
			
			public const int app_name = 2131689589;
			
			public const int ScanDevices = 2131689590;
			
			public const int ScanDevicesOldMode = 2131689591;
			
			public const int BondedDevices = 2131689592;
			
			public const int EnterCode = 2131689593;
			
			public const int Backspace = 2131689594;
			
			public const int SendCode = 2131689595;
			
			public const int SendingCode = 2131689596;
			
			public const int NoDeviceChosen = 2131689597;
			
			public const int DeviceUnreachable = 2131689598;
			
			public const int CodeNotSent = 2131689599;
			
			public const int LastAcceptedCode = 2131689600;
			
			private String()
			{
			}
		}
		
		public partial class Styleable
		{
			
			public static int[] ActionBar;
			
			public static int[] ActionBarLayout;
			
			public static int[] ActionMenuItemView;
			
			public static int[] ActionMenuView;
			
			public static int[] ActionMode;
			
			public static int[] ActivityChooserView;
			
			public static int[] AlertDialog;
			
			public static int[] AnimatedStateListDrawableCompat;
			
			public static int[] AnimatedStateListDrawableItem;
			
			public static int[] AnimatedStateListDrawableTransition;
			
			public static int[] AppCompatEmojiHelper;
			
			public static int[] AppCompatImageView;
			
			public static int[] AppCompatSeekBar;
			
			public static int[] AppCompatTextHelper;
			
			public static int[] AppCompatTextView;
			
			public static int[] AppCompatTheme;
			
			public static int[] ButtonBarLayout;
			
			public static int[] Capability;
			
			public static int[] CheckedTextView;
			
			public static int[] ColorStateListItem;
			
			public static int[] CompoundButton;
			
			public static int[] DrawerArrowToggle;
			
			public static int[] DrawerLayout;
			
			public static int[] FontFamily;
			
			public static int[] FontFamilyFont;
			
			public static int[] Fragment;
			
			public static int[] FragmentContainerView;
			
			public static int[] GradientColor;
			
			public static int[] GradientColorItem;
			
			public static int[] LinearLayoutCompat;
			
			public static int[] LinearLayoutCompat_Layout;
			
			public static int[] ListPopupWindow;
			
			public static int[] MenuGroup;
			
			public static int[] MenuItem;
			
			public static int[] MenuView;
			
			public static int[] PopupWindow;
			
			public static int[] PopupWindowBackgroundState;
			
			public static int[] RecycleListView;
			
			public static int[] SearchView;
			
			public static int[] Spinner;
			
			public static int[] StateListDrawable;
			
			public static int[] StateListDrawableItem;
			
			public static int[] SwitchCompat;
			
			public static int[] TextAppearance;
			
			public static int[] Toolbar;
			
			public static int[] View;
			
			public static int[] ViewBackgroundHelper;
			
			public static int[] ViewStubCompat;
			
		}
	}
}
#pragma warning restore 1591
