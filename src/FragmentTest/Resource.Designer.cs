#pragma warning disable 1591

namespace FragmentTest {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public partial class Animation {
			
			// aapt resource value: 0x7f040002
			public const int clockwise_rotation = 2130968578;
			
			// aapt resource value: 0x7f040000
			public const int slide_from_right = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int syncAnimation = 2130968577;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Array {
			
			// aapt resource value: 0x7f060000
			public const int syncIntervals = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int syncIntervals_values = 2131099649;
			
			static Array() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public partial class Attribute {
			
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f070006
			public const int drawer_child_list_normal = 2131165190;
			
			// aapt resource value: 0x7f070004
			public const int header_normal = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int header_resizing = 2131165189;
			
			// aapt resource value: 0x7f070008
			public const int highlight_color = 2131165192;
			
			// aapt resource value: 0x7f070002
			public const int listitem_normal = 2131165186;
			
			// aapt resource value: 0x7f070000
			public const int listitem_selected = 2131165184;
			
			// aapt resource value: 0x7f070009
			public const int primary_dark_material_dark_gray = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int selectTable = 2131165194;
			
			// aapt resource value: 0x7f070007
			public const int separator = 2131165191;
			
			// aapt resource value: 0x7f070001
			public const int sync_in_progress = 2131165185;
			
			// aapt resource value: 0x7f070003
			public const int sync_message = 2131165187;
			
			// aapt resource value: 0x7f07000b
			public const int tablegrid_divider = 2131165195;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int action_search = 2130837504;
			
			// aapt resource value: 0x7f02000f
			public const int cell_highlight = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int cell_no_highlight = 2130837520;
			
			// aapt resource value: 0x7f020001
			public const int content_discard = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int content_new = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int greeting_image = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int ic_action_filter = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int ic_action_filter_blue = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int ic_action_reload = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int ic_action_reload_blue = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int ic_drawer = 2130837512;
			
			// aapt resource value: 0x7f020011
			public const int ic_drawer_dark = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int ic_launcher = 2130837522;
			
			// aapt resource value: 0x7f020009
			public const int ic_stat_refresh_1 = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int Icon = 2130837514;
			
			// aapt resource value: 0x7f020013
			public const int lv_cell_clicked = 2130837523;
			
			// aapt resource value: 0x7f02000b
			public const int navigation_cancel = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int navigation_collapse = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int navigation_expand = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int tableGridSelector = 2130837518;
			
			// aapt resource value: 0x7f020014
			public const int vertical_scroll_center_piece = 2130837524;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f0a0016
			public const int accountBox = 2131361814;
			
			// aapt resource value: 0x7f0a0033
			public const int accountRoot = 2131361843;
			
			// aapt resource value: 0x7f0a002f
			public const int add_record = 2131361839;
			
			// aapt resource value: 0x7f0a0034
			public const int authCheckBox = 2131361844;
			
			// aapt resource value: 0x7f0a001c
			public const int authStuff = 2131361820;
			
			// aapt resource value: 0x7f0a0035
			public const int btn_clear_filter = 2131361845;
			
			// aapt resource value: 0x7f0a0036
			public const int btn_grid_choosephoto = 2131361846;
			
			// aapt resource value: 0x7f0a0037
			public const int btn_grid_takephoto = 2131361847;
			
			// aapt resource value: 0x7f0a0038
			public const int button_clear = 2131361848;
			
			// aapt resource value: 0x7f0a002b
			public const int call = 2131361835;
			
			// aapt resource value: 0x7f0a0032
			public const int chart = 2131361842;
			
			// aapt resource value: 0x7f0a001b
			public const int checkBox1 = 2131361819;
			
			// aapt resource value: 0x7f0a0003
			public const int clear_button = 2131361795;
			
			// aapt resource value: 0x7f0a0039
			public const int column_header_resize_mode = 2131361849;
			
			// aapt resource value: 0x7f0a0027
			public const int copy = 2131361831;
			
			// aapt resource value: 0x7f0a001a
			public const int dbFileBox = 2131361818;
			
			// aapt resource value: 0x7f0a003a
			public const int dbNameRoot = 2131361850;
			
			// aapt resource value: 0x7f0a003b
			public const int delete_button = 2131361851;
			
			// aapt resource value: 0x7f0a0030
			public const int delete_record = 2131361840;
			
			// aapt resource value: 0x7f0a0014
			public const int drawer_contents = 2131361812;
			
			// aapt resource value: 0x7f0a0011
			public const int drawer_layout = 2131361809;
			
			// aapt resource value: 0x7f0a0002
			public const int editText1 = 2131361794;
			
			// aapt resource value: 0x7f0a003c
			public const int editText_value = 2131361852;
			
			// aapt resource value: 0x7f0a0009
			public const int emptyDetailsWeb = 2131361801;
			
			// aapt resource value: 0x7f0a003d
			public const int et_filter = 2131361853;
			
			// aapt resource value: 0x7f0a0008
			public const int expandable = 2131361800;
			
			// aapt resource value: 0x7f0a002e
			public const int filter = 2131361838;
			
			// aapt resource value: 0x7f0a0012
			public const int fragment_container_details = 2131361810;
			
			// aapt resource value: 0x7f0a0013
			public const int fragment_container_drawer = 2131361811;
			
			// aapt resource value: 0x7f0a0001
			public const int frameLayout1 = 2131361793;
			
			// aapt resource value: 0x7f0a003e
			public const int gridFragment = 2131361854;
			
			// aapt resource value: 0x7f0a0023
			public const int gridListHeaders = 2131361827;
			
			// aapt resource value: 0x7f0a0022
			public const int gridParent = 2131361826;
			
			// aapt resource value: 0x7f0a001f
			public const int gridRow = 2131361823;
			
			// aapt resource value: 0x7f0a003f
			public const int hyperlink_copy = 2131361855;
			
			// aapt resource value: 0x7f0a0040
			public const int hyperlink_email = 2131361856;
			
			// aapt resource value: 0x7f0a0041
			public const int hyperlink_open = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int hyperlink_phone = 2131361858;
			
			// aapt resource value: 0x7f0a0043
			public const int hyperlink_sms = 2131361859;
			
			// aapt resource value: 0x7f0a0006
			public const int imageDeleteButton = 2131361798;
			
			// aapt resource value: 0x7f0a0005
			public const int imageSyncButton = 2131361797;
			
			// aapt resource value: 0x7f0a0044
			public const int insert_layout = 2131361860;
			
			// aapt resource value: 0x7f0a0010
			public const int insertUI = 2131361808;
			
			// aapt resource value: 0x7f0a0025
			public const int insert_new_row = 2131361829;
			
			// aapt resource value: 0x7f0a0045
			public const int iv_edit_image = 2131361861;
			
			// aapt resource value: 0x7f0a0020
			public const int leftSpacer = 2131361824;
			
			// aapt resource value: 0x7f0a0004
			public const int linearLayout1 = 2131361796;
			
			// aapt resource value: 0x7f0a000b
			public const int linearLayout2 = 2131361803;
			
			// aapt resource value: 0x7f0a0007
			public const int listView1 = 2131361799;
			
			// aapt resource value: 0x7f0a000a
			public const int listViewSavedFilter = 2131361802;
			
			// aapt resource value: 0x7f0a0046
			public const int ll_TableGridViewContainer = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int ll_TableGridViewHeaderContainer = 2131361863;
			
			// aapt resource value: 0x7f0a0048
			public const int name_insert = 2131361864;
			
			// aapt resource value: 0x7f0a0049
			public const int nicename = 2131361865;
			
			// aapt resource value: 0x7f0a002d
			public const int open_in_browser = 2131361837;
			
			// aapt resource value: 0x7f0a004a
			public const int passRoot = 2131361866;
			
			// aapt resource value: 0x7f0a0018
			public const int passwordBox = 2131361816;
			
			// aapt resource value: 0x7f0a000d
			public const int pickPhoto = 2131361805;
			
			// aapt resource value: 0x7f0a004f
			public const int preferencesButton = 2131361871;
			
			// aapt resource value: 0x7f0a000e
			public const int previewImageView = 2131361806;
			
			// aapt resource value: 0x7f0a0029
			public const int resize = 2131361833;
			
			// aapt resource value: 0x7f0a001d
			public const int schemeBox = 2131361821;
			
			// aapt resource value: 0x7f0a004b
			public const int schemeRoot = 2131361867;
			
			// aapt resource value: 0x7f0a000f
			public const int scrollView1 = 2131361807;
			
			// aapt resource value: 0x7f0a0028
			public const int send_email = 2131361832;
			
			// aapt resource value: 0x7f0a002c
			public const int send_message = 2131361836;
			
			// aapt resource value: 0x7f0a002a
			public const int show_related = 2131361834;
			
			// aapt resource value: 0x7f0a0019
			public const int sign_in_button = 2131361817;
			
			// aapt resource value: 0x7f0a004c
			public const int sync_button = 2131361868;
			
			// aapt resource value: 0x7f0a0026
			public const int sync_new = 2131361830;
			
			// aapt resource value: 0x7f0a0015
			public const int sync_new_button = 2131361813;
			
			// aapt resource value: 0x7f0a004d
			public const int syncButton = 2131361869;
			
			// aapt resource value: 0x7f0a0031
			public const int table = 2131361841;
			
			// aapt resource value: 0x7f0a001e
			public const int tableGridViewFrame = 2131361822;
			
			// aapt resource value: 0x7f0a0024
			public const int tablesListView = 2131361828;
			
			// aapt resource value: 0x7f0a000c
			public const int takePhoto = 2131361804;
			
			// aapt resource value: 0x7f0a0000
			public const int textView1 = 2131361792;
			
			// aapt resource value: 0x7f0a0017
			public const int usernameBox = 2131361815;
			
			// aapt resource value: 0x7f0a004e
			public const int userRoot = 2131361870;
			
			// aapt resource value: 0x7f0a0021
			public const int visibleContent = 2131361825;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030010
			public const int activity_1 = 2130903056;
			
			// aapt resource value: 0x7f030000
			public const int Cell_Text = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ClearableEditText = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int dbfile_list_item = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int DBFilesMenu = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int Drawer_database_item = 2130903044;
			
			// aapt resource value: 0x7f030011
			public const int drawer_list_db_row = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int drawer_list_tbl_row = 2130903058;
			
			// aapt resource value: 0x7f030005
			public const int EmptyDetails = 2130903045;
			
			// aapt resource value: 0x7f030013
			public const int filter = 2130903059;
			
			// aapt resource value: 0x7f030006
			public const int FilterPrompt = 2130903046;
			
			// aapt resource value: 0x7f030014
			public const int grid_image_input = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int gridview_row_template = 2130903061;
			
			// aapt resource value: 0x7f030007
			public const int imageEditDialog = 2130903047;
			
			// aapt resource value: 0x7f030016
			public const int insert = 2130903062;
			
			// aapt resource value: 0x7f030008
			public const int InsertActivity = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int Main = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int SignInActivity = 2130903050;
			
			// aapt resource value: 0x7f030018
			public const int sync_dialog = 2130903064;
			
			// aapt resource value: 0x7f03000b
			public const int SyncDBFile = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int TableFragment = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int TableGridRow = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int TableGridView = 2130903054;
			
			// aapt resource value: 0x7f030019
			public const int TableGridViewHorizontalLayout = 2130903065;
			
			// aapt resource value: 0x7f03000f
			public const int TablesMenu = 2130903055;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f09000d
			public const int activity_1 = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int column_header_actions = 2131296270;
			
			// aapt resource value: 0x7f090000
			public const int DBFilesActions = 2131296256;
			
			// aapt resource value: 0x7f09000f
			public const int hyperlink_email = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int hyperlink_phone = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int hyperlink_select = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int Hyperlink_web = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int insert_menu = 2131296275;
			
			// aapt resource value: 0x7f090001
			public const int InsertMenu = 2131296257;
			
			// aapt resource value: 0x7f090014
			public const int loggedIn_menu = 2131296276;
			
			// aapt resource value: 0x7f090002
			public const int MainActions = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int MainActionsLoggedIn = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int popupMenu_Copy = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int popupMenu_Email = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int popupMenu_Header = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int popupMenu_Link = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int popupMenu_Phone = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int popupMenu_Web = 2131296265;
			
			// aapt resource value: 0x7f090015
			public const int table_grid_context = 2131296277;
			
			// aapt resource value: 0x7f09000a
			public const int TableActions = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int TablesGridActions = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int TablesStatsActions = 2131296268;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f080013
			public const int About = 2131230739;
			
			// aapt resource value: 0x7f080004
			public const int AboutOpsHeader = 2131230724;
			
			// aapt resource value: 0x7f080051
			public const int AccountHint = 2131230801;
			
			// aapt resource value: 0x7f080007
			public const int AddRecord = 2131230727;
			
			// aapt resource value: 0x7f080000
			public const int ApplicationName = 2131230720;
			
			// aapt resource value: 0x7f08004a
			public const int AutoSyncInterval = 2131230794;
			
			// aapt resource value: 0x7f08004c
			public const int AutoSyncSummary = 2131230796;
			
			// aapt resource value: 0x7f080059
			public const int Average = 2131230809;
			
			// aapt resource value: 0x7f08003f
			public const int Call = 2131230783;
			
			// aapt resource value: 0x7f080033
			public const int Cancel = 2131230771;
			
			// aapt resource value: 0x7f08000e
			public const int CantEditCalculatedFields = 2131230734;
			
			// aapt resource value: 0x7f08002c
			public const int CantEditMany = 2131230764;
			
			// aapt resource value: 0x7f08000f
			public const int CantEditPrimaryKey = 2131230735;
			
			// aapt resource value: 0x7f080023
			public const int ChangePassword = 2131230755;
			
			// aapt resource value: 0x7f080020
			public const int Chart = 2131230752;
			
			// aapt resource value: 0x7f080067
			public const int ConfirmDBDelete = 2131230823;
			
			// aapt resource value: 0x7f080045
			public const int ConfirmSync = 2131230789;
			
			// aapt resource value: 0x7f080038
			public const int Copy = 2131230776;
			
			// aapt resource value: 0x7f080056
			public const int Count = 2131230806;
			
			// aapt resource value: 0x7f080005
			public const int CreateDB = 2131230725;
			
			// aapt resource value: 0x7f080001
			public const int DatabasesHeader = 2131230721;
			
			// aapt resource value: 0x7f080054
			public const int DbFileHint = 2131230804;
			
			// aapt resource value: 0x7f080066
			public const int DefaultAuthScheme = 2131230822;
			
			// aapt resource value: 0x7f080065
			public const int DefaultPassword = 2131230821;
			
			// aapt resource value: 0x7f080063
			public const int DefaultServerURL = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int DefaultUsername = 2131230820;
			
			// aapt resource value: 0x7f080062
			public const int Defaults = 2131230818;
			
			// aapt resource value: 0x7f080032
			public const int Delete = 2131230770;
			
			// aapt resource value: 0x7f080035
			public const int DeleteConfirmation = 2131230773;
			
			// aapt resource value: 0x7f080008
			public const int DeleteRecord = 2131230728;
			
			// aapt resource value: 0x7f08001b
			public const int DeleteTable = 2131230747;
			
			// aapt resource value: 0x7f080049
			public const int DeviceOnlyHasWifi = 2131230793;
			
			// aapt resource value: 0x7f080057
			public const int Distinct = 2131230807;
			
			// aapt resource value: 0x7f08004f
			public const int DrawerTitle = 2131230799;
			
			// aapt resource value: 0x7f08002e
			public const int EditFlavorText = 2131230766;
			
			// aapt resource value: 0x7f08002d
			public const int Editing = 2131230765;
			
			// aapt resource value: 0x7f080028
			public const int EmptyDetails = 2131230760;
			
			// aapt resource value: 0x7f080027
			public const int EmptyDetailsAdmin = 2131230759;
			
			// aapt resource value: 0x7f08002a
			public const int EmptyTables = 2131230762;
			
			// aapt resource value: 0x7f080029
			public const int EmptyTablesAdmin = 2131230761;
			
			// aapt resource value: 0x7f080011
			public const int EncryptionPassword = 2131230737;
			
			// aapt resource value: 0x7f08002f
			public const int Enter = 2131230767;
			
			// aapt resource value: 0x7f08000b
			public const int Export = 2131230731;
			
			// aapt resource value: 0x7f080009
			public const int Filter = 2131230729;
			
			// aapt resource value: 0x7f080012
			public const int Help = 2131230738;
			
			// aapt resource value: 0x7f08005e
			public const int Insert = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int InsertTitle = 2131230815;
			
			// aapt resource value: 0x7f080040
			public const int Keep = 2131230784;
			
			// aapt resource value: 0x7f080044
			public const int KeepOrPurge = 2131230788;
			
			// aapt resource value: 0x7f08000c
			public const int Keywords = 2131230732;
			
			// aapt resource value: 0x7f080021
			public const int ManageUsers = 2131230753;
			
			// aapt resource value: 0x7f08005b
			public const int Max = 2131230811;
			
			// aapt resource value: 0x7f08005a
			public const int Min = 2131230810;
			
			// aapt resource value: 0x7f08002b
			public const int MustBeAdmin = 2131230763;
			
			// aapt resource value: 0x7f080003
			public const int NetworkOpsHeader = 2131230723;
			
			// aapt resource value: 0x7f08004b
			public const int NeverAutoSync = 2131230795;
			
			// aapt resource value: 0x7f080006
			public const int NewDbFileAction = 2131230726;
			
			// aapt resource value: 0x7f08000d
			public const int NewTableAction = 2131230733;
			
			// aapt resource value: 0x7f08003b
			public const int OpenInBrowser = 2131230779;
			
			// aapt resource value: 0x7f080026
			public const int Options = 2131230758;
			
			// aapt resource value: 0x7f080010
			public const int Password = 2131230736;
			
			// aapt resource value: 0x7f080055
			public const int PasswordHint = 2131230805;
			
			// aapt resource value: 0x7f08003a
			public const int PickPhoto = 2131230778;
			
			// aapt resource value: 0x7f080041
			public const int Purge = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int PurgeConfirmation = 2131230786;
			
			// aapt resource value: 0x7f080034
			public const int Really = 2131230772;
			
			// aapt resource value: 0x7f08001a
			public const int RenameTable = 2131230746;
			
			// aapt resource value: 0x7f08003e
			public const int Resize = 2131230782;
			
			// aapt resource value: 0x7f080050
			public const int ResizeToast = 2131230800;
			
			// aapt resource value: 0x7f080031
			public const int Save = 2131230769;
			
			// aapt resource value: 0x7f080036
			public const int SavedFilters = 2131230774;
			
			// aapt resource value: 0x7f080053
			public const int SchemeHint = 2131230803;
			
			// aapt resource value: 0x7f08000a
			public const int Search = 2131230730;
			
			// aapt resource value: 0x7f080030
			public const int Select = 2131230768;
			
			// aapt resource value: 0x7f08003c
			public const int SendEmail = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int SendMessage = 2131230781;
			
			// aapt resource value: 0x7f080037
			public const int ShowRelated = 2131230775;
			
			// aapt resource value: 0x7f080025
			public const int SignIn = 2131230757;
			
			// aapt resource value: 0x7f080024
			public const int SignOut = 2131230756;
			
			// aapt resource value: 0x7f080043
			public const int SigningOut = 2131230787;
			
			// aapt resource value: 0x7f08001e
			public const int Statistics = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int StatsFor = 2131230751;
			
			// aapt resource value: 0x7f080058
			public const int Sum = 2131230808;
			
			// aapt resource value: 0x7f080014
			public const int Sync = 2131230740;
			
			// aapt resource value: 0x7f080061
			public const int SyncInProgress = 2131230817;
			
			// aapt resource value: 0x7f080068
			public const int SyncMessage = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int SyncMessageDb = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int SyncMessageError = 2131230826;
			
			// aapt resource value: 0x7f08005d
			public const int SyncNew = 2131230813;
			
			// aapt resource value: 0x7f080015
			public const int SyncNow = 2131230741;
			
			// aapt resource value: 0x7f08005c
			public const int SyncShort = 2131230812;
			
			// aapt resource value: 0x7f080018
			public const int SyncToast = 2131230744;
			
			// aapt resource value: 0x7f080046
			public const int SyncWithoutWifi = 2131230790;
			
			// aapt resource value: 0x7f080016
			public const int Syncing = 2131230742;
			
			// aapt resource value: 0x7f08001d
			public const int Table = 2131230749;
			
			// aapt resource value: 0x7f08001c
			public const int TableProperties = 2131230748;
			
			// aapt resource value: 0x7f080002
			public const int TablesHeader = 2131230722;
			
			// aapt resource value: 0x7f080039
			public const int TakePhoto = 2131230777;
			
			// aapt resource value: 0x7f080060
			public const int UseAuthentication = 2131230816;
			
			// aapt resource value: 0x7f080052
			public const int UserHint = 2131230802;
			
			// aapt resource value: 0x7f080022
			public const int ViewServerLog = 2131230754;
			
			// aapt resource value: 0x7f080047
			public const int WifiOnly = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int WifiOnly_summary = 2131230792;
			
			// aapt resource value: 0x7f08006b
			public const int accountLabel = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int alert = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int cancel = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int column_not_editable_because_renamed = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int coming_soon = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int dbFileLabel = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int delete = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int deleteSure = 2131230834;
			
			// aapt resource value: 0x7f080073
			public const int delete_record_prompt = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int downloadingOptionalTables = 2131230836;
			
			// aapt resource value: 0x7f08004e
			public const int drawerClosed = 2131230798;
			
			// aapt resource value: 0x7f08004d
			public const int drawerOpen = 2131230797;
			
			// aapt resource value: 0x7f080075
			public const int drawer_close = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int drawer_open = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int drawer_title = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int enter_new_value = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int error_calculation_field_not_editable = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int instruct_double_tap = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int menu_item_filter = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int new_permission_column_not_editable = 2131230844;
			
			// aapt resource value: 0x7f08007d
			public const int okButton = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int passLabel = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int save = 2131230847;
			
			// aapt resource value: 0x7f080080
			public const int schemeLabel = 2131230848;
			
			// aapt resource value: 0x7f080019
			public const int syncError = 2131230745;
			
			// aapt resource value: 0x7f080081
			public const int update_column_with_name = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int userLabel = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int value = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int yes = 2131230852;
			
			// aapt resource value: 0x7f080017
			public const int zBaseSyncing = 2131230743;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f050000
			public const int Preferences = 2131034112;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
